/*
 * Serves users and roles from the Wf_Demo_User and Wf_Demo_Role tables, and the current user from
 * CommonHelper's login values. Each query opens a new DbUtility through DBFactory and maps every
 * row of the first table into a RoleModel or a Performer.
 */
using QuavoTra.Engine.Common;
using QuavoTra.Helper.DBHelper;
using QuavoTra.Helper.Entity;
using QuavoTra.Helper.Interface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace QuavoTra.Helper.Product
{
    public class UserHelper : IUser
    {
        public Engine.Common.Performer GetCurrentLoginUser()
        {
            Performer _PerformerInfo = new Performer();
            _PerformerInfo.UserID = CommonHelper.GetLoginUserId();
            _PerformerInfo.UserName = CommonHelper.GetLoginUserName();
            // RoleID takes a string, so the login role ID is converted.
            _PerformerInfo.RoleID = CommonHelper.GetLoginRoleId().ToString();
            _PerformerInfo.RoleName = CommonHelper.GetLoginRoleName();
            return _PerformerInfo;
        }

        public List<RoleModel> GetAllRoles()
        {
            string strsql = @"select * from Wf_Demo_Role";
            DataTable dt = DBFactory.CreateDBHelperInstance().ExecuteDataSet(strsql, null).Tables[0];
            List<RoleModel> model = new List<RoleModel>();
            RoleModel roleModel = null;

            foreach (DataRow dr in dt.Rows)
            {
                roleModel = new RoleModel();
                roleModel.RoleID = dr["rId"].ToString();
                roleModel.RoleName = Convert.ToString(dr["rName"]);
                model.Add(roleModel);
            }
            return model;
        }

        public PerformerList GetAllUsers()
        {
            // Users without a matching role row are left out by the join.
            string strsql = @"select  u.*,r.* from Wf_Demo_User u, Wf_Demo_Role r where u.uRoleId=r.rId";
            DataTable dt = DBFactory.CreateDBHelperInstance().ExecuteDataSet(strsql, null).Tables[0];
            PerformerList _PerformerList = new PerformerList();

            foreach (DataRow dr in dt.Rows)
            {
                // Convert.ToInt32 throws on a null uBID, since DBNull cannot be converted to an
                // integer.
                _PerformerList.Add(new Performer(Convert.ToInt32(dr["uBID"]), dr["uName"].ToString(), dr["rId"].ToString(), Convert.ToString(dr["rName"])));
            }
            return _PerformerList;
        }
        /// <summary>
        /// 根据RoleID集合取得用户信息列表
        /// </summary>
        public PerformerList GetUserListByRoleIDList(IList<string> roleList)
        {
            PerformerList _PerformerList = new PerformerList();
            // An empty role list returns an empty PerformerList without a query; a null list
            // throws on Count.
            if (roleList.Count > 0)
            {
                StringBuilder sbRoleList = new StringBuilder();
                List<DbParameter> parameters = new List<DbParameter>();
                int i = 0;
                // Each role ID gets its own parameter: 3 and 7 give in(@roleId0,@roleId1), with 3
                // and 7 bound by name.
                foreach (string c in roleList)
                {
                    if (i != 0) sbRoleList.Append(",");
                    sbRoleList.Append("@roleId" + i);
                    // A null role ID is bound as DBNull, which IN never matches.
                    parameters.Add(new SqlParameter("@roleId" + i, (object)c ?? DBNull.Value));
                    i++;
                }
                // Only parameter names are joined into the text; the values travel in the
                // parameter list.
                string strsql = @"select  u.*,r.* from Wf_Demo_User u, Wf_Demo_Role r where u.uRoleId=r.rId and uRoleId in(" + sbRoleList.ToString() + ") ";
                DataTable dt = DBFactory.CreateDBHelperInstance().ExecuteDataSet(strsql, parameters).Tables[0];

                foreach (DataRow dr in dt.Rows)
                {
                    _PerformerList.Add(new Performer(Convert.ToInt32(dr["uBID"]), dr["uName"].ToString(), dr["rId"].ToString(), Convert.ToString(dr["rName"])));
                }
            }
            return _PerformerList;
        }

    }
}
