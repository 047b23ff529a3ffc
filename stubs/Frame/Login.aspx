<%-- Stand-in for the host MES site's sign-in page (Frame/Login.aspx), which is not part of this product:
     signs in a chosen Wf_Demo_User, e.g. Login.aspx?UserID=2&ReturnUrl=..., by a forms ticket whose user
     data is "RoleID|UserID|RoleName|UserName", then returns to ReturnUrl. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.Configuration" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.Common" %>
<%@ Import Namespace="System.Web.Security" %>
<script runat="server">
    DataTable Users = new DataTable();

    protected void Page_Load(object sender, EventArgs e)
    {
        ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["SqlServerODPConnectionString"];
        DbProviderFactory factory = DbProviderFactories.GetFactory(cs.ProviderName);
        using (DbConnection conn = factory.CreateConnection())
        {
            conn.ConnectionString = cs.ConnectionString;
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = "select u.uBID, u.uName, u.uRoleId, r.rName from Wf_Demo_User u left join Wf_Demo_Role r on u.uRoleId = r.rId order by u.uBID";
            DbDataAdapter adapter = factory.CreateDataAdapter();
            adapter.SelectCommand = cmd;
            adapter.Fill(Users);
        }
        DataRow user = null;
        foreach (DataRow r in Users.Rows)
            if (r["uBID"].ToString() == Request["UserID"]) user = r;
        if (user == null)
            return;
        // Mono reads the <forms> settings (timeout, defaultUrl) only once asked to.
        FormsAuthentication.Initialize();
        string userData = user["uRoleId"] + "|" + user["uBID"] + "|" + user["rName"] + "|" + user["uName"];
        var ticket = new FormsAuthenticationTicket(1, user["uBID"].ToString(), DateTime.Now, DateTime.Now.Add(FormsAuthentication.Timeout), false, userData, FormsAuthentication.FormsCookiePath);
        Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)) { Path = FormsAuthentication.FormsCookiePath, HttpOnly = true });
        string returnUrl = Request["ReturnUrl"];
        Response.Redirect(string.IsNullOrEmpty(returnUrl) ? FormsAuthentication.DefaultUrl : returnUrl);
    }
</script>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>登录</title></head>
<body>
    <form method="get" action="Login.aspx">
        <% if (!string.IsNullOrEmpty(Request["ReturnUrl"])) { %>
        <input type="hidden" name="ReturnUrl" value="<%= HttpUtility.HtmlAttributeEncode(Request["ReturnUrl"]) %>" />
        <% } %>
        <select name="UserID">
        <% foreach (DataRow r in Users.Rows) { %>
            <option value="<%= r["uBID"] %>"><%= HttpUtility.HtmlEncode(r["uName"] + " (" + r["rName"] + ")") %></option>
        <% } %>
        </select>
        <input type="submit" value="登录" />
    </form>
</body>
</html>
