<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SelectAllUsersZtree.aspx.cs" Inherits="QuavoTra.Web.Common.NextStep.SelectAllUsersZtree" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>选择人员</title>
    <style>body { font: 13px sans-serif; } ul { list-style: none; padding-left: 18px; }</style>
</head>
<body>
<form id="form1" runat="server" onsubmit="return false;">
    <h3>选择人员</h3>
    <div id="tree">加载中…</div>
    <p><button type="button" onclick="choose()">确定</button></p>
    <input id="PerformersJSON" readonly="readonly" size="60" />
</form>
<script>
    // All users (NextStepZTreeJson.ashx) as a check list, under the one root whose id stands for them; the
    // checked users go back to the opener's PerformersJSON as "step*userId*userName+…,…".
    var query = /[?&]TaskID=(\d+)/.exec(location.search), data = query ? 'TaskID=' + query[1] : '';
    var x = new XMLHttpRequest(), all = [];
    x.open('POST', 'NextStepZTreeJson.ashx', true);
    x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    x.onload = function () {
        all = JSON.parse(x.responseText || '[]');
        var ids = all.map(function (n) { return n.id; }), html = '';
        all.forEach(function (g, i) {
            if (ids.indexOf(g.pId) >= 0) return;
            html += '<li><label><input type="checkbox" onclick="checkAll(this,' + i + ')" /> <b>' + esc(g.name) + '</b></label><ul>';
            all.forEach(function (u, j) { if (u.pId == g.id) html += '<li><label><input type="checkbox" value="' + j + '" data-group="' + i + '" /> ' + esc(u.name) + '</label></li>'; });
            html += '</ul></li>';
        });
        document.getElementById('tree').innerHTML = html ? '<ul>' + html + '</ul>' : '没有人员';
    };
    x.send(data);
    function esc(s) { return String(s).replace(/&/g, '&amp;').replace(/</g, '&lt;'); }
    function checkAll(box, i) { [].forEach.call(document.querySelectorAll('[data-group="' + i + '"]'), function (c) { c.checked = box.checked; }); }
    function choose() {
        var groups = {};
        [].forEach.call(document.querySelectorAll('[data-group]:checked'), function (c) {
            var u = all[c.value];
            (groups[u.pId] = groups[u.pId] || []).push(u.pId + '*' + u.id + '*' + u.name);
        });
        var value = Object.keys(groups).map(function (g) { return groups[g].join('+'); }).join(',');
        document.getElementById('PerformersJSON').value = value;
        if (window.opener && !window.opener.closed && window.opener.document.getElementById('PerformersJSON')) {
            window.opener.document.getElementById('PerformersJSON').value = value;
            window.close();
        }
    }
</script>
</body>
</html>
