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
        /// Equality uses ProcessGUID (the step's ID) and RoleID, so each role counts once per step.
        /// A null RoleID throws in GetHashCode.
        /// </summary>
        public class TreeActivityRoleModelComparer : EqualityComparer<TreeActivityRoleModel>
        {
            public override bool Equals(TreeActivityRoleModel x, TreeActivityRoleModel y)
            {
                return x.ProcessGUID == y.ProcessGUID && x.RoleID == y.RoleID;
            }

            public override int GetHashCode(TreeActivityRoleModel obj)
            {
                return obj.RoleID.GetHashCode();
            }
        }
    }


    
}
