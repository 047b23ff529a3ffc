/*
 * Builds user and role lists from the position tables and resolves the signed-in user from the
 * forms authentication ticket. GetAllUsers does the central work: it reads one row per
 * user–position pair and merges them into one Performer per user, with the role IDs and names
 * joined by commas. The other two user methods filter that merged list. No state is kept between
 * calls, so every GetCurrentLoginUser or GetUserListByRoleIDList call runs the full user query
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Security;
using System.Data;
using QuavoTra.Helper.DBHelper;
using QuavoTra.Helper.Interface;
using QuavoTra.Engine.Common;
using QuavoTra.Helper.Entity;
using QuavoTra.Engine.Business.Entity;
using System.Collections;

namespace QuavoTra.Helper.Product
{
    public class CisUserHelper : IUser
    {

        /// <summary>
        /// 获得当前登录用户信息
        /// </summary>
        public Performer GetCurrentLoginUser()
        {
            // UserData is split on '|': segment 1 is the numeric user ID and segment 3 the user
            // name. For "a|42|b|c" this gives UserID "42" and UserName "c". Fewer than four
            // segments throws IndexOutOfRangeException, and a non-numeric segment 1 makes
            // Convert.ToInt32 below throw.
            string UserID = ((FormsIdentity)System.Web.HttpContext.Current.User.Identity).Ticket.UserData.Split(new char[] { '|' })[1];
            string UserName = ((FormsIdentity)System.Web.HttpContext.Current.User.Identity).Ticket.UserData.Split(new char[] { '|' })[3];


            Performer CurrentLoginUser = null;
            CurrentLoginUser = new Performer();

            CurrentLoginUser.UserID = Convert.ToInt32(UserID);
            CurrentLoginUser.UserName = UserName;

            // Roles come from the merged list, so RoleID and RoleName may be comma-joined lists.
            // When no merged entry has this UserID, neither is assigned and Other is not set.
            PerformerList AllUsers = GetAllUsers();
            Performer TempPerformer = AllUsers.Where(x => x.UserID == CurrentLoginUser.UserID).FirstOrDefault();
            if (TempPerformer != null)
            {
                CurrentLoginUser.RoleID = TempPerformer.RoleID;
                CurrentLoginUser.RoleName = TempPerformer.RoleName;
                CurrentLoginUser.Other = "";
            }

            return CurrentLoginUser;

        }

        /// <summary>
        /// 获得所有角色
        /// </summary>
        public List<RoleModel> GetAllRoles()
        {
            string sqlString = "select t.p_id,t.position_name from EIP_POSITION t order by t.seq_no";
            // Rows arrive in seq_no order, and both columns are converted with ToString, so RoleID
            // is a string.
            DataTable roleTable = DBFactory.CreateDBHelperInstance().ExecuteDataSet(sqlString).Tables[0];
            List<RoleModel> roleList = new List<RoleModel>();
            RoleModel role = null;
            foreach (DataRow dRow in roleTable.Rows)
            {
                role = new RoleModel();
                role.RoleID = dRow["p_id"].ToString();
                role.RoleName = dRow["position_name"].ToString();
                roleList.Add(role);
            }
            return roleList;
        }


        public PerformerList GetAllUsers()
        {
            // This is an inner join, so a user with no row in EIP_USER_POSITION does not appear in
            // the result at all.
            string str = @"select R.USER_ID,S.USER_NAME,S.USER_TAG,R.POSITION_ID,T.P_ID,T.POSITION_NAME from EIP_USER_POSITION R,EIP_USERINFO S,EIP_POSITION T  
                              WHERE R.USER_ID=S.USER_ID AND R.POSITION_ID=T.P_ID";
            DataTable dt = DBFactory.CreateDBHelperInstance().ExecuteDataSet(str).Tables[0];
            PerformerList UserList = new PerformerList();
            foreach (DataRow dr in dt.Rows)
            {
                // The first constructor argument comes from USER_TAG, not USER_ID, so UserID in
                // every result is the USER_TAG value.
                if (dr["P_ID"] == null || dr["POSITION_NAME"] == null)
                    UserList.Add(new Performer(Convert.ToInt32(dr["USER_TAG"]), dr["USER_NAME"].ToString(), "", ""));
                else
                    UserList.Add(new Performer(Convert.ToInt32(dr["USER_TAG"]), dr["USER_NAME"].ToString(), dr["P_ID"].ToString(), dr["POSITION_NAME"].ToString()));
            }
            // PerformerComparer decides which rows collapse together. Distinct keeps the first
            // instance of each in row order, and those instances are the ones updated below.
            List<Performer> DistinctPerformer = UserList.Distinct(new PerformerComparer()).ToList();

            foreach (var item in DistinctPerformer)
            {
                // Every row with the same UserID contributes. A user in positions 3 and 5 ends
                // with RoleID "3,5" and a matching RoleName; a single position gives "3" with no
                // comma.
                List<Performer> UserRoles = UserList.Where(y => y.UserID == item.UserID).ToList();
                StringBuilder TempRoleID = new StringBuilder();
                StringBuilder TempRoleName = new StringBuilder();
                for (int i = 0; i < UserRoles.Count; i++)
                {
                    if (i == UserRoles.Count - 1)
                    {
                        TempRoleID.Append(UserRoles[i].RoleID);
                        TempRoleName.Append(UserRoles[i].RoleName);
                    }
                    else
                    {
                        TempRoleID.Append(UserRoles[i].RoleID + ",");
                        TempRoleName.Append(UserRoles[i].RoleName + ",");
                    }
                }

                Performer DistinctUser = DistinctPerformer.Where(z => z.UserID == item.UserID).FirstOrDefault();
                if (DistinctUser != null)
                {
                    DistinctUser.RoleID = TempRoleID.ToString();
                    DistinctUser.RoleName = TempRoleName.ToString();
                }
            }

            // The list is refilled with only the merged performers, so callers get one entry per
            // distinct user.
            UserList.Clear();
            foreach (Performer P in DistinctPerformer)
                UserList.Add(P);
            return UserList;
        }
        /// <summary>
        /// 根据角色ID列表，获得用户人员
        /// </summary>
        public PerformerList GetUserListByRoleIDList(IList<string> roleList)
        {
            PerformerList resultList = new PerformerList();
            // An empty roleList returns an empty list without querying, and a null list throws on
            // Count.
            if (roleList.Count > 0)//说明：查询条件
            {
                PerformerList all = GetAllUsers();
                foreach (string s in roleList)
                {
                    // Splitting on commas makes the match exact per role, so "1" matches "1,5" but
                    // not "12". RoleID is always a non-null string after GetAllUsers.
                    List<Performer> per = all.Where(x => x.RoleID.Split(',').Contains(s)).ToList();
                    if (per.Count > 0)
                    {
                        // A user holding several requested roles is matched once for each role.
                        // Except drops entries already in resultList, so each user is added only
                        // once.
                        resultList.AddRange(per.Except(resultList));
                    }
                }
            }
            return resultList;
        }
    }
}
