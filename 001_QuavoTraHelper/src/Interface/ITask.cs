/*
 * Turns a task category into a page of task records for the logged-in user. JudgeTasksType asks
 * the subclass for the SQL of the category, runs it on a new DbUtility from DBFactory and returns
 * the DataSet. GetvwWfActivityInstanceTasksByPage maps the first table to TaskViewEntity objects,
 * hands them to DisplayHelper with the user's ID and sets Count. Each SQL builder returns an empty
 * string unless a subclass overrides it, so a subclass supplies only the categories it serves.
 * LoginUser is read anew on each access and is not stored.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Common;
using QuavoTra.Helper.DBHelper;
using QuavoTra.Helper.Entity;
using QuavoTra.Helper.Factory;
using QuavoTra.Helper.Interface;
using System;
using System.Collections.Generic;
namespace QuavoTra.Helper.Interface
{
    public abstract class ITask
    {
        /// <summary>
        /// 返回登录人
        /// </summary>
        public Performer LoginUser
        {
            // Each get calls GetUserAndTaskMethod.GetUserMethod.GetCurrentLoginUser, so a builder
            // that reads LoginUser.UserID twice makes two calls.
            get
            {
                return GetUserAndTaskMethod.GetUserMethod.GetCurrentLoginUser();
            }
        }

        /// <summary>
        /// Builders take start as a zero-based row offset and limit as the page size; an override
        /// returns the page query and may append a count query whose single value becomes the
        /// total. GetvwWfActivityInstanceTasksByPage assigns Count after the query runs, replacing
        /// any value a builder sets.
        /// </summary>
        public virtual string GetMyProcessStartSql(int start,int limit, ref int Count, string ProcessGUID) 
        {
            return "";
        }
        public virtual string GetMyProcessEndSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            return "";
        }
        public virtual string GetMyTaskReadyToDoSql(int start,int limit, ref int Count, string ProcessGUID)
        {
            return "";
        }
        public virtual string GetMyTaskHaveDoneSql(int start,int limit, ref int Count, string ProcessGUID)
        {
            return "";
        }
        public virtual string GetMyTaskEntrustSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            return "";
        }

        public virtual string GetMyTaskOtherSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            return "";
        }

        public virtual string GetHaveReadSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            return "";
        }

        /// <summary>
        /// Runs the query for TT and returns its raw DataSet, with no mapping or filtering.
        /// TasksType.Other and any value without a case get an empty string as SQL.
        /// </summary>
        public System.Data.DataSet JudgeTasksType(TasksType TT, int start, int limit, ref int Count, string ProcessGUID = null)
        {
            string sql = "";
            // A new DbUtility per call, built from the configured provider and connection string.
            DBHelper.DbUtility dbHelper = DBFactory.CreateDBHelperInstance();
            // Each listed category maps to its own builder; every builder receives the same start,
            // limit, Count and ProcessGUID.
            switch (TT)
            {
                case TasksType.MyProcessStart:
                    sql = GetMyProcessStartSql(start, limit, ref Count, ProcessGUID);
                    break;
                case TasksType.MyProcessEnd:
                    sql = GetMyProcessEndSql(start, limit, ref Count, ProcessGUID);
                    break;
                case TasksType.MyTaskReadyToDo:
                    sql = GetMyTaskReadyToDoSql(start, limit, ref Count, ProcessGUID);
                    break;
                case TasksType.MyTaskHaveDone:
                    sql = GetMyTaskHaveDoneSql(start, limit, ref Count, ProcessGUID);
                    break;
                case TasksType.MyTaskEntrust:
                    sql = GetMyTaskEntrustSql(start, limit, ref Count, ProcessGUID);
                    break;
                case TasksType.MyTaskOther:
                    sql = GetMyTaskOtherSql(start, limit, ref Count, ProcessGUID);
                    break;
                case TasksType.HaveRead:
                    sql = GetHaveReadSql(start, limit, ref Count, ProcessGUID);
                    break;
                default:
                    // No builder is called here, so Count is left as the caller passed it.
                    sql = "";
                    break;
            }
            // No parameters are passed; the builders put every value into the SQL text.
            System.Data.DataSet ds = dbHelper.ExecuteDataSet(sql, null);
            return ds;
        }

        /// <summary>
        /// 得到根据类型查询的任务对象，返回任务集合
        /// </summary>
        public virtual List<TaskViewEntity> GetvwWfActivityInstanceTasksByPage(TasksType TT, int start, int limit, ref int Count, string ProcessGUID = null)
        {
            // Tables[0], the page, is mapped; Count is taken from the count table where the SQL
            // returns one, else it is the number of tasks returned.
            System.Data.DataSet ds = JudgeTasksType(TT, start, limit, ref Count, ProcessGUID);
            List<TaskViewEntity> _vwWfActivityInstanceTasksList = new List<TaskViewEntity>();
            TaskViewEntity _vwWfActivityInstanceTasksModel = null;
            // Only Tables[0] is mapped; a second table, if any, is read for Count below.
            foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
            {
                // A fresh entity per row; fields whose column is not read keep their defaults.
                _vwWfActivityInstanceTasksModel = new TaskViewEntity();

                // The two process categories read WfProcessInstance rows, which have no task or
                // activity columns, so only creator and end values are copied. The other
                // categories read the task view, which must have every column named below, or the
                // DataRow indexer throws ArgumentException.
                if (!(TT == TasksType.MyProcessStart || TT == TasksType.MyProcessEnd))
                {
                    _vwWfActivityInstanceTasksModel.TaskID = CommonHelper.ConvertToI(dr["TaskID"]);
                    _vwWfActivityInstanceTasksModel.TaskType = CommonHelper.ConvertToIshort(dr["TaskType"]);
                    _vwWfActivityInstanceTasksModel.TaskState = CommonHelper.ConvertToIshort(dr["TaskState"]);
                    _vwWfActivityInstanceTasksModel.AssignedToUserID = CommonHelper.ConvertToI(dr["AssignedToUserID"]);
                    _vwWfActivityInstanceTasksModel.AssignedToUserName = CommonHelper.ConvertToS(dr["AssignedToUserName"]);
                    _vwWfActivityInstanceTasksModel.RecordStatusInvalid = CommonHelper.ConvertToIbyte(dr["RecordStatusInvalid"]);
                    _vwWfActivityInstanceTasksModel.WebURL = CommonHelper.ConvertToS(dr["WebURL"]);
                    _vwWfActivityInstanceTasksModel.TACreatedByUserID = CommonHelper.ConvertToI(dr["TACreatedByUserID"]);
                    _vwWfActivityInstanceTasksModel.TACreatedByUserName = CommonHelper.ConvertToS(dr["TACreatedByUserName"]);
                    _vwWfActivityInstanceTasksModel.TACreatedDateTime = CommonHelper.ConvertToD(dr["TACreatedDateTime"]);
                    _vwWfActivityInstanceTasksModel.TALastUpdatedByUserID = CommonHelper.ConvertToI(dr["TALastUpdatedByUserID"]);
                    _vwWfActivityInstanceTasksModel.TALastUpdatedByUserName = CommonHelper.ConvertToS(dr["TALastUpdatedByUserName"]);
                    _vwWfActivityInstanceTasksModel.TALastUpdatedDateTime = CommonHelper.ConvertToD(dr["TALastUpdatedDateTime"]);
                    _vwWfActivityInstanceTasksModel.TAEndedByUserID = CommonHelper.ConvertToI(dr["TAEndedByUserID"]);
                    _vwWfActivityInstanceTasksModel.TAEndedByUserName = CommonHelper.ConvertToS(dr["TAEndedByUserName"]);
                    _vwWfActivityInstanceTasksModel.TAEndedDateTime = CommonHelper.ConvertToD(dr["TAEndedDateTime"]);
                    // Guid.Parse throws FormatException on a null column, since DBNull converts to
                    // an empty string.
                    _vwWfActivityInstanceTasksModel.ActivityGUID = Guid.Parse(dr["ActivityGUID"].ToString());
                    _vwWfActivityInstanceTasksModel.ActivityInstanceID = CommonHelper.ConvertToI(dr["ActivityInstanceID"]);
                    _vwWfActivityInstanceTasksModel.ActivityName = CommonHelper.ConvertToS(dr["ActivityName"]);
                    _vwWfActivityInstanceTasksModel.ActivityType = CommonHelper.ConvertToIshort(dr["ActivityType"]);
                    _vwWfActivityInstanceTasksModel.ActivityState = CommonHelper.ConvertToIshort(dr["ActivityState"]);
                    _vwWfActivityInstanceTasksModel.IsActivityCompleted = CommonHelper.ConvertToIbyte(dr["IsActivityCompleted"]);
                    _vwWfActivityInstanceTasksModel.AICreatedByUserID = CommonHelper.ConvertToI(dr["AICreatedByUserID"]);
                    _vwWfActivityInstanceTasksModel.AICreatedByUserName = CommonHelper.ConvertToS(dr["AICreatedByUserName"]);
                    _vwWfActivityInstanceTasksModel.AICreatedDateTime = CommonHelper.ConvertToD(dr["AICreatedDateTime"]);
                    _vwWfActivityInstanceTasksModel.AILastUpdatedByUserID = CommonHelper.ConvertToI(dr["AILastUpdatedByUserID"]);
                    _vwWfActivityInstanceTasksModel.AILastUpdatedByUserName = CommonHelper.ConvertToS(dr["AILastUpdatedByUserName"]);
                    _vwWfActivityInstanceTasksModel.AILastUpdatedDateTime = CommonHelper.ConvertToD(dr["AILastUpdatedDateTime"]);
                    _vwWfActivityInstanceTasksModel.AIEndedByUserID = CommonHelper.ConvertToI(dr["AIEndedByUserID"]);
                    _vwWfActivityInstanceTasksModel.AIEndedByUserName = CommonHelper.ConvertToS(dr["AIEndedByUserName"]);
                    _vwWfActivityInstanceTasksModel.AIEndedDateTime = CommonHelper.ConvertToD(dr["AIEndedDateTime"]);
                    _vwWfActivityInstanceTasksModel.BackwardType = CommonHelper.ConvertToI(dr["BackwardType"]);
                    _vwWfActivityInstanceTasksModel.BackSrcActivityInstanceID = CommonHelper.ConvertToI(dr["BackSrcActivityInstanceID"]);
                }
                else
                {
                    // Process rows copy the instance's creator and dates into the TA fields, so
                    // those fields are filled for both row shapes.
                    _vwWfActivityInstanceTasksModel.TACreatedByUserID = CommonHelper.ConvertToI(dr["CreatedByUserID"]);
                    _vwWfActivityInstanceTasksModel.TACreatedByUserName = CommonHelper.ConvertToS(dr["CreatedByUserName"]);
                    _vwWfActivityInstanceTasksModel.TACreatedDateTime = CommonHelper.ConvertToD(dr["CreatedDateTime"]);
                    _vwWfActivityInstanceTasksModel.TAEndedDateTime = CommonHelper.ConvertToD(dr["EndedDateTime"]);
                }

                // Columns read for every category, present in both the process table and the task
                // view.
                _vwWfActivityInstanceTasksModel.AppName = CommonHelper.ConvertToS(dr["AppName"]);
                _vwWfActivityInstanceTasksModel.AppInstanceID = CommonHelper.ConvertToI(dr["AppInstanceID"]);
                _vwWfActivityInstanceTasksModel.ProcessInstanceID = CommonHelper.ConvertToI(dr["ProcessInstanceID"]);
                _vwWfActivityInstanceTasksModel.ProcessState = CommonHelper.ConvertToIshort(dr["ProcessState"]);
                _vwWfActivityInstanceTasksModel.CreatedByUserID = CommonHelper.ConvertToI(dr["CreatedByUserID"]);
                _vwWfActivityInstanceTasksModel.CreatedByUserName = CommonHelper.ConvertToS(dr["CreatedByUserName"]);
                _vwWfActivityInstanceTasksModel.CreatedDateTime = CommonHelper.ConvertToD(dr["CreatedDateTime"]);
                _vwWfActivityInstanceTasksModel.LastUpdatedByUserID = CommonHelper.ConvertToI(dr["LastUpdatedByUserID"]);
                _vwWfActivityInstanceTasksModel.LastUpdatedByUserName = CommonHelper.ConvertToS(dr["LastUpdatedByUserName"]);
                _vwWfActivityInstanceTasksModel.LastUpdatedDateTime = CommonHelper.ConvertToD(dr["LastUpdatedDateTime"]);
                _vwWfActivityInstanceTasksModel.EndedByUserID = CommonHelper.ConvertToI(dr["EndedByUserID"]);
                _vwWfActivityInstanceTasksModel.EndedByUserName = CommonHelper.ConvertToS(dr["EndedByUserName"]);
                _vwWfActivityInstanceTasksModel.EndedDateTime = CommonHelper.ConvertToD(dr["EndedDateTime"]);
                // As above, a null ProcessGUID column throws FormatException.
                _vwWfActivityInstanceTasksModel.ProcessGUID = Guid.Parse(dr["ProcessGUID"].ToString());
                _vwWfActivityInstanceTasksModel.ProcessName = CommonHelper.ConvertToS(dr["ProcessName"]);
                _vwWfActivityInstanceTasksModel.PageUrl = CommonHelper.ConvertToS(dr["PageUrl"]);
                _vwWfActivityInstanceTasksList.Add(_vwWfActivityInstanceTasksModel);
            }

            // The mapped list, the category and the login user's ID go to
            // DisplayHelper.GetTasksByTasksType, and its result, not the mapped list, is returned.
            List<TaskViewEntity> tasks = new DisplayHelper().GetTasksByTasksType(_vwWfActivityInstanceTasksList,TT, LoginUser.UserID);
            // With a count query, Count is the total over all pages: start 20, limit 10 and 57
            // matching rows give up to 10 tasks and Count 57. Without one, Count is the size of
            // the returned list.
            Count = ds.Tables.Count > 1 ? CommonHelper.ConvertToI(ds.Tables[1].Rows[0][0]) : tasks.Count;
            return tasks;
        }
    }
}
