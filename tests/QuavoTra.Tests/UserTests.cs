/*
 * Checks both user directories against fixed demo data. UserHelper reads users and roles from the
 * demo tables, and CisUserHelper builds each person's roles from their positions, joining several
 * IDs and names with commas. Login.As sets the user whose record GetCurrentLoginUser returns.
 */
using System.Collections.Generic;
using System.Linq;
using QuavoTra.Engine.Common;
using QuavoTra.Helper.Product;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The user directories: UserHelper over the demo tables, CisUserHelper over the host's EIP tables.
    /// </summary>
    public class UserTests
    {
        static string Users(IEnumerable<Performer> users)
        {
            // Sorts by UserID and prints the ID, name, role ID and role name, so the comparisons
            // do not depend on the order the helper returns.
            return string.Join(",", users.OrderBy(u => u.UserID).Select(u => u.UserID + " " + u.UserName + " " + u.RoleID + " " + u.RoleName));
        }

        [Fact]
        public void UserHelperReadsTheSignedInUserAndTheDemoDirectory()
        {
            var helper = new UserHelper();
            Login.As(4);
            Assert.Equal("4 王五 3 员工", Users(new[] { helper.GetCurrentLoginUser() }));
            Assert.Equal("1 管理员,2 部门经理,3 员工", string.Join(",", helper.GetAllRoles().Select(r => r.RoleID + " " + r.RoleName)));
            Assert.Equal("1 管理员 1 管理员,2 张三 2 部门经理,3 李四 3 员工,4 王五 3 员工", Users(helper.GetAllUsers()));
            // A null entry in the role list matches nobody and does not stop the other IDs from
            // matching.
            Assert.Equal("2 张三 2 部门经理,3 李四 3 员工,4 王五 3 员工", Users(helper.GetUserListByRoleIDList(new[] { "2", "3", null })));
            Assert.Empty(helper.GetUserListByRoleIDList(new string[0]));
        }

        [Fact]
        public void CisUserHelperJoinsEachPersonsPositions()
        {
            var helper = new CisUserHelper();
            Login.As(2);
            // The person who holds both P02 and P03 reports both, with the ID list and the name
            // list in the same order.
            Assert.Equal("2 张三 P02,P03 部门经理,员工", Users(new[] { helper.GetCurrentLoginUser() }));
            Assert.Equal("P01 总经理,P02 部门经理,P03 员工", string.Join(",", helper.GetAllRoles().Select(r => r.RoleID + " " + r.RoleName)));
            Assert.Equal("1 管理员 P01 总经理,2 张三 P02,P03 部门经理,员工,3 李四 P03 员工,4 王五 P03 员工", Users(helper.GetAllUsers()));
            Assert.Equal("1 管理员 P01 总经理,2 张三 P02,P03 部门经理,员工", Users(helper.GetUserListByRoleIDList(new[] { "P01", "P02" })));
            // One holding two of the positions is listed once.
            Assert.Equal("2,3,4", string.Join(",", helper.GetUserListByRoleIDList(new[] { "P02", "P03" }).Select(u => u.UserID).OrderBy(u => u)));
            // A role is matched whole, not as part of another's ID.
            Assert.Empty(helper.GetUserListByRoleIDList(new[] { "P0" }));
            Assert.Empty(helper.GetUserListByRoleIDList(new string[0]));
        }
    }
}
