/*
 * Shows a demo workflow record when the process reaches this step. On the first request it loads
 * the WF_DEMO_TEST row whose ID is the page's application instance ID and fills four labels with
 * its values. On every request it then writes a message saying whether the step was reached by a
 * send-back.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using QuavoTra.Helper;
using QuavoTra.Helper.DBHelper;
using Ext.Net;
using System.Data.Common;

namespace QuavoTra.Web
{
    public partial class RunProcessTeach4 : WFBasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Page_Load only delegates, so the workflow step logic sits in a public method of its
            // own.
            DoActionArriveStep();
        }

        /// <summary>
        /// 流程运行到该步骤后，系统会直接执行该方法
        /// </summary>
        public void DoActionArriveStep()
        {
            if (!Page.IsPostBack)
            {
                int appInstanceID = this.AppInstanceID;
                string processGuid = this.GetTaskViewEntity().ProcessGUID.ToString();

                string sql = "select * from WF_DEMO_TEST where ID="+appInstanceID.ToString();
                // Only the first returned row is shown, and each value is HTML-encoded before it
                // goes into a label.
                DataTable rtnTab = DBFactory.CreateDBHelperInstance().ExecuteDataSet(sql, null).Tables[0];

                //显示页面
                this.Label1.Text = HttpUtility.HtmlEncode(rtnTab.Rows[0]["Title"].ToString());
                this.Label2.Text = HttpUtility.HtmlEncode(rtnTab.Rows[0]["InstrumentName"].ToString());
                this.Label3.Text = HttpUtility.HtmlEncode(rtnTab.Rows[0]["Price"].ToString());
                this.Label4.Text = HttpUtility.HtmlEncode(rtnTab.Rows[0]["Detail"].ToString());
            }

            // This sits outside the IsPostBack check, so one of the two messages is written on
            // postbacks as well; IsSendBack comes from the WFBasePage base class.
            if (IsSendBack())
            {
                Response.Write("是否被退回就是使用IsSendBack");
            }
            else
            {
                Response.Write("非退回但运行到该步骤");
            }
        }
    }
}
