/*
 * Builds SQL Server queries for five task categories, all filtered on the logged-in user's ID
 * written into the text. Each builder returns two statements joined: a page selected by ROW_NUMBER
 * and a count(*) with the same filter. The DataSet that JudgeTasksType returns therefore holds the
 * page in Tables[0] and the total in Tables[1]. The process categories join WfProcessInstance to
 * WfProcess to add PageUrl, and the task categories read vwWfActivityInstanceTasks. Count and
 * ProcessGUID are not used, and HaveRead keeps the base empty query.
 */
using QuavoTra.Engine.Common;
using QuavoTra.Helper;
using QuavoTra.Helper.Interface;
using System.Linq;
using System.Web;
namespace QuavoTra.Helper.Product
{
    public  class TaskHelper : ITask
    {
        public override string GetMyProcessStartSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            // Rows are numbered newest instance first and the window is start+1 to start+limit:
            // start 0, limit 10 gives rows 1 to 10; start 20 gives 21 to 30. The rownumber column
            // stays in the result.
            var sql = @"select * from(select A.*,B.PageUrl,
                         ROW_NUMBER() OVER (ORDER BY A.ProcessInstanceID desc) as rownumber 
                         from WfProcessInstance A inner join WfProcess B on A.ProcessGuid=B.ProcessGuid
                         where CreatedByUserID=" + LoginUser.UserID + ") as T where rownumber between " + (start + 1) + " and " + (start + limit) + @";";

            // The count keeps the page's join and filter, so Count matches the rows that paging
            // walks through.
            var countsql = @"select count(*) as total from WfProcessInstance A 
                                inner join WfProcess B on A.ProcessGuid=B.ProcessGuid
                                where CreatedByUserID=" + LoginUser.UserID + ";";

            sql = sql + countsql;
            return sql;
        }

        public override string GetMyProcessEndSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            // Same paging as the started list, but keyed on EndedByUserID.
            var sql = @"select * from(select A.*,B.PageUrl,
                         ROW_NUMBER() OVER (ORDER BY A.ProcessInstanceID desc) as rownumber 
                         from WfProcessInstance A inner join WfProcess B on A.ProcessGuid=B.ProcessGuid
                         where EndedByUserID=" + LoginUser.UserID + ") as T where rownumber between " + (start + 1) + " and " + (start + limit) + @";";

            var countsql = @"select count(*) as total from WfProcessInstance A 
                                inner join WfProcess B on A.ProcessGuid=B.ProcessGuid
                                where EndedByUserID=" + LoginUser.UserID + ";";

            sql = sql + countsql;
            return sql;
        }

        public override string GetMyTaskReadyToDoSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            // Task view rows ordered by TaskID descending; the state, type and activity codes here
            // must stay the same as in the count query below.
            var sql = @"select T.* from(select A.*,ROW_NUMBER() OVER (ORDER BY A.TaskID desc) as rownumber from vwWfActivityInstanceTasks A 
            WHERE AssignedToUserID=" + LoginUser.UserID + " and TaskState=1 and(TaskType=1 or TaskType=2 or TaskType=128) and ActivityState = 1 and ProcessState = 2 and (ActivityType = 4 or ActivityType = 5) )as T where rownumber between " + (start + 1) + " and " + (start + limit) + @";";

            var countsql = @"select count(*) as total from vwWfActivityInstanceTasks A 
            WHERE AssignedToUserID=" + LoginUser.UserID + " and TaskState=1 and(TaskType=1 or TaskType=2 or TaskType=128) and ActivityState = 1 and ProcessState = 2 and (ActivityType = 4 or ActivityType = 5);";
            // Both statements go out as one batch; the semicolon after the page query separates
            // them.
            sql = sql + countsql;
            return sql;

        }

        public override string GetMyTaskHaveDoneSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            // Done tasks: TaskState one of 4, 8, 16 or 32 and ActivityState 4 to 7, with the same
            // ActivityType pair as the ready list.
            var sql = @"select T.* from(select A.*,ROW_NUMBER() OVER (ORDER BY A.TaskID desc) as rownumber from vwWfActivityInstanceTasks A 
            WHERE AssignedToUserID=" + LoginUser.UserID + " and (TaskState=4 or TaskState=8 or TaskState=16 or TaskState=32)and (ActivityState = 4 or ActivityState = 5 or ActivityState = 6 or ActivityState = 7) and (ActivityType = 4 or ActivityType = 5) )as T where rownumber between " + (start + 1) + " and " + (start + limit) + @";";

            var countsql = @"select count(*) as total from vwWfActivityInstanceTasks A 
            WHERE AssignedToUserID=" + LoginUser.UserID + " and (TaskState=4 or TaskState=8 or TaskState=16 or TaskState=32)and (ActivityState = 4 or ActivityState = 5 or ActivityState = 6 or ActivityState = 7) and (ActivityType = 4 or ActivityType = 5);";
            sql = sql + countsql;
            return sql;

        }

        public override string GetMyTaskEntrustSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            // Only TaskType 256 is tested, with no state filter, so tasks in any state appear.
            var sql = @"select T.* from(select A.*,ROW_NUMBER() OVER (ORDER BY A.TaskID desc) as rownumber from vwWfActivityInstanceTasks A 
            WHERE AssignedToUserID=" + LoginUser.UserID + " and TaskType=256 )as T where rownumber between " + (start + 1) + " and " + (start + limit) + @";";

            var countsql = @"select count(*) as total from vwWfActivityInstanceTasks A 
            WHERE AssignedToUserID=" + LoginUser.UserID + " and TaskType=256 ;";
            sql = sql + countsql;
            return sql;
        }

        public override string GetMyTaskOtherSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            // TaskState 1 as in the ready list, but with ActivityState 4 to 7 instead of 1 and no
            // TaskType or ProcessState test.
            var sql = @"select T.* from(select A.*,ROW_NUMBER() OVER (ORDER BY A.TaskID desc) as rownumber from vwWfActivityInstanceTasks A 
            WHERE AssignedToUserID=" + LoginUser.UserID + " and (TaskState=1)and (ActivityState = 4 or ActivityState = 5 or ActivityState = 6 or ActivityState = 7) and (ActivityType = 4 or ActivityType = 5) )as T where rownumber between " + (start + 1) + " and " + (start + limit) + @";";

            var countsql = @"select count(*) as total from vwWfActivityInstanceTasks A 
            WHERE AssignedToUserID=" + LoginUser.UserID + " and (TaskState=1)and (ActivityState = 4 or ActivityState = 5 or ActivityState = 6 or ActivityState = 7) and (ActivityType = 4 or ActivityType = 5);";
            sql = sql + countsql;
            return sql;

        }

    }
}
