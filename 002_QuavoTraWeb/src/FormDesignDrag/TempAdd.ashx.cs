/*
 * Answers every request with a fixed plain-text greeting and reads nothing from the request;
 * IsReusable is false, so each request gets a new handler instance.
 */
using System.Web;

namespace QuavoTra.Web.FormDesignDrag
{
    /// <summary>
    /// TempAdd 的摘要说明
    /// </summary>
    public class TempAdd : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("Hello World");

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
