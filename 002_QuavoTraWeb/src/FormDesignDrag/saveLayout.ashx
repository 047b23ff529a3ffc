<%@ WebHandler Language="C#" Class="QuavoTra.Web.FormDesignDrag.saveLayout" %>
