<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Result.aspx.cs" Inherits="QuavoTra.Web.WFProcessBar.Result" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>订单进度</title>
    <style>
        body { font: 13px sans-serif; }
        li { margin: 4px 0; color: #999; }
        li.done { color: #000; }
        li.done b { color: #080; }
    </style>
</head>
<body>
<form id="form1" runat="server">
    <ol id="timeline"></ol>
</form>
<script>
    // The timeline of ?orderid=&pid= from GetProcess.ashx ("[{title, content}, …]叒step"): the
    // stages up to the step reached stand out.
    function arg(k) { var m = new RegExp('[?&]' + k + '=([^&]*)').exec(location.search); return m ? decodeURIComponent(m[1].replace(/\+/g, ' ')) : ''; }
    function esc(s) { return String(s == null ? '' : s).replace(/&/g, '&amp;').replace(/</g, '&lt;'); }
    var x = new XMLHttpRequest();
    x.open('POST', 'GetProcess.ashx', true);
    x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    x.onload = function () {
        var answer = x.responseText.split('叒');
        if (answer.length < 2) { document.getElementById('timeline').outerHTML = '<p>没有该订单</p>'; return; }
        document.getElementById('timeline').innerHTML = JSON.parse(answer[0]).map(function (c, i) {
            return '<li' + (i < +answer[1] ? ' class="done"' : '') + '><b>' + esc(c.title) + '</b> ' + esc(c.content) + '</li>';
        }).join('');
    };
    x.send('orderid=' + encodeURIComponent(arg('orderid')) + '&pid=' + encodeURIComponent(arg('pid')));
</script>
</body>
</html>
