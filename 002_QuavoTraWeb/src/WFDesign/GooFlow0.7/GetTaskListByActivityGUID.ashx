<%@ WebHandler Language="C#" Class="QuavoTra.Web.WFDesign.GooFlow0._7.GetTaskListByActivityGUID" %>
