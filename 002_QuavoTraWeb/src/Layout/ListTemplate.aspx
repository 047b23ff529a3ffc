<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ListTemplate.aspx.cs" Inherits="QuavoTra.Web.Layout.ListTemplate" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>任务列表</title>
    <style>body { font: 14px sans-serif; } table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: .2em .5em; }</style>
</head>
<body>
    <table id="list">
        <tr><th>任务ID</th><th>流程</th><th>标题</th><th>当前步骤</th><th>办理人</th><th>发起人</th><th>创建时间</th><th></th></tr>
    </table>
    <p>
        <button type="button" onclick="load(start - limit)">上一页</button>
        <span id="pager"></span>
        <button type="button" onclick="load(start + limit)">下一页</button>
    </p>
    <script>
        var type = <%= HttpUtility.JavaScriptStringEncode(Request.QueryString["TasksType"] ?? "3", true) %>, start = 0, limit = 20, total = 0;
        function esc(s) { var d = document.createElement('div'); d.innerText = s == null ? '' : s; return d.innerHTML; }
        function load(s) {
            if (s < 0 || (s > 0 && s >= total)) return;
            var x = new XMLHttpRequest();
            x.open('POST', 'ListData.ashx?TasksType=' + encodeURIComponent(type));
            x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            x.onload = function () {
                if (x.status != 200) return document.getElementById('pager').innerText = '加载失败 (' + x.status + ')';
                // ListData answers {total:'n',root:[...]}, a script object rather than strict JSON.
                var data = new Function('return ' + x.responseText)(), table = document.getElementById('list');
                start = s; total = parseInt(data.total, 10);
                while (table.rows.length > 1) table.deleteRow(1);
                data.root.forEach(function (t) {
                    var run = '../FormDesignDrag/ProcessRun.aspx?AppInstanceID=' + t.AppInstanceID + '&ProcessInstanceID=' + t.ProcessInstanceID + '&TaskID=' + t.TaskID + '&TasksType=' + encodeURIComponent(type);
                    var view = '../WFDesign/Design/ViewFlow.aspx?ProcessInstanceID=' + t.ProcessInstanceID + '&TaskID=' + t.TaskID;
                    table.insertRow().innerHTML = '<td>' + t.TaskID + '</td><td>' + esc(t.ProcessName) + '</td><td><a href="' + run + '">' + esc(t.AppName) + '</a></td><td>'
                        + esc(t.ActivityName) + '</td><td>' + esc(t.AssignedToUserName) + '</td><td>' + esc(t.CreatedByUserName) + '</td><td>'
                        + esc(String(t.TACreatedDateTime).replace('T', ' ').substring(0, 16)) + '</td><td><a href="' + run + '">办理</a> <a href="' + view + '">查看流程</a></td>';
                });
                document.getElementById('pager').innerText = '第 ' + (total ? start + 1 : 0) + '-' + Math.min(start + limit, total) + ' 条，共 ' + total + ' 条';
            };
            x.send('start=' + s + '&limit=' + limit);
        }
        load(0);
    </script>
</body>
</html>
