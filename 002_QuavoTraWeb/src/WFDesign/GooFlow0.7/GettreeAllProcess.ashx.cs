/*
 * Builds the parent-child tree of the process instances related to a given instance and returns it
 * as a flat JSON list, where each entry points to its parent through pId. Each node is labelled
 * with its process name and gets an icon chosen from the instance state. When the related list has
 * fewer than two entries, a plain text message is written instead of JSON.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace QuavoTra.Web.WFDesign.GooFlow0._7
{
    /// <summary>
    /// GettreeAllProcess 的摘要说明
    /// </summary>
    public class GettreeAllProcess : IHttpHandler
    {
        /// <summary>
        /// One tree node: id and pId are process instance ids as strings, and a node's parent is
        /// the node whose id equals its pId.
        /// </summary>
        public class treeAllProcessNodes
        {
            public string id { get; set; }
            public string pId { get; set; }
            public string name { get; set; }
            public string icon { get; set; }
        }
        public void ProcessRequest(HttpContext context)
        {
            if (context.Request.Form["ProcessInstanceID"] != null)
            {
                int ProcessInstanceID = int.Parse(context.Request.Form["ProcessInstanceID"]);
                DeveloperPackage DeveloperPackage = new DeveloperPackage();
                List<WFREFER> wFREFERlist = DeveloperPackage.DeveloperGetProcessWithParent("", "", ProcessInstanceID);
                if (wFREFERlist.Count == 0 || wFREFERlist.Count == 1)
                {
                    context.Response.Write("流程无需树形展示");
                }
                else
                {
                    List<treeAllProcessNodes> nodes = new List<treeAllProcessNodes>();
                    treeAllProcessNodes treenode = null;
                    // All process definitions are loaded once with a null argument and searched by
                    // GUID for each instance.
                    IList<ProcessEntity> processList = new ProcessManager().GetAllProcess(null);
                    foreach (WFREFER refer in wFREFERlist)
                    {
                        treenode = new treeAllProcessNodes();
                        treenode.id = refer.PROCESSINSTANCEID.ToString();
                        treenode.pId = refer.PARENT_PROCESSINSTANCEID.ToString();
                        // An instance whose PROCESSGUID matches no definition still appears in the
                        // tree, named with a fixed error label.
                        ProcessEntity process = processList.Where(y => y.ProcessGUID == Guid.Parse(refer.PROCESSGUID)).FirstOrDefault();
                        if (process != null)
                            treenode.name = process.ProcessName;
                        else
                            treenode.name = "流程发生异常";
                        // The three comparisons against Completed are exclusive and cover every
                        // state, so each node gets exactly one icon. A state below Completed gets
                        // the "no" icon, an equal state gets the "ok" icon, and a higher state
                        // gets the "error" icon.
                        if (refer.PROCESSSTATE < (int)ProcessStateEnum.Completed)
                            treenode.icon = "../GooFlow0.7/agree_no.png";
                        if (refer.PROCESSSTATE == (int)ProcessStateEnum.Completed)
                            treenode.icon = "../GooFlow0.7/agree_ok.gif";
                        if (refer.PROCESSSTATE > (int)ProcessStateEnum.Completed)
                            treenode.icon = "../GooFlow0.7/agree_error.gif";

                        nodes.Add(treenode);
                    }


                    context.Response.Write(CommonHelper.ObjectToJson(nodes));
                }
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
