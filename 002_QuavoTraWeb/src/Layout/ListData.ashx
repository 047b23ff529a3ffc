<%@ WebHandler Language="C#" Class="QuavoTra.Web.Layout.ListData" %>
