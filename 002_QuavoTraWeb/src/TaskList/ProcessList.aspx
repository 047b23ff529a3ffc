<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ProcessList.aspx.cs" Inherits="QuavoTra.Web.TaskList.ProcessList" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>流程列表</title>
    <style>body { font: 14px sans-serif; } table { border-collapse: collapse; } td, th { padding: .2em .5em; } #tree ul { margin: 0; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <ext:ResourceManager ID="MainResourceMgr" runat="server" />
        <div id="tree"></div>
        <p>
            <ext:Button ID="btnAdd" runat="server" Text="新建流程" OnClientClick="location.href='../WFDesign/Design/AddFlow.aspx'" />
            <button type="button" onclick="open1('../WFDesign/Design/AddFlow.aspx?ProcessGUID=')">编辑流程</button>
            <button type="button" onclick="open1('../WFDesign/Design/AddFlow.aspx?CopyProcessGUID=')">复制流程</button>
            <button type="button" onclick="open1('../FormDesignDrag/ProcessStart.aspx?ProcessGUID=')">发起流程</button>
            <ext:Button ID="btnDeleteForm" runat="server" Text="删除流程" OnClientClick="if (confirm('删除选中的流程？')) App.direct.Delete(Ext.selected('GridDevice'))" />
        </p>
        <ext:GridPanel ID="GridDevice" runat="server" Title="流程">
            <ext:Store ID="Store_GridDevice" runat="server" OnReadData="InitGridDevice" />
            <ext:Column runat="server" Text="流程名称" DataIndex="ProcessName" />
            <ext:Column runat="server" Text="流程ID" DataIndex="ProcessGUID" />
            <ext:Column runat="server" Text="文件" DataIndex="XmlFileName" />
            <ext:Column runat="server" Text="表单" DataIndex="PageUrl" />
            <ext:Column runat="server" Text="描述" DataIndex="Description" />
            <ext:DateColumn runat="server" Text="修改时间" DataIndex="LastUpdatedDateTime" Format="yyyy-MM-dd HH:mm" />
            <ext:GridView ID="GridView1" runat="server" />
        </ext:GridPanel>
    </form>
    <script>
        function open1(url) {
            var r = JSON.parse(Ext.selected('GridDevice'))[0];
            if (r) location.href = url + r.ProcessGUID;
        }
        // The categories from RefreshTree: [{text, children: [...]}, ...] as nested lists.
        function list(nodes) {
            return '<ul>' + nodes.map(function (n) { return '<li>' + n.text.replace(/</g, '&lt;') + (n.children ? list(n.children) : '') + '</li>'; }).join('') + '</ul>';
        }
        App.direct.RefreshTree(0, function (json) { document.getElementById('tree').innerHTML = list(JSON.parse(json)); });
    </script>
</body>
</html>
