/*
 * Shows the start form of a process; when it is submitted, it starts a process instance, saves the
 * form and redirects to the flow view. The process comes from the ProcessGUID query value, with a
 * fixed GUID as the fallback. Page load fills the public strings the markup reads with the form's
 * default values and permissions. WFSaveForm repeats the form lookup, starts the process through a
 * new WFBasePage, and saves the posted form HTML only when the start returned no message.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Helper;
using static QuavoTra.Helper.FormHelper;
using QuavoTra.Helper.Entity;
using QuavoTra.Engine.Business.Manager;

namespace QuavoTra.Web.FormDesignDrag
{
    public partial class ProcessStart : System.Web.UI.Page
    {
        public string LAYOUTHTML = "";
        public string LAYOUTHTMLValue = "";
        public string LAYOUTHTMLRole = "";
        public string LAYOUTHTMLDBData = "";

        public string OutFrame = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                GetFormLAYOUTHTML();
                LAYOUTHTML = LAYOUTHTML.Replace("/CIS.MES.Site", Request.ApplicationPath);
            }
        }


        /// <summary>
        /// A missing or empty ProcessGUID selects the fixed default; a malformed value makes
        /// Guid.Parse throw.
        /// </summary>
        public Guid GetProcessGuid()
        {
            return Guid.Parse(string.IsNullOrEmpty(Request.QueryString["ProcessGUID"]) ? "57b981ae-ea24-4106-80a9-a41900be867e" : Request.QueryString["ProcessGUID"]);
        }
      
        public void GetFormLAYOUTHTML()
        {
            WfFormLayout wfform = new WfFormLayout();
            // A new random GUID goes in the activity position, and the task type is fixed to
            // starting a process.
            ActivityEntity act = wfform.GetFormID(GetProcessGuid(), System.Guid.NewGuid(), out OutFrame, TasksType.MyProcessStart);
            int FORM_ID = int.Parse(act.open);
            WfFormLayout.WFFORM wfmodel = wfform.GetFormByID(FORM_ID);
            LAYOUTHTML = wfmodel.LAYOUTHTML;           
            // No instance exists yet, so the values are always the form's default element JSON.
            LAYOUTHTMLValue = CommonHelper.String2Json(wfmodel.LAYOUTHTMLElement);
            //获取权限
            ELEMethod el = new ELEMethod();
            ELELIST LAYOUTHTMLRoleEntity = el.GetELEENTITY(FORM_ID, act.ProcessGUID.ToString(), act.ActivityGUID.ToString());
            LAYOUTHTMLRole = CommonHelper.String2Json(CommonHelper.ObjectToJson(LAYOUTHTMLRoleEntity));

            WfFormLayout.WFFORMINSTANCE FORMINSTANCE = new WfFormLayout.WFFORMINSTANCE();
            FORMINSTANCE.AppInstanceID = 0;
            FORMINSTANCE.FORM_ID = FORM_ID;
            FORMINSTANCE.FORM_VALUE = wfmodel.LAYOUTHTMLElement;
            FORMINSTANCE.ProcessGUID = act.ProcessGUID.ToString();
            FORMINSTANCE.ProcessInstanceID = 0;
            LAYOUTHTMLDBData = wfform.GetFORM_DBData(FORM_ID,null);
        }

       
        /// <summary>
        /// Handles the form post. The title is the process name in brackets followed by the user's
        /// text; for example, process "Leave" and text "Trip" give "[Leave]Trip".
        /// </summary>
        public void WFSaveForm(object sender, EventArgs e)
        {
            WfFormLayout wfform = new WfFormLayout();
            ActivityEntity act = wfform.GetFormID(GetProcessGuid(), System.Guid.NewGuid(), out OutFrame, TasksType.MyProcessStart);
            int FORM_ID = int.Parse(act.open);
            var process = (new ProcessManager()).GetById(act.ProcessGUID);
            string title = "[" + process.ProcessName + "]";
            title += FlowTitle_server.Text;
                  
            WFBasePage mywfbasepage = new WFBasePage();
            var result = mywfbasepage.Base_OracleStartProcessWithWfStartedResult(process.ProcessGUID.ToString(), title);
               
            // An empty Message means the start succeeded, and only then is the posted HTML saved
            // against the new instance IDs; the redirect's ShowMessage is 1 in that case and 0
            // otherwise.
            if (string.IsNullOrEmpty(result.Message)) wfform.SaveFlowFormInstance(result.TempAppInstanceID, result.ProcessInstanceID, act, txt_flowhtml.Text, null);
           //只是工作流引擎启动的信息
            // A WFBasePage made here serves no request, so its GetSucessURL can't read one: the same URL from this page's.
            Response.Redirect(Request.ApplicationPath + "/QuavoTra.Web/WFDesign/Design/ViewFlow.aspx?ProcessInstanceID=" + result.ProcessInstanceID.ToString() + "&TaskID=0&ShowMessage=" + (string.IsNullOrEmpty(result.Message) ? "1" : "0"));
        }
    }
}
