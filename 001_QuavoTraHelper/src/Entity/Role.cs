/*
 * Two role shapes, each an ID and a name; RoleModel2 uses lowercase property names.
 */
namespace QuavoTra.Helper.Entity
{
    public class RoleModel
    {
        public string RoleID { get; set; }
        public string RoleName { get; set; }
    }
    public class RoleModel2
    {
        public string roleid { get; set; }
        public string rolename { get; set; }
    }
}
