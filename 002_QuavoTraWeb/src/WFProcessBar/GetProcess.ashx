<%@ WebHandler Language="C#" Class="QuavoTra.Web.WFProcessBar.GetProcess" %>
