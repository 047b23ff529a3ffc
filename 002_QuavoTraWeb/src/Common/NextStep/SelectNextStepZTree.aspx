<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SelectNextStepZTree.aspx.cs" Inherits="QuavoTra.Web.Common.NextStep.SelectNextStepZTree" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>选择下一步办理人</title>
    <style>body { font: 13px sans-serif; } ul { list-style: none; padding-left: 18px; }</style>
</head>
<body>
<form id="form1" runat="server" onsubmit="return false;">
    <h3>选择下一步办理人</h3>
    <div id="tree">加载中…</div>
    <p><button type="button" onclick="choose()">确定</button></p>
    <input id="PerformersJSON" readonly="readonly" size="60" />
</form>
<script src="Picker.js"></script>
<script>
    // The next steps of the task with their users, as a check list (TaskID posted where the page has one).
    var query = /[?&]TaskID=(\d+)/.exec(location.search);
    picker('NextStepZTreeJson.ashx', query ? 'TaskID=' + query[1] : '', '没有下一步');
</script>
</body>
</html>
