<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AddFlow.aspx.cs" Inherits="QuavoTra.Web.WFDesign.Design.AddFlow" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>流程设计</title>
    <style>
        body { font: 13px sans-serif; }
        table { border-collapse: collapse; margin-bottom: 8px; }
        th, td { border: 1px solid #ccc; padding: 2px 4px; vertical-align: top; }
        th { background: #eee; text-align: left; }
        td input { width: 90px; }
        td input[type=checkbox] { width: auto; }
        #msg { color: #a00; }
        .hide { display: none; }
    </style>
</head>
<body>
<form id="propertyForm" runat="server" onsubmit="return false;">
    <h3>流程信息</h3>
    <table>
        <tr><th>流程GUID</th><td><asp:TextBox ID="ProcessGUID" runat="server" ReadOnly="true" Width="300" /></td></tr>
        <tr><th>流程名称</th><td><asp:TextBox ID="ProcessName" runat="server" Width="300" /></td></tr>
        <tr><th>XML文件名</th><td><asp:TextBox ID="XmlFileName" runat="server" Width="300" />.xml</td></tr>
        <tr><th>XML目录</th><td><asp:TextBox ID="XmlFilePath" runat="server" Width="300" /></td></tr>
        <tr><th>流程描述</th><td><asp:TextBox ID="ProcessDescription" runat="server" TextMode="MultiLine" Width="300" /></td></tr>
        <tr><th>流程表单</th><td><asp:TextBox ID="PageUrl" runat="server" Width="80" />
            <asp:DropDownList ID="PageUrlSelect" runat="server" onchange="$('PageUrl').value=this.value" />
            <button type="button" onclick="saveForm(false)">保存表单</button>
            <button type="button" onclick="saveForm(true)">复制表单</button>
            <button type="button" onclick="getForm()">查看表单</button></td></tr>
        <tr><th>已有流程</th><td><asp:DropDownList ID="FlowList" runat="server" />
            <button type="button" onclick="location.href='AddFlow.aspx?ProcessGUID='+$('FlowList').value">编辑</button>
            <button type="button" onclick="location.href='AddFlow.aspx?CopyProcessGUID='+$('FlowList').value">复制为新流程</button>
            <button type="button" onclick="location.href='AddFlow.aspx'">新建流程</button></td></tr>
    </table>
    <div id="formview"></div>

    <h3>节点</h3>
    <table id="nodes">
        <tr><th>ID</th><th>名称</th><th>类型</th><th>表单#外部页面</th><th>会签类型 / 方式 / 完成比例</th><th>网关方向</th><th>子流程</th>
            <th>角色(id:名称,…)</th><th>用户(id:名称,…)</th><th>按钮</th><th>实现(程序集,接口,类,方法,后置,撤回,撤回后置,条件)</th><th></th></tr>
    </table>
    <button type="button" onclick="addNode()">添加节点</button>
    <div id="people"></div>

    <h3>连线</h3>
    <table id="lines">
        <tr><th>ID</th><th>从</th><th>到</th><th>名称</th><th>方向</th><th>条件类型</th><th>条件</th><th>优先级</th><th>并行选项</th><th></th></tr>
    </table>
    <button type="button" onclick="addLine()">添加连线</button>

    <p><button type="button" onclick="save()">保存流程</button>
        <button type="button" onclick="getStatus()">活动状态</button> <span id="msg"></span></p>
    <div id="formrole"></div>
    <div id="status"></div>

    <div class="hide">
        <asp:DropDownList ID="ele_open_start_endSelect" runat="server" />
        <asp:DropDownList ID="ele_openSelect" runat="server" />
        <asp:DropDownList ID="ele_ComplexTypeEnum" runat="server" />
        <asp:DropDownList ID="ele_MergeTypeEnum" runat="server" />
        <asp:DropDownList ID="ele_GatewayDirectionEnum" runat="server" />
        <asp:DropDownList ID="ele_TransitionType" runat="server" />
        <asp:DropDownList ID="ele_conditiontype" runat="server" />
        <asp:DropDownList ID="ele_parallelOption" runat="server" />
    </div>
</form>
<script>var JSONDATA = <%= JSONDATA %>;</script>
<script>
    // The flow is kept as the designer's JSON: nodes and lines keyed by id. The tables are built
    // from it, read back into it, and it is posted to AddFlow1.ashx with nodes and lines as arrays.
    var flow = window.JSONDATA || {}, seq = flow.initNum || 0, isadd = /CopyProcessGUID=/.test(location.search) ? '1' : '0';
    var nodes = [], lines = [];
    for (var k in flow.nodes || {}) nodes.push(flow.nodes[k]);
    for (var k in flow.lines || {}) lines.push(flow.lines[k]);
    if (!window.JSONDATA) $('msg').innerHTML = '流程定义无法读取';
    var types = [['start round', '开始'], ['task', '任务'], ['chat', '会签'], ['node', '插件'], ['fork', '分支'], ['join', '合并'], ['complex mix', '子流程'], ['end', '结束']];
    var buttons = ['Run', 'RunStratight', 'Withdraw', 'SentBack', 'Reverse', 'Entrust'], btnText = ['提交', '直接送出', '撤回', '送回', '反办', '委托'];
    var impl = ['assembly', 'Ainterface', 'modelclass', 'method', 'methodafter', 'methodback', 'methodbackafter', 'methodcondition'];

    function $(id) { return document.getElementById(id); }
    function esc(s) { return String(s == null || s == 'undefined' ? '' : s).replace(/&/g, '&amp;').replace(/"/g, '&quot;').replace(/</g, '&lt;'); }
    function inp(k, v, w) { return '<input name="' + k + '" placeholder="' + k + '" value="' + esc(v) + '"' + (w ? ' style="width:' + w + 'px"' : '') + ' />'; }
    function sel(k, options, v) {
        var html = options.map(function (o) { return '<option value="' + esc(o[0]) + '"' + (String(o[0]) == String(v) ? ' selected' : '') + '>' + esc(o[1]) + '</option>'; }).join('');
        if (v != null && v !== '' && !options.some(function (o) { return String(o[0]) == String(v); })) html += '<option selected value="' + esc(v) + '">' + esc(v) + '</option>';
        return '<select name="' + k + '">' + html + '</select>';
    }
    function list(id) { return [].map.call($(id).options, function (o) { return [o.value, o.text]; }); }
    var roleNames = {}; // the role list's names, for roles the stored definition gives by id alone
    function pairs(a, id, name) { return (a || []).map(function (x) { return x[id] + ':' + (x[name] || (id == 'roleid' && roleNames[x[id]]) || ''); }).join(','); }
    function unpairs(s, id, name) {
        return s.split(',').filter(function (x) { return x.trim(); }).map(function (x) { var p = x.split(':'), o = {}; o[id] = p[0].trim(); o[name] = (p[1] || '').trim(); return o; });
    }
    function post(url, data, done) {
        var x = new XMLHttpRequest();
        x.open('POST', url, true);
        x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        x.onload = function () { done(x.status == 200 ? x.responseText : null); };
        x.send(Object.keys(data).map(function (k) { return encodeURIComponent(k) + '=' + encodeURIComponent(data[k] == null ? '' : data[k]); }).join('&'));
    }
    function rows(id) { return [].slice.call($(id).rows, 1); }
    function val(tr, k) { var e = tr.querySelector('[name="' + k + '"]'); return e.type == 'checkbox' ? (e.checked ? '1' : '0') : e.value; }

    function render() {
        rows('nodes').concat(rows('lines')).forEach(function (tr) { tr.parentNode.removeChild(tr); });
        var flows = list('FlowList'), nodeList = nodes.map(function (n) { return [n.id, n.name]; });
        nodes.forEach(function (n, i) {
            var tr = $('nodes').insertRow(-1), open = String(n.open || '0').split('#'), b = (n.Buttons || [])[0] || {};
            tr.innerHTML = '<td>' + esc(n.id) + '</td><td>' + inp('name', n.name) + '</td><td>' + sel('type', types, n.type) + '</td>'
                + '<td>' + sel('form', list(n.type == 'start round' || n.type == 'end' ? 'ele_open_start_endSelect' : 'ele_openSelect'), open[0]) + inp('frame', open[1], 70) + '</td>'
                + '<td>' + sel('ComplexTypeEnum', list('ele_ComplexTypeEnum'), n.ComplexTypeEnum) + sel('MergeTypeEnum', list('ele_MergeTypeEnum'), n.MergeTypeEnum) + inp('completeorder', n.completeorder, 40) + '</td>'
                + '<td>' + sel('GatewayDirectionEnum', list('ele_GatewayDirectionEnum'), n.GatewayDirectionEnum) + '</td>'
                + '<td>' + sel('subid', [['', '']].concat(flows), n.subid) + '</td>'
                + '<td>' + inp('Roles', pairs(n.Roles, 'roleid', 'rolename')) + '</td><td>' + inp('Users', pairs(n.Users, 'userid', 'username')) + '</td>'
                + '<td>' + buttons.map(function (k, j) { return '<label><input type="checkbox" name="' + k + '"' + (b[k] == '1' ? ' checked' : '') + ' />' + btnText[j] + '</label>'; }).join(' ') + '</td>'
                + '<td>' + impl.map(function (k) { return inp(k, n[k], 60); }).join('') + '</td>'
                + '<td><button type="button" onclick="delNode(' + i + ')">删除</button>'
                + (/^[0-9a-f-]{36}$/.test(n.id) ? ' <button type="button" onclick="getRole(' + i + ')">字段权限</button>' : '') + '</td>';
            tr.querySelector('[name=type]').onchange = function () { sync(); render(); };
            // A new name only relabels the lines' choices, so the field clicked next keeps its click.
            tr.querySelector('[name=name]').onchange = function () {
                sync();
                [].forEach.call($('lines').querySelectorAll('option'), function (o) { if (o.value == n.id) o.text = n.name; });
            };
        });
        lines.forEach(function (l, i) {
            var tr = $('lines').insertRow(-1);
            tr.innerHTML = '<td>' + esc(l.id) + '</td><td>' + sel('from', nodeList, l.from) + '</td><td>' + sel('to', nodeList, l.to) + '</td><td>' + inp('name', l.name) + '</td>'
                + '<td>' + sel('TransitionType', list('ele_TransitionType'), l.TransitionType) + '</td><td>' + sel('conditiontype', list('ele_conditiontype'), l.conditiontype) + '</td>'
                + '<td>' + inp('conditiontext', l.conditiontext, 160) + '</td><td>' + inp('priority', l.priority, 40) + '</td><td>' + sel('parallelOption', list('ele_parallelOption'), l.parallelOption) + '</td>'
                + '<td><button type="button" onclick="sync();lines.splice(' + i + ',1);render()">删除</button></td>';
        });
    }

    // Reads the tables back into the nodes and lines (positions and other fields are kept).
    function sync() {
        rows('nodes').forEach(function (tr, i) {
            var n = nodes[i], form = val(tr, 'form'), frame = val(tr, 'frame'), b = {};
            ['name', 'type', 'ComplexTypeEnum', 'MergeTypeEnum', 'completeorder', 'GatewayDirectionEnum', 'subid'].concat(impl).forEach(function (k) { n[k] = val(tr, k); });
            n.open = form + (frame ? '#' + frame : '');
            n.Roles = unpairs(val(tr, 'Roles'), 'roleid', 'rolename');
            n.Users = unpairs(val(tr, 'Users'), 'userid', 'username');
            buttons.forEach(function (k) { b[k] = val(tr, k); });
            n.Buttons = /^(task|chat|complex mix)$/.test(n.type) ? [b] : [];
        });
        rows('lines').forEach(function (tr, i) {
            ['from', 'to', 'name', 'TransitionType', 'conditiontype', 'conditiontext', 'priority', 'parallelOption'].forEach(function (k) { lines[i][k] = val(tr, k); });
        });
    }

    function addNode() {
        sync();
        var round = !nodes.length, id = 'demo' + (++seq);
        nodes.push({ id: id, name: round ? '开始' : '节点' + seq, type: round ? 'start round' : 'task', open: '0', left: 20 + 120 * nodes.length, top: 40,
            width: round ? 24 : 86, height: 24, marked: 'false', alt: '', Buttons: [], Roles: [], Users: [] });
        render();
    }
    function delNode(i) {
        sync();
        var id = nodes.splice(i, 1)[0].id;
        lines = lines.filter(function (l) { return l.from != id && l.to != id; });
        render();
    }
    function addLine() {
        sync();
        var i = Math.min(lines.length, nodes.length - 2);
        lines.push({ id: 'demo' + (++seq), from: (nodes[i] || {}).id, to: (nodes[i + 1] || {}).id, name: '', type: 'sl', M: 0, marked: 'false', alt: '', TransitionType: 'Forward' });
        render();
    }

    // Saves the process information (AjaxType=info), then the flow (save-flow), then shows it again.
    function save() {
        sync();
        post('AddFlow1.ashx', { AjaxType: 'info', ProcessGUID: $('ProcessGUID').value, ProcessName: $('ProcessName').value, XmlFileName: $('XmlFileName').value,
            XmlFilePath: $('XmlFilePath').value, ProcessDescription: $('ProcessDescription').value.trim() }, function (guid) {
            if (!/^[0-9a-f-]{36}$/.test(guid || '')) { $('msg').innerHTML = { 'Add-1': '该XML文件已存在', 'Update-1': 'XML文件不存在', 'Add0': '新增失败' }[guid] || '保存失败'; return; }
            $('ProcessGUID').value = guid;
            var result = { initNum: seq, title: $('ProcessName').value, nodes: nodes, lines: lines, areas: [] };
            post('AddFlow1.ashx', { AjaxType: 'save-flow', ProcessGUID: guid, isadd: isadd, result: JSON.stringify(result) }, function (r) {
                if (r == null) $('msg').innerHTML = '流程保存失败'; else location.href = 'AddFlow.aspx?ProcessGUID=' + guid;
            });
        });
    }

    function saveForm(copy) {
        var id = copy ? $('PageUrlSelect').value + '-' + $('PageUrlSelect').options[$('PageUrlSelect').selectedIndex].text : $('PageUrl').value;
        post('AddFlow1.ashx', { AjaxType: 'save-form', ProcessGUID: $('ProcessGUID').value, FORM_ID: id }, function (r) {
            $('msg').innerHTML = r == null ? '请先保存流程信息' : '表单已保存';
            if (r != null) getForm();
        });
    }
    function getForm() {
        post('AddFlow1.ashx', { AjaxType: 'get-form', ProcessGUID: $('ProcessGUID').value }, function (r) {
            var f = r && JSON.parse(r);
            $('formview').innerHTML = f ? '<h4>表单：' + esc(f.FORM_NAME) + ' (' + f.FORM_ID + ')</h4>' + f.LAYOUTHTML : '流程没有表单';
            if (f) $('PageUrl').value = f.FORM_ID;
        });
    }

    // Form-field roles of an activity and the activities' statuses, through GetAddFormRole.ashx.
    var role = '../GooFlow0.7/GetAddFormRole.ashx';
    function getRole(i) {
        sync();
        var n = nodes[i], form = n.open && n.open != '0' ? n.open : $('PageUrl').value;
        post(role, { GetAdd: 'Get', form_id_open: form, form_processguid: $('ProcessGUID').value, form_activityguid: n.id }, function (r) {
            $('formrole').innerHTML = r == null ? '该节点没有表单' : '<h4>字段权限：' + esc(n.name) + '</h4>' + r;
            $('formrole').onclick = function (e) {
                if (e.target.tagName != 'BUTTON') return;
                var tr = e.target.parentNode.parentNode, c = tr.querySelectorAll('input');
                post(role, { GetAdd: 'Add', FORM_ID: form, PROCESSGUID: $('ProcessGUID').value, ACTIVITYGUID: n.id, ISREADONLY: c[0].checked, ISHIDE: c[1].checked, REGULAREX: c[2].value, CONTROLID: tr.id },
                    function (r) { e.target.textContent = r == '1' ? '已保存' : '保存失败'; });
            };
        });
    }
    function getStatus() {
        post(role, { GetAdd: 'GetStatus', PROCESSGUID: $('ProcessGUID').value }, function (r) {
            $('status').innerHTML = r == null ? '请先保存流程' : '<h4>活动状态</h4>' + r;
            $('status').onclick = function (e) {
                if (e.target.tagName != 'BUTTON') return;
                var tr = e.target.parentNode.parentNode, c = tr.querySelectorAll('input');
                post(role, { GetAdd: 'AddStatus', PROCESSGUID: $('ProcessGUID').value, ACTIVITYGUID: tr.id, STATUS: c[2].value, CONDITIONS: c[3].value },
                    function (r) { e.target.textContent = r == '1' ? '已保存' : '保存失败'; });
            };
        });
    }

    // The roles and users there are to choose from.
    post('../../Common/NextStep/NextStepZTreeJson.ashx', { IsRole: 1 }, function (r) {
        var roles = JSON.parse(r || '[]').slice(1).map(function (x) { roleNames[x.id] = x.name; return x.id + ':' + x.name; }).join(', ');
        sync();
        render();
        post('../../Common/NextStep/NextStepZTreeJson.ashx', {}, function (u) {
            $('people').innerHTML = '角色：' + esc(roles) + '<br />用户：' + esc(JSON.parse(u || '[]').slice(1).map(function (x) { return x.id + ':' + x.name; }).join(', '));
        });
    });
    render();
</script>
</body>
</html>
