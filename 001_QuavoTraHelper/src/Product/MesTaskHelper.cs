/*
 * Builds the SQL text for the current user's process and task lists; each method only returns the
 * query string. The user comes from LoginUser.UserID, and an optional ProcessGUID condition is
 * appended. The two process methods join process instances to their process definitions and filter
 * by who created or ended the instance. The task methods read the activity-task view filtered by
 * assignee, and callers run the returned text themselves.
 */
using System;
using System.Linq;
using QuavoTra.Helper.Interface;
using QuavoTra.Engine.Common;
using QuavoTra.Helper.Entity;
using QuavoTra.Engine.Business.Entity;




namespace QuavoTra.Helper.Product
{
    public class MesTaskHelper : ITask
    {

        #region Task管理

        public override string GetMyProcessStartSql(int start, int limit,ref int Count, string ProcessGUID)
        {
            // When no GUID is given this is a single space, so the concatenation below still forms
            // a valid statement with no extra condition.
            string ProcessFilter = " ";
            if (!string.IsNullOrEmpty(ProcessGUID))
            {
                // Single quotes are doubled so the value stays inside the quoted literal: "ab'c"
                // becomes and A.ProcessGUID='ab''c'. The A alias is needed because both joined
                // tables have a ProcessGuid column.
                ProcessFilter = "and A.ProcessGUID='" + ProcessGUID.Replace("'", "''") + "'";
            }
            // Returns only instances the user created, newest first because ProcessInstanceID is
            // sorted descending.
            string sql = @"select * from WfProcessInstance A inner join WfProcess B on A.ProcessGuid=B.ProcessGuid
            where CreatedByUserID=" + LoginUser.UserID + " " + ProcessFilter + " order by ProcessInstanceID desc";
            return sql;
        }

        public override string GetMyProcessEndSql(int start, int limit,ref int Count, string ProcessGUID)
        {
            string ProcessFilter = " ";
            if (!string.IsNullOrEmpty(ProcessGUID))
            {
                ProcessFilter = "and A.ProcessGUID='" + ProcessGUID.Replace("'", "''") + "'";
            }
            // Same shape as the start query, but filtered on EndedByUserID instead of
            // CreatedByUserID.
            string sql = @"select * from WfProcessInstance A inner join WfProcess B on A.ProcessGuid=B.ProcessGuid
            where EndedByUserID=" + LoginUser.UserID + " " + ProcessFilter + " order by ProcessInstanceID desc";

            return sql;
        }

        public override string GetMyTaskReadyToDoSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            string ProcessFilter = " ";
            if (!string.IsNullOrEmpty(ProcessGUID))
            {
                // The view is the only source in these queries, so ProcessGUID needs no alias
                // here.
                ProcessFilter = "and ProcessGUID='" + ProcessGUID.Replace("'", "''") + "'";
            }
            // Returns tasks assigned to the current user, newest TaskID first.
            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessFilter + " order by TaskID desc";
            return sql;
        }
        public override string GetMyTaskHaveDoneSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            string ProcessFilter = " ";
            if (!string.IsNullOrEmpty(ProcessGUID))
            {
                ProcessFilter = "and ProcessGUID='" + ProcessGUID.Replace("'", "''") + "'";
            }
            // Uses the same assignee filter and ordering as the to-do query above.
            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessFilter + " order by TaskID desc";
            return sql;
        }

        public override string GetMyTaskEntrustSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            string ProcessFilter = " ";
            if (!string.IsNullOrEmpty(ProcessGUID))
            {
                ProcessFilter = "and ProcessGUID='" + ProcessGUID.Replace("'", "''") + "'";
            }

            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessFilter + " order by TaskID desc";
            return sql;
        }

        public override string GetMyTaskOtherSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            string ProcessFilter = " ";
            if (!string.IsNullOrEmpty(ProcessGUID))
            {
                ProcessFilter = "and ProcessGUID='" + ProcessGUID.Replace("'", "''") + "'";
            }
            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessFilter + " order by TaskID desc";
            return sql;
        }

        public override string GetHaveReadSql(int start, int limit, ref int Count, string ProcessGUID)
        {
            string ProcessFilter = " ";
            if (!string.IsNullOrEmpty(ProcessGUID))
            {
                ProcessFilter = "and ProcessGUID='" + ProcessGUID.Replace("'", "''") + "'";
            }

            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessFilter + " order by TaskID desc";
            return sql;
        }
        #endregion



    }
}
