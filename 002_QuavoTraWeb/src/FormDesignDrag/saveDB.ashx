<%@ WebHandler Language="C#" Class="QuavoTra.Web.FormDesignDrag.saveDB" %>
