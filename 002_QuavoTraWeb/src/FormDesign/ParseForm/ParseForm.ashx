<%@ WebHandler Language="C#" Class="QuavoTra.Web.FormDesign.ParseForm.ParseForm" %>
