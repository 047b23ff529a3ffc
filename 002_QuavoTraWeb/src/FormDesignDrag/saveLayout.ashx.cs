/*
 * Either returns an existing form layout as JSON for copying, or saves a posted one. A non-empty
 * INI_FORM_ID loads that form and rewrites the fixed site prefix in its layout and HTML to the
 * current application path before sending it. Otherwise the posted fields fill a new WFFORM and
 * SaveForm's result is written back.
 */
using System;
using System.Web;
using static QuavoTra.Helper.FormHelper;

namespace QuavoTra.Web.FormDesignDrag
{
    /// <summary>
    /// saveLayout 的摘要说明
    /// </summary>
    public class saveLayout : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            WfFormLayout wfform = new WfFormLayout();
            WfFormLayout.WFFORM wfmodel = new WfFormLayout.WFFORM();

            //是否是复制
            if (!string.IsNullOrEmpty(context.Request.Form["INI_FORM_ID"]))
            {
                // The copy keeps the source form's FORM_ID in the JSON, and nothing is saved in
                // this branch.
                wfmodel = wfform.GetFormByID(int.Parse(context.Request.Form["INI_FORM_ID"]));
                wfmodel.LAYOUT = wfmodel.LAYOUT.Replace("/CIS.MES.Site", context.Request.ApplicationPath);
                wfmodel.LAYOUTHTML = wfmodel.LAYOUTHTML.Replace("/CIS.MES.Site", context.Request.ApplicationPath);
                context.Response.Write(QuavoTra.Helper.CommonHelper.ObjectToJson(wfmodel));
            }
            else
            {
                string FORM_ID = context.Request.Form["FORM_ID"];
                string FORM_NAME = context.Request.Form["FORM_NAME"];
                string FORM_DESC = context.Request.Form["FORM_DESC"];
                string LAYOUT = context.Request.Form["LAYOUT"];
                string LAYOUTHTML = context.Request.Form["LAYOUTHTML"];
                string LAYOUTHTMLElement = context.Request.Form["LAYOUTHTMLElement"];
                // An empty FORM_ID leaves the model's ID at its default value, which SaveForm
                // receives as is; a non-numeric one makes int.Parse throw.
                if (!string.IsNullOrEmpty(FORM_ID)) wfmodel.FORM_ID = int.Parse(FORM_ID);
                wfmodel.FORM_NAME = FORM_NAME;
                wfmodel.FORM_DESC = FORM_DESC;
                wfmodel.LAYOUT = LAYOUT;
                wfmodel.LAYOUTHTML = LAYOUTHTML;
                wfmodel.LAYOUTHTMLElement = LAYOUTHTMLElement;
                context.Response.Write(wfform.SaveForm(wfmodel));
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
