<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="UserMessage.aspx.cs" Inherits="QuavoTra.Web.Remind.UserMessage" %>
<script runat="server">
    public class Message
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string Url { get; set; }
        public DateTime CreatedDateTime { get; set; }
    }

    // The login user's reminders (QuavoTra.Message.MessageAlert), newest first.
    System.Collections.Generic.IEnumerable<Message> Messages()
    {
        return QuavoTra.Engine.Data.RepositoryFactory.CreateRepository().Query<Message>(
            "select Title, Content, Url, CreatedDateTime from WfUserMessage where UserID = " + QuavoTra.Engine.Utility.ConfigHelper.ParameterPrefix + "UserID order by CreatedDateTime desc, MessageID desc",
            new { UserID = QuavoTra.Helper.CommonHelper.GetLoginUserId() });
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>我的提醒</title>
    <style>body { font: 14px sans-serif; } table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: .2em .5em; }</style>
</head>
<body>
    <table>
        <tr><th>时间</th><th>标题</th><th>内容</th></tr>
        <% foreach (Message m in Messages()) { %>
        <tr>
            <td><%= m.CreatedDateTime.ToString("yyyy-MM-dd HH:mm") %></td>
            <td><% if (string.IsNullOrEmpty(m.Url)) { %><%= HttpUtility.HtmlEncode(m.Title) %><% } else { %><a href="<%= HttpUtility.HtmlAttributeEncode(m.Url) %>"><%= HttpUtility.HtmlEncode(m.Title) %></a><% } %></td>
            <td><%= HttpUtility.HtmlEncode(m.Content) %></td>
        </tr>
        <% } %>
    </table>
</body>
</html>
