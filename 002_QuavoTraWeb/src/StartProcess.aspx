<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="StartProcess.aspx.cs" Inherits="QuavoTra.Web.StartProcessTeach" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>教学：启动流程</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>教学：启动流程并写入 WF_DEMO_TEST</h3>
        <table>
            <tr><td>流程GUID</td><td><asp:TextBox ID="ProcessGUID" runat="server" Columns="40" /></td></tr>
            <tr><td>标题</td><td><asp:TextBox ID="TB_Title" runat="server" /></td></tr>
            <tr><td>仪器名称</td><td><asp:TextBox ID="TB_InstrumentName" runat="server" /></td></tr>
            <tr><td>价格</td><td><asp:TextBox ID="TB_Price" runat="server" /></td></tr>
            <tr><td>详细</td><td><asp:TextBox ID="TB_Detail" runat="server" TextMode="MultiLine" Rows="4" Columns="40" /></td></tr>
        </table>
        <asp:Button ID="Btn_StartProcess" runat="server" Text="启动流程" OnClick="Btn_StartProcess_Click" />
    </form>
</body>
</html>
