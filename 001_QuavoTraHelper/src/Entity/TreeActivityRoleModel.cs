using System;
using System.Collections.Generic;

namespace QuavoTra.Helper.Entity
{
    public class TreeActivityRoleModel
    {
        public Guid ProcessGUID { get; set; }
        public string RoleID { get; set; }

        public TreeActivityRoleModel(Guid processguid, string roleid)
        {
            this.ProcessGUID = processguid;
            this.RoleID = roleid;
        }
        /// <summary>
        /// Equality uses RoleID only, so entries with different ProcessGUIDs but the same role
        /// count as duplicates. A null RoleID throws in GetHashCode.
        /// </summary>
        public class TreeActivityRoleModelComparer : EqualityComparer<TreeActivityRoleModel>
        {
            public override bool Equals(TreeActivityRoleModel x, TreeActivityRoleModel y)
            {
                return x.RoleID == y.RoleID;
            }

            public override int GetHashCode(TreeActivityRoleModel obj)
            {
                return obj.RoleID.GetHashCode();
            }
        }
    }


    
}
