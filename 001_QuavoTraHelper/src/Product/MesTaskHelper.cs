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

        public override string GetMyProcessStartSql(int start, int limit,ref int Count, string TableName)
        {
            string ProcessGuid = " ";
            if (!string.IsNullOrEmpty(TableName))
            {
                ProcessGuid = "and A.ProcessGUID='" + TableName.Replace("'", "''") + "'";
            }
            string sql = @"select * from WfProcessInstance A inner join WfProcess B on A.ProcessGuid=B.ProcessGuid
            where CreatedByUserID=" + LoginUser.UserID + " " + ProcessGuid + " order by ProcessInstanceID desc";
            return sql;
        }

        public override string GetMyProcessEndSql(int start, int limit,ref int Count, string TableName)
        {
            string ProcessGuid = " ";
            if (!string.IsNullOrEmpty(TableName))
            {
                ProcessGuid = "and A.ProcessGUID='" + TableName.Replace("'", "''") + "'";
            }
            string sql = @"select * from WfProcessInstance A inner join WfProcess B on A.ProcessGuid=B.ProcessGuid
            where EndedByUserID=" + LoginUser.UserID + " " + ProcessGuid + " order by ProcessInstanceID desc";

            return sql;
        }

        public override string GetMyTaskReadyToDoSql(int start, int limit, ref int Count, string TableName)
        {
            string ProcessGuid = " ";
            if (!string.IsNullOrEmpty(TableName))
            {
                ProcessGuid = "and ProcessGUID='" + TableName.Replace("'", "''") + "'";
            }
            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessGuid + " order by TaskID desc";
            return sql;
        }
        public override string GetMyTaskHaveDoneSql(int start, int limit, ref int Count, string TableName)
        {
            string ProcessGuid = " ";
            if (!string.IsNullOrEmpty(TableName))
            {
                ProcessGuid = "and ProcessGUID='" + TableName.Replace("'", "''") + "'";
            }
            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessGuid + " order by TaskID desc";
            return sql;
        }

        public override string GetMyTaskEntrustSql(int start, int limit, ref int Count, string TableName)
        {
            string ProcessGuid = " ";
            if (!string.IsNullOrEmpty(TableName))
            {
                ProcessGuid = "and ProcessGUID='" + TableName.Replace("'", "''") + "'";
            }

            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessGuid + " order by TaskID desc";
            return sql;
        }

        public override string GetMyTaskOtherSql(int start, int limit, ref int Count, string TableName)
        {
            string ProcessGuid = " ";
            if (!string.IsNullOrEmpty(TableName))
            {
                ProcessGuid = "and ProcessGUID='" + TableName.Replace("'", "''") + "'";
            }
            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessGuid + " order by TaskID desc";
            return sql;
        }

        public override string GetHaveReadSql(int start, int limit, ref int Count, string TableName)
        {
            string ProcessGuid = " ";
            if (!string.IsNullOrEmpty(TableName))
            {
                ProcessGuid = "and ProcessGUID='" + TableName.Replace("'", "''") + "'";
            }

            string sql = @"SELECT * FROM vwWfActivityInstanceTasks
            WHERE AssignedToUserID=" + LoginUser.UserID + " " + ProcessGuid + " order by TaskID desc";
            return sql;
        }
        #endregion



    }
}
