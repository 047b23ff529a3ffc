<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ShowTasks.aspx.cs" Inherits="QuavoTra.Web.TempFile.ShowTasks" %>
<%@ Import Namespace="Newtonsoft.Json.Linq" %>
<script runat="server">
    // One table row per label of items ('a','b',...) with the values (a JSON array of DataItemValue) of
    // each of the lists, the tasks of a value's Message (split at #) under it.
    string Rows(string items, params string[] values)
    {
        var sb = new System.Text.StringBuilder();
        JArray names = JArray.Parse("[" + items + "]");
        JArray[] lists = Array.ConvertAll(values, v => JArray.Parse(v ?? "[]"));
        for (int i = 0; i < names.Count; i++)
        {
            sb.Append("<tr><td>" + HttpUtility.HtmlEncode((string)names[i]) + "</td>");
            string message = "";
            foreach (JArray list in lists)
            {
                JToken v = i < list.Count ? list[i] : null;
                string remark = v == null ? "" : (string)v["Remark"];
                string count = v == null ? "" : (string)v["value"];
                sb.Append("<td>" + (string.IsNullOrEmpty(remark) ? count : "<a href='?UserID=" + HttpUtility.UrlEncode(remark) + "'>" + count + "</a>") + "</td>");
                if (v != null && !string.IsNullOrEmpty((string)v["Message"])) message = (string)v["Message"];
            }
            sb.Append("<td>" + HttpUtility.HtmlEncode(message).Replace("#", "<br />") + "</td></tr>");
        }
        return sb.ToString();
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>任务统计</title>
    <style>body { font: 14px sans-serif; } table { border-collapse: collapse; margin-bottom: 1em; } td, th { border: 1px solid #ccc; padding: .2em .5em; vertical-align: top; }</style>
    <script>
        // Shows the statistics of the period in the field: ?Year=, ?Month=, ?Day= or ?DayFrom=&DayTo=, for the same user.
        function go(keys) {
            var q = new URLSearchParams(location.search), n = new URLSearchParams();
            ['UserID', 'IsMain'].forEach(function (k) { if (q.get(k)) n.set(k, q.get(k)); });
            keys.forEach(function (k) { n.set(k, document.getElementById('input' + k).value); });
            location.search = n.toString();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            年 <asp:TextBox ID="inputYear" runat="server" Width="5em" /> <button type="button" onclick="go(['Year'])">按年</button>
            月 <asp:TextBox ID="inputMonth" runat="server" Width="6em" /> <button type="button" onclick="go(['Month'])">按月</button>
            日 <asp:TextBox ID="inputDay" runat="server" Width="7em" /> <button type="button" onclick="go(['Day'])">按日</button>
            从 <asp:TextBox ID="inputDayFrom" runat="server" Width="7em" /> 到 <asp:TextBox ID="inputDayTo" runat="server" Width="7em" />
            <button type="button" onclick="go(['DayFrom', 'DayTo'])">按时间段</button>
            <a href="?IsMain=1">所有用户</a> <a href="?IsMain=0">我的</a>
        </p>
        <h3><%= HttpUtility.HtmlEncode(LoginUserName) %> 的任务</h3>
        <table>
            <tr><th>类别</th><th>任务数</th><th>任务</th></tr>
            <%= Rows(DataItem, DataValue) %>
        </table>
        <h3>按时间统计</h3>
        <table>
            <tr><th>时间</th><th>任务数</th><th>待处理与已读</th><th>待处理与已读的任务</th></tr>
            <%= Rows(DataItemCal, DataValueCal, DataValueCalNot) %>
        </table>
    </form>
</body>
</html>
