/*
 * Carries one user with an optional role; PerformerList is a plain list of them with no members of
 * its own.
 */
using System.Collections.Generic;

namespace QuavoTra.Engine.Common
{
    /// <summary>
    /// 执行者：一个用户，及其所属角色
    /// </summary>
    public class Performer
    {
        public Performer()
        {
        }

        public Performer(int userID, string userName)
        {
            UserID = userID;
            UserName = userName;
        }

        /// <summary>
        /// Chains to the two-argument constructor for the user fields, then sets the role.
        /// ProcessModel passes empty strings here for users without a role.
        /// </summary>
        public Performer(int userID, string userName, string roleID, string roleName)
            : this(userID, userName)
        {
            RoleID = roleID;
            RoleName = roleName;
        }

        public int UserID { get; set; }
        public string UserName { get; set; }
        public string RoleID { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// 其它信息
        /// </summary>
        public string Other { get; set; }
    }

    /// <summary>
    /// 执行者列表
    /// </summary>
    public class PerformerList : List<Performer>
    {
    }
}
