<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RunProcessTeach.aspx.cs" Inherits="QuavoTra.Web.RunProcessTeach4" %>
<%@ Register TagPrefix="wf" Namespace="QuavoTra.Helper" Assembly="QuavoTra.Helper" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>教学：运行流程</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>教学：运行流程</h3>
        <table>
            <tr><td>标题</td><td><asp:Label ID="Label1" runat="server" /></td></tr>
            <tr><td>仪器名称</td><td><asp:Label ID="Label2" runat="server" /></td></tr>
            <tr><td>价格</td><td><asp:Label ID="Label3" runat="server" /></td></tr>
            <tr><td>详细</td><td><asp:Label ID="Label4" runat="server" /></td></tr>
        </table>
        <%-- The page has no designed form: its save posts an empty value list. --%>
        <input type="hidden" name="txt_flowhtml" value='{"count":"0","list":[]}' />
        <wf:BehaviorHtml ID="WriteHtml" runat="server" />
    </form>
</body>
</html>
