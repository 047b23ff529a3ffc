<%@ WebHandler Language="C#" Class="QuavoTra.Web.WFDesign.Design.AddFlow1" %>
