<%@ WebHandler Language="C#" Class="QuavoTra.Web.Common.NextStep.NextStepZTreeJson" %>
