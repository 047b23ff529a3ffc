/*
 * Serves one page of workflow tasks as JSON for an ExtJS paging proxy. It takes start and limit
 * from the form post and TasksType from the query string, then gets the page and the total count
 * from GetTaskMethod. The serialized list goes into root and the count into total.
 */
using static QuavoTra.Helper.GetUserAndTaskMethod;
using QuavoTra.Web.Common;
using System.Collections.Generic;
using System.Web;

namespace QuavoTra.Web.Layout
{
    /// <summary>
    /// ListData 的摘要说明
    /// </summary>
    public class ListData : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            /*
             *  转换从extjs传过来的代理信息
             */
            int Start = 0;
            // A missing start or limit stays 0; a non-numeric value makes int.Parse throw.
            int Limit = 0;
            if (context.Request.Form["start"] != null)
            {
                Start = int.Parse(context.Request.Form["start"]);
            }
            if (context.Request.Form["limit"] != null)
            {
                Limit = int.Parse(context.Request.Form["limit"]);
            }
            // The number is cast straight to the enum; a missing TasksType makes int.Parse throw.
            Helper.Entity.TasksType TasksType = (Helper.Entity.TasksType)int.Parse((context.Request.QueryString["TasksType"]));
            int totalCount = 0;
            // totalCount is passed by ref so the call can set it along with returning the page.
            List<Engine.Business.Entity.TaskViewEntity> TaskList = GetTaskMethod.GetvwWfActivityInstanceTasksByPage(TasksType, Start, Limit, ref totalCount, null);
            string result = Helper.CommonHelper.ObjectToJsonNewtonsoftDate(TaskList);
            // Example: a count of 42 gives {total:'42',root:[...]}, with total quoted as text.
            string json = "{total:'" + totalCount + "',root:" + result + "}";
            context.Response.Write(json);
            // Response.End ends the request here, so nothing is written after the JSON.
            context.Response.End();
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
