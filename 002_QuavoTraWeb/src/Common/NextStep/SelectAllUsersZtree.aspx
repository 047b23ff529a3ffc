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
<script src="Picker.js"></script>
<script>
    // All users, under the one root whose id stands for them, as a check list (TaskID posted where the page has one).
    var query = /[?&]TaskID=(\d+)/.exec(location.search);
    picker('NextStepZTreeJson.ashx', query ? 'TaskID=' + query[1] : '', '没有人员');
</script>
</body>
</html>
