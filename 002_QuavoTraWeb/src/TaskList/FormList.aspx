<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FormList.aspx.cs" Inherits="QuavoTra.Web.TaskList.FormList" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>表单列表</title>
    <style>body { font: 14px sans-serif; } table { border-collapse: collapse; } td, th { padding: .2em .5em; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <ext:ResourceManager ID="MainResourceMgr" runat="server" />
        <p>
            <ext:Button ID="btnAdd" runat="server" Text="新建表单" OnClientClick="location.href='../FormDesignDrag/DragLayout2.aspx'" />
            <button type="button" onclick="var r = JSON.parse(Ext.selected('GridDevice'))[0]; if (r) location.href = '../FormDesignDrag/DragLayout2.aspx?INI_FORM_ID=' + r.FORM_ID">编辑表单</button>
            <ext:Button ID="btnDeleteForm" runat="server" Text="删除表单" OnClientClick="if (confirm('删除选中的表单？')) App.direct.Delete(Ext.selected('GridDevice'))" />
        </p>
        <ext:GridPanel ID="GridDevice" runat="server" Title="表单">
            <ext:Store ID="Store_GridDevice" runat="server" OnReadData="InitGridDevice" />
            <ext:Column runat="server" Text="表单ID" DataIndex="FORM_ID" />
            <ext:Column runat="server" Text="表单名称" DataIndex="FORM_NAME" />
            <ext:Column runat="server" Text="描述" DataIndex="FORM_DESC" />
            <ext:DateColumn runat="server" Text="创建时间" DataIndex="FORM_CREATETIME" Format="yyyy-MM-dd HH:mm" />
            <ext:DateColumn runat="server" Text="修改时间" DataIndex="FORM_UPDATETIME" Format="yyyy-MM-dd HH:mm" />
            <ext:GridView ID="GridView1" runat="server" />
        </ext:GridPanel>
    </form>
</body>
</html>
