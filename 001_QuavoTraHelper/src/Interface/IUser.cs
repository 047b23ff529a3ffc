using QuavoTra.Engine.Common;
using QuavoTra.Helper.Entity;
using System.Collections.Generic;

namespace QuavoTra.Helper.Interface
{
    /// <summary>
    /// Implemented by the type named in the ProductUser setting, which UserFactory loads from
    /// QuavoTra.Helper.
    /// </summary>
    interface IUser
    {
        Performer GetCurrentLoginUser();
        List<RoleModel> GetAllRoles();
        PerformerList GetAllUsers();
        PerformerList GetUserListByRoleIDList(IList<string> roleList);
    }
}
