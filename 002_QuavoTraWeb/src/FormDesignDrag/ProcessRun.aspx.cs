/*
 * Renders a workflow task's designed form, and on a post it notifies the next performers and
 * redirects. On first load GetFormLAYOUTHTML fills the public strings the markup reads: layout
 * HTML, field values as JSON, element permissions, database data and the outer frame URL. It takes
 * the form either from the task, when TaskID is non-zero, or from the process instance.
 * OutFrameAddParam has to run after the form lookup, because OutFrame is filled by GetFormID's out
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Helper;
using static QuavoTra.Helper.FormHelper;
using QuavoTra.Helper.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Message;

namespace QuavoTra.Web.FormDesignDrag
{
    public partial class ProcessRun : WFBasePage
    {
        /// <summary>
        /// These strings are public so the page markup can emit them; all start empty and stay
        /// empty when the task is not found.
        /// </summary>
        public string LAYOUTHTML = "";
        public string LAYOUTHTMLValue = "";
        public string LAYOUTHTMLRole = "";
        public string LAYOUTHTMLDBData = "";
        /// <summary>
        /// Receives the outer frame URL from GetFormID, and OutFrameAddParam then appends the
        /// instance parameters to it.
        /// </summary>
        public string OutFrame = "";

        public string OutFrameParam = "";


        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                //判断是否在任务环节表单信息，有的话那就显示，没有的话还是显示流程表单:OutFrameAddParam()
                GetFormLAYOUTHTML();
                // Replaces the placeholder query marker in the stored layout with this instance's
                // IDs and states, so links inside the form carry the current context.
                LAYOUTHTML = LAYOUTHTML.Replace("?liyi", "?ProcessInstanceID=" + ProcessInstanceID.ToString() + "&ActivityGUID=" + ActivityGUID + "&ActivityInstanceID=" + ActivityInstanceID.ToString() + "&ActivityName=" + ActivityName + "&ActivityState=" + ActivityState.ToString() + "&ProcessState=" + ProcessState.ToString());
                // Stored layouts hold a fixed site prefix; replacing it with the application path
                // makes their links resolve under this deployment.
                LAYOUTHTML = LAYOUTHTML.Replace("/CIS.MES.Site", Request.ApplicationPath);
            }

            // Runs on any POST, postbacks included, independent of the IsPostBack check above.
            if (Request.ServerVariables["REQUEST_METHOD"].Equals("POST"))
            {
                if (NextActivityPerformers != null)
                {
                    List<int> userIdList = new List<int>();
                    // Flattens every performer list of every next activity into one list of user
                    // IDs; a user listed for two activities appears twice.
                    foreach (KeyValuePair<Guid, QuavoTra.Engine.Common.PerformerList> item in NextActivityPerformers)
                    {
                        item.Value.ForEach(y => userIdList.Add(y.UserID));
                    }
                    // No notification is sent when no performers were chosen.
                    if (userIdList.Count > 0)
                    {
                        //当转交或新流程提交时新的任务对象已经存在了
                        TaskViewEntity newTask = thisTask;
                        if (newTask != null)
                            MessageAlert.RemindUserMessageNotify(userIdList, newTask.AssignedToUserName + "向您提交了一个任务！", newTask.ActivityName, "");
                        else
                            MessageAlert.RemindUserMessageNotify(userIdList, "您有一个新的任务！", "您有一个新的任务！", "");
                    }
                }
                // An IsSave field marks a plain save, which keeps the user on the page; any other
                // post redirects to RedirectUrl.
                if (Request.Form["IsSave"] == null)
                    Response.Redirect(RedirectUrl);
            }
        }
        /// <summary>
        /// Appends the instance parameters with ? or &amp;, depending on whether OutFrame already
        /// has a query. For example, "a.aspx?x=1" becomes "a.aspx?x=1&amp;AppInstanceID=…" and
        /// "a.aspx" becomes "a.aspx?AppInstanceID=…". An empty OutFrame stays empty, but
        /// OutFrameParam is still set.
        /// </summary>
        public void OutFrameAddParam()
        {
            OutFrameParam = OutFrameGetParam();
            if (!string.IsNullOrEmpty(OutFrame))
            {
                if (OutFrame.IndexOf("?") >= 0)
                    OutFrame += "&";
                else
                    OutFrame += "?";
                OutFrame += OutFrameParam;
            }
        }

        /// <summary>
        /// Builds the query string that the outer frame receives: application instance, process
        /// instance, task and task type.
        /// </summary>
        public string OutFrameGetParam()
        {
            return "AppInstanceID=" + this.AppInstanceID + "&ProcessInstanceID=" + this.ProcessInstanceID + "&TaskID=" + this.TaskID + "&TasksType=" + this.TasksType;
        }

        /// <summary>
        /// Loads the form for the current activity, its saved values or defaults, the element
        /// permissions and the database data. Both branches run the same steps and differ only in
        /// where the process GUID and instance come from.
        /// </summary>
        public void GetFormLAYOUTHTML()
        {
            int FORM_ID = 0;
            WfFormLayout wfform = new WfFormLayout();
            ProcessManager wfprocess = new ProcessManager();

            // With a task, the form is chosen by the task's process GUID and activity GUID.
            if (TaskID != 0)//如果是任务列表
            {
                TaskViewEntity task = GetTaskViewEntity();
                // Returning here also skips OutFrameAddParam, so OutFrame keeps its initial empty
                // value.
                if (task == null)//任务不存在，不显示表单
                    return;
                ActivityEntity act = wfform.GetFormID(task.ProcessGUID, task.ActivityGUID, out OutFrame, (TasksType)TasksType);
                // The activity's open value holds the form ID as text; int.Parse throws if it is
                // not numeric.
                FORM_ID = int.Parse(act.open);
                WfFormLayout.WFFORM wfmodel = wfform.GetFormByID(FORM_ID);
                LAYOUTHTML = wfmodel.LAYOUTHTML;             


                // A process instance may hold instances of several forms; only the one with this
                // form ID is used.
                WfFormLayout.WFFORMINSTANCE FORMINSTANCE =
                   wfform.GetFormINSTANCEByProcessInstanceID(task.ProcessInstanceID).Where(x => x.FORM_ID == FORM_ID).FirstOrDefault();
                if (FORMINSTANCE != null)
                {
                    LAYOUTHTMLValue = FORMINSTANCE.FORM_VALUE;
                    LAYOUTHTMLValue = CommonHelper.String2Json(LAYOUTHTMLValue);
                }
                else
                {
                    // With no saved instance, an in-memory instance is built from the form's
                    // default element JSON so the database data below can still be computed; it is
                    // not saved here.
                    FORMINSTANCE = new WfFormLayout.WFFORMINSTANCE();
                    FORMINSTANCE.AppInstanceID = task.AppInstanceID;
                    FORMINSTANCE.FORM_ID = FORM_ID;
                    FORMINSTANCE.FORM_VALUE = wfmodel.LAYOUTHTMLElement;
                    FORMINSTANCE.ProcessGUID = task.ProcessGUID.ToString();
                    FORMINSTANCE.ProcessInstanceID = task.ProcessInstanceID;
                    LAYOUTHTMLValue = wfmodel.LAYOUTHTMLElement;
                    LAYOUTHTMLValue = CommonHelper.String2Json(LAYOUTHTMLValue);
                }

                //获取权限
                ELEMethod el = new ELEMethod();
                // Permissions are looked up by form ID and by the process and activity of the
                // entity that GetFormID returned.
                ELELIST LAYOUTHTMLRoleEntity = el.GetELEENTITY(FORM_ID, act.ProcessGUID.ToString(), act.ActivityGUID.ToString());
                // The permission object is serialised to JSON and then passed through String2Json,
                // the same as the field values, so the markup gets both in one format.
                LAYOUTHTMLRole = CommonHelper.String2Json(CommonHelper.ObjectToJson(LAYOUTHTMLRoleEntity));


                LAYOUTHTMLDBData = wfform.GetFORM_DBData(FORM_ID, FORMINSTANCE);

            }
            else
            {
                ProcessInstanceEntity app = GetProcessInstance();
                // No activity is known here, so a new random GUID is passed in the activity
                // position.
                ActivityEntity act = wfform.GetFormID(app.ProcessGUID, System.Guid.NewGuid(), out OutFrame, (TasksType)TasksType);
                FORM_ID = int.Parse(act.open);
                WfFormLayout.WFFORM wfmodel = wfform.GetFormByID(FORM_ID);
                LAYOUTHTML = wfmodel.LAYOUTHTML;

                WfFormLayout.WFFORMINSTANCE FORMINSTANCE =
                    wfform.GetFormINSTANCEByProcessInstanceID(app.ProcessInstanceID).Where(x => x.FORM_ID == FORM_ID).FirstOrDefault();
                if (FORMINSTANCE != null)
                {
                    LAYOUTHTMLValue = FORMINSTANCE.FORM_VALUE;
                    LAYOUTHTMLValue = CommonHelper.String2Json(LAYOUTHTMLValue);
                }
                else
                {
                    FORMINSTANCE = new WfFormLayout.WFFORMINSTANCE();
                    FORMINSTANCE.AppInstanceID = app.AppInstanceID;
                    FORMINSTANCE.FORM_ID = FORM_ID;
                    FORMINSTANCE.FORM_VALUE = wfmodel.LAYOUTHTMLElement;
                    FORMINSTANCE.ProcessGUID = app.ProcessGUID.ToString();
                    FORMINSTANCE.ProcessInstanceID = app.ProcessInstanceID;
                    LAYOUTHTMLValue = wfmodel.LAYOUTHTMLElement;
                    LAYOUTHTMLValue = CommonHelper.String2Json(LAYOUTHTMLValue);
                }
                
                //获取权限
                ELEMethod el = new ELEMethod();
                ELELIST LAYOUTHTMLRoleEntity = el.GetELEENTITY(FORM_ID, act.ProcessGUID.ToString(), act.ActivityGUID.ToString());
                LAYOUTHTMLRole = CommonHelper.String2Json(CommonHelper.ObjectToJson(LAYOUTHTMLRoleEntity));


                LAYOUTHTMLDBData = wfform.GetFORM_DBData(FORM_ID, FORMINSTANCE);
            }
            // Runs after either branch, so OutFrame already holds the URL set by GetFormID.
            OutFrameAddParam();
        }
    }
}
