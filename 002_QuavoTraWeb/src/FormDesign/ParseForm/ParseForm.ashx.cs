/*
 * Reads the posted form into a FormInfo through FormHandle, derives SQL and HTML from it, and then
 * replies to the request with the fixed plain-text body "Hello World".
 */
using System.Web;
using QuavoTra.Web.FormDesign;

namespace QuavoTra.Web.FormDesign.ParseForm
{
    /// <summary>
    /// ParseForm 的摘要说明
    /// 解析表单
    /// </summary>
    public class ParseForm : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            FormInfo info = FormHandle.GetByPost(context.Request);
            string sql = FormHandle.GetSql(info);  
            string html = FormHandle.GetHtml(info, null);
            context.Response.Write("Hello World");
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request instead of
        /// pooling this one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
