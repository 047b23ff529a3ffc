<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="index.aspx.cs" Inherits="QuavoTra.Web.WFProcessBar.index" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>订单进度</title>
    <style>
        body { font: 13px sans-serif; }
        .plan { display: inline-block; vertical-align: top; width: 220px; margin: 4px; padding: 6px; border: 1px solid #ccc; }
        .popular-plan { border-color: #c60; }
        .header { font-weight: bold; }
        .signup { cursor: pointer; color: #06c; text-decoration: underline; }
        iframe { width: 100%; height: 420px; border: 0; }
    </style>
</head>
<body>
<form id="form1" runat="server">
    <h3><%= HttpUtility.HtmlEncode(TitleID) %></h3>
    <p>客户：<%= HttpUtility.HtmlEncode(TitleCustomer) %>　项目：<%= HttpUtility.HtmlEncode(TitleProject) %></p>
    <div id="cards"><%= OrderDetailBody %></div>
    <iframe name="result" id="result"></iframe>
</form>
<script>
    // Each card's "查看" link shows its timeline (Result.aspx) below the cards.
    [].forEach.call(document.querySelectorAll('a.signup'), function (a) {
        a.href = 'Result.aspx?orderid=' + encodeURIComponent(a.getAttribute('orderid')) + '&pid=' + encodeURIComponent(a.getAttribute('pid'));
        a.target = 'result';
    });
</script>
</body>
</html>
