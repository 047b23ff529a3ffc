/*
 * Serves the designer's form-permission and activity-status dialogs from one POST endpoint,
 * dispatching on the GetAdd form field. "Get" builds an HTML table of a form's controls with their
 * read-only, hidden and rule settings for one process activity, and "Add" saves the settings for
 * one control. "GetStatus" lists every activity of a process with any stored status and
 * conditions, and "AddStatus" writes one activity's status. Any other value of GetAdd writes an
 * empty response.
 */
using QuavoTra.Engine.Xpdl;
using QuavoTra.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace QuavoTra.Web.WFDesign.GooFlow0._7
{
    /// <summary>
    /// GetAddFormRole 的摘要说明
    /// </summary>
    public class GetAddFormRole : IHttpHandler
    {

        /// <summary>
        /// Maps a stored flag to the checkbox attribute: 1 gives "checked", while 0 or any other
        /// number gives an empty string and leaves the box unticked.
        /// </summary>
        public string ConvertToIsCheck(int value)
        {
            return value == 1 ? "checked" : "";
        }
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            string operation = context.Request.Form["GetAdd"];

            if (operation == "Get")
            {
                // The form id may carry a suffix after '#'. Only the part before the first '#' is
                // parsed, so "12#abc" yields 12, and that part must be an integer for int.Parse to
                // succeed.
                string formIdText = context.Request.Form["form_id_open"];
                int form_id = 0;
                if (formIdText.IndexOf("#")==-1)
                { form_id = int.Parse(formIdText); }
                else
                { 
                    form_id = int.Parse(formIdText.Split('#')[0]);

                }

                string processGUID = context.Request.Form["form_processguid"];
                string activityGUID = context.Request.Form["form_activityguid"];
                FormHelper.ELEMethod em = new FormHelper.ELEMethod();


                // Fetches the form's controls together with any role settings already stored for
                // this process and activity pair.
                FormHelper.ELELIST el = em.GetELEENTITY(form_id, processGUID, activityGUID);
                StringBuilder str = new StringBuilder();
                str.Append("<table id='tb_formrole' class='table table-condensed table-bordered table-hover'>");
                str.Append("<tr><th>控件ID</th><th>控件名称</th><th>控件类型</th><th>只读</th><th>隐藏</th><th>规则</th><th>操作</th></tr>");
                foreach (FormHelper.LAYOUTHTMLElementWithRole element in el.list)
                {



                    // Each row's id is the control id, HTML-encoded like the other text cells. The
                    // two checkboxes reflect ISREADONLY and ISHIDE, and the text box is prefilled
                    // with REGULAREX.
                    str.Append("<tr id='" + HttpUtility.HtmlEncode(element.id) + "'><td>" + HttpUtility.HtmlEncode(element.id) + "</td><td>" + HttpUtility.HtmlEncode(element.name) + "</td><td>" + HttpUtility.HtmlEncode(element.type) + "</td><td><input type='checkbox' " + ConvertToIsCheck(element.ISREADONLY) + "/></td><td><input type='checkbox' " + ConvertToIsCheck(element.ISHIDE) + "/></td><td><input class='input-small' type='text' value='" + HttpUtility.HtmlEncode(element.REGULAREX) + "'/></td><td><button class='btn btn-primary' type='button'>保存</button></td></tr>");

                }
                str.Append("</table>");
                context.Response.Write(str.ToString());


            }
            else if (operation == "Add")
            {
                // Same '#' suffix rule as the Get branch, read from the FORM_ID field instead of
                // form_id_open.
                string formIdText = context.Request.Form["FORM_ID"];
                int FORM_ID = 0;
                if (formIdText.IndexOf("#") == -1)
                {
                    FORM_ID = int.Parse(formIdText);
                }
                else
                {
                    FORM_ID = int.Parse(formIdText.Split('#')[0]);
                }

                FormHelper.WFFORMROLE form = new FormHelper.WFFORMROLE();
                FormHelper.ELEMethod em = new FormHelper.ELEMethod();
                 

                form.FORM_ID = FORM_ID;
                form.PROCESSGUID = context.Request.Form["PROCESSGUID"];
                form.ACTIVITYGUID = context.Request.Form["ACTIVITYGUID"];
                // Only the exact string "true" sets a flag. "True", "1" or a missing field all
                // store 0.
                form.ISREADONLY = context.Request.Form["ISREADONLY"] == "true" ? 1 : 0;
                form.ISHIDE = context.Request.Form["ISHIDE"] == "true" ? 1 : 0;
                form.REGULAREX = context.Request.Form["REGULAREX"];
                form.CONTROLID = context.Request.Form["CONTROLID"];

                // The result of the save is written straight back as the response body.
                context.Response.Write(em.SaveWFFORMROLE(form));

            }
            #region 活动状态设置
            else if (operation == "GetStatus")
            {
                string processGUID = context.Request.Form["PROCESSGUID"];
                WFACTIVITYSTATUSMethod WFACTIVITYSTATUSmethod = new WFACTIVITYSTATUSMethod();
                // Statuses are loaded once for the whole process and matched to each activity
                // below, not queried row by row.
                List<WFACTIVITYSTATUS> WFACTIVITYSTATUSlist = WFACTIVITYSTATUSmethod.GetStatusByProcessGUID(processGUID);
                // Rows come from the process model's activity list, so activities with no stored
                // status still appear with empty status and conditions. Guid.Parse requires
                // PROCESSGUID to be a GUID string.
                List<ActivityEntity> ActivityList = new ProcessModel(Guid.Parse(processGUID)).GetActivityList();
                StringBuilder str = new StringBuilder();
                str.Append("<table id='TableString' class='table table-condensed table-bordered table-hover'>");
                str.Append("<tr><th>节点ID</th><th>节点名称</th><th>节点状态</th><th>条件</th><th>操作</th></tr>");
                foreach (ActivityEntity activity in ActivityList)
                {
                    string status = "";
                    string conditions = "";
                    WFACTIVITYSTATUS activityStatus = WFACTIVITYSTATUSlist.Where(y => y.ACTIVITYGUID == activity.ActivityGUID.ToString()).FirstOrDefault();
                    if (activityStatus != null)
                    {
                        status = activityStatus.STATUS;
                        conditions = activityStatus.CONDITIONS;
                    }

                    // Only the first two cells are disabled, so status and conditions are the
                    // editable fields of each row.
                    str.Append("<tr id='" + activity.ActivityGUID.ToString() + "'><td><input class='form-control' disabled='disabled' type='text' value='" + activity.ActivityGUID.ToString() + "'/></td><td><input class='form-control' disabled='disabled' type='text' value='" + HttpUtility.HtmlEncode(activity.ActivityName) + "'/></td><td><input class='form-control' type='text' value='" + HttpUtility.HtmlEncode(status) + "'/></td><td><input class='form-control' type='text' value='" + HttpUtility.HtmlEncode(conditions) + "'/></td><td><button class='btn btn-primary' type='button'>保存</button></td></tr>");
                }
                str.Append("</table>");
                context.Response.Write(str.ToString());

            }
            else if (operation == "AddStatus")
            {
                string processGUID = context.Request.Form["PROCESSGUID"];
                string ACTIVITYGUID = context.Request.Form["ACTIVITYGUID"];

                string STATUS = context.Request.Form["STATUS"];
                string CONDITIONS = context.Request.Form["CONDITIONS"];
                // An empty or missing STATUS is refused with a response of 0, and nothing is
                // stored.
                if (string.IsNullOrEmpty(STATUS))
                {
                    context.Response.Write(0);

                }
                else
                {
                    WFACTIVITYSTATUSMethod WFACTIVITYSTATUSmethod = new WFACTIVITYSTATUSMethod();
                    WFACTIVITYSTATUS instance = new WFACTIVITYSTATUS();
                    instance.ACTIVITYGUID = ACTIVITYGUID;
                   
                    instance.STATUS = STATUS;
                    instance.PROCESSGUID = processGUID;
                    instance.CONDITIONS = CONDITIONS;
                    List<WFACTIVITYSTATUS> WFACTIVITYSTATUSlist = WFACTIVITYSTATUSmethod.GetStatusByProcessGUID(processGUID);
                    // A status value is kept unique within a process. If another activity already
                    // holds the same STATUS, the first such record is deleted before this one is
                    // saved. For example, saving "Approved" on activity B while A holds "Approved"
                    // removes A's record.
                    WFACTIVITYSTATUS exsitBySTATUS = WFACTIVITYSTATUSlist.Where(x => x.ACTIVITYGUID != instance.ACTIVITYGUID && x.STATUS == instance.STATUS).FirstOrDefault();
                    if (exsitBySTATUS != null)
                        WFACTIVITYSTATUSmethod.DeleteStatus(exsitBySTATUS);
                    // Insert or update is decided from the list read before the delete. That
                    // delete only touched a different activity, so this lookup is still accurate.
                    WFACTIVITYSTATUS exsitByGUID = WFACTIVITYSTATUSlist.Where(x => x.ACTIVITYGUID == ACTIVITYGUID).FirstOrDefault();
                    if (exsitByGUID == null)
                        context.Response.Write(WFACTIVITYSTATUSmethod.InsertStatus(instance));
                    else
                        context.Response.Write(WFACTIVITYSTATUSmethod.UpdateStatus(instance));


                }
            }
            #endregion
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
