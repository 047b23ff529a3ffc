/*
 * Writes tree data for the client tree picker and chooses the source by which form field is
 * present. TaskID gives the next activities of that task, IsRole gives all roles, and anything
 * else gives all users.
 */
using System;
using System.Web;
using System.Web.SessionState;
using QuavoTra.Helper;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;

namespace QuavoTra.Web.Common.NextStep
{
    /// <summary>
    /// NextStepZTreeJson 的摘要说明
    /// </summary>
    public class NextStepZTreeJson : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            // TaskID is checked first, so a post that carries both TaskID and IsRole gets the
            // activity tree.
            if (context.Request.Form["TaskID"] != null)
            {
                int TaskID = Convert.ToInt32(context.Request.Form["TaskID"]);
                context.Response.Write(TreeHelper.GetNextActivityTreeByTaskByZTree(TaskID));
            }
            else if (context.Request.Form["IsRole"] != null)
            {
                context.Response.Write(TreeHelper.GetAllRolesByZtree());
            }
            else
            {
                context.Response.Write(TreeHelper.GetAllUsersByZtree());
            }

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
