using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Security;

namespace QuavoTra.Tests
{
    /// <summary>
    /// Signs a demo user in for the code under test, as the host's sign-in page does: a request
    /// whose user carries the forms ticket "RoleID|UserID|RoleName|UserName".
    /// </summary>
    public static class Login
    {
        public static readonly string[][] Users =
        {
            null,
            new[] { "1", "1", "管理员", "管理员" },
            new[] { "2", "2", "部门经理", "张三" },
            new[] { "3", "3", "员工", "李四" },
            new[] { "3", "4", "员工", "王五" }
        };

        static readonly object ClientConfiguration = Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true);

        public static void As(int userID)
        {
            var ticket = new FormsAuthenticationTicket(1, Users[userID][3], DateTime.Now, DateTime.Now.AddHours(1), false, string.Join("|", Users[userID]));
            var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/CIS.MES.Site/", ""), new HttpResponse(new StringWriter()));
            context.User = new GenericPrincipal(new FormsIdentity(ticket), new string[0]);
            HttpContext.Current = context;
            // Mono's System.Web takes the process's configuration over at the first request, and for
            // a request outside a hosted site then fails to read any setting: give the test's back.
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ClientConfiguration);
        }
    }
}
