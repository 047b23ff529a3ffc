<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ViewFlow.aspx.cs" Inherits="QuavoTra.Web.WFDesign.Design.ViewFlow" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>流程查看</title>
    <style>
        body { font: 13px sans-serif; }
        table { border-collapse: collapse; margin-bottom: 8px; }
        th, td { border: 1px solid #ccc; padding: 2px 6px; text-align: left; }
        th { background: #eee; }
        .now td { background: #fde9a9; }
        .marked td { color: #080; font-weight: bold; }
        #nodes tr { cursor: pointer; }
    </style>
</head>
<body>
<form id="propertyForm" runat="server">
    <h3>流程信息</h3>
    <table>
        <tr><th>流程实例ID</th><td><asp:Label ID="AppInstanceID" runat="server" /></td><th>流程名称</th><td><asp:Label ID="AppName" runat="server" /></td></tr>
        <tr><th>流程状态</th><td><asp:Label ID="ProcessState" runat="server" /></td><th>当前任务步骤</th><td><asp:Label ID="TaskActivityName" runat="server" /></td></tr>
        <tr><th>发起人</th><td><asp:Label ID="CreatedByUserName" runat="server" /></td><th>发起时间</th><td><asp:Label ID="CreatedDateTime" runat="server" /></td></tr>
    </table>

    <h3>当前审批步骤</h3>
    <table id="now">
        <tr><th>审批步骤</th><th>状态</th><th>提交人</th><th>提交时间</th><th>处理人</th></tr>
        <tr><td><asp:Label ID="NOWActivityName" runat="server" /></td><td><asp:Label ID="NOWActivityState" runat="server" /></td>
            <td><asp:Label ID="NOWCreatedByUserName" runat="server" /></td><td><asp:Label ID="NOWCreatedDateTime" runat="server" /></td>
            <td><asp:Label ID="NOWAssignedToUserName" runat="server" /></td></tr>
    </table>
    <asp:TextBox ID="NOWActivityGUID" runat="server" style="display:none" />

    <h3>审批步骤（点击查看任务）</h3>
    <table id="nodes"><tr><th>审批步骤</th><th>类型</th></tr></table>
    <table id="tasks"></table>

    <h3>连线</h3>
    <table id="lines"><tr><th>从</th><th>到</th><th>名称</th><th>方向</th><th>条件</th></tr></table>

    <h3>流程树</h3>
    <div id="tree"></div>
</form>
<script>var JSONDATA = <%= JSONDATA %>;</script>
<script>
    // Shows the flow of JSONDATA: the current activities (NOWActivityGUID) and the passed
    // (marked) lines stand out; a step's tasks come from GetTaskListByActivityGUID.ashx.
    var flow = window.JSONDATA || {}, nodes = flow.nodes || {}, lines = flow.lines || {}, pi = $('AppInstanceID').textContent;
    var now = $('NOWActivityGUID').value.split('#'), types = { 'start round': '开始', task: '任务', chat: '会签', node: '插件', fork: '分支', join: '合并', 'complex mix': '子流程', end: '结束' };
    function $(id) { return document.getElementById(id); }
    function esc(s) { return String(s == null ? '' : s).replace(/&/g, '&amp;').replace(/</g, '&lt;'); }
    function post(url, data, done) {
        var x = new XMLHttpRequest();
        x.open('POST', url, true);
        x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        x.onload = function () { done(x.status == 200 ? x.responseText : ''); };
        x.send(Object.keys(data).map(function (k) { return k + '=' + encodeURIComponent(data[k]); }).join('&'));
    }
    function row(table, cells, cls) {
        var tr = $(table).insertRow(-1);
        tr.className = cls || '';
        tr.innerHTML = cells.map(function (c) { return '<td>' + esc(c) + '</td>'; }).join('');
        return tr;
    }

    // The current activities, one row each (the labels hold them separated by '#').
    var cols = ['NOWActivityName', 'NOWActivityState', 'NOWCreatedByUserName', 'NOWCreatedDateTime', 'NOWAssignedToUserName'].map(function (id) { return $(id).textContent.split('#'); });
    $('now').rows[1].style.display = 'none';
    for (var i = 0; i < cols[0].length - 1; i++) row('now', cols.map(function (c) { return c[i]; }), 'now');

    for (var k in nodes) (function (n) {
        row('nodes', [n.name, types[n.type] || n.type], now.indexOf(n.id) >= 0 ? 'now' : '').onclick = function () {
            post('../GooFlow0.7/GetTaskListByActivityGUID.ashx', { ActivityGUID: n.id, ProcessInstanceID: pi }, function (r) { $('tasks').innerHTML = r; });
        };
    })(nodes[k]);
    for (var k in lines) {
        var l = lines[k];
        row('lines', [(nodes[l.from] || {}).name, (nodes[l.to] || {}).name, l.name, l.TransitionType, l.conditiontext], l.marked ? 'marked' : '');
    }

    // The process with its parent and child processes.
    if (pi) post('../GooFlow0.7/GettreeAllProcess.ashx', { ProcessInstanceID: pi }, function (r) {
        if (r.charAt(0) != '[') { $('tree').textContent = r; return; }
        var all = JSON.parse(r), ids = all.map(function (n) { return n.id; });
        function ul(parent) {
            var kids = all.filter(function (n) { return parent == null ? ids.indexOf(n.pId) < 0 : n.pId == parent; });
            return kids.length ? '<ul>' + kids.map(function (n) {
                var a = '<a href="ViewFlow.aspx?ProcessInstanceID=' + n.id + '&TaskID=0">' + esc(n.name) + ' (' + n.id + ')</a>';
                return '<li>' + (n.id == pi ? '<b>' + a + '</b>' : a) + ul(n.id) + '</li>';
            }).join('') + '</ul>' : '';
        }
        $('tree').innerHTML = ul(null);
    });
</script>
</body>
</html>
