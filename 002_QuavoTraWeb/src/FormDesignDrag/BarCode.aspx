<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BarCode.aspx.cs" Inherits="QuavoTra.Web.FormDesignDrag.BarCode" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>条码</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
