/*
 * Starts a demo workflow and stores its form data. The first GET prefills the process GUID. The
 * button handler checks the GUID and the price, starts the process through
 * WFBasePage.Base_OracleStartProcess, and then inserts a WF_DEMO_TEST row keyed by the returned
 * application instance ID. A startup alert reports the result.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using QuavoTra.Helper;
using Ext.Net;
using QuavoTra.Helper.DBHelper;

namespace QuavoTra.Web
{
    public partial class StartProcessTeach : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The GUID is set only on the first load, so a value the user edits survives the
            // postback from the button.
            if (!IsPostBack)
            {
                //流程GUID
                this.ProcessGUID.Text = "06ae1d18-8bdb-4610-8a07-a41a0130de4b";
            }
        }

        protected void Btn_StartProcess_Click(object sender, EventArgs e)
        {
            // The GUID and the price are read before the start, so a wrong value starts no workflow.
            if (!Guid.TryParse(this.ProcessGUID.Text, out _) || !decimal.TryParse(this.TB_Price.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
            {
                // Every branch registers its alert under the same type and key "msg", so a
                // response carries at most one alert.
                ClientScript.RegisterStartupScript(this.GetType(), "msg", "<script>alert('流程启动失败！');</script>");
                return;
            }
            WFBasePage wfBase = new WFBasePage();
            int appInstanceID = wfBase.Base_OracleStartProcess(this.ProcessGUID.Text, this.TB_Title.Text, "",null);
            // An ID of zero or less skips the insert, and no alert is registered for that case.
            if (appInstanceID > 0)
            {
                DbUtility dbUtility = DBFactory.CreateDBHelperInstance();
                // Single quotes are doubled to stay inside SQL string literals. The price is
                // parsed and re-emitted with the invariant culture so the decimal separator is
                // always '.', e.g. "12.50" stays "12.50".
                string sql = "insert into WF_DEMO_TEST(ID,ProcessGUID,Title,InstrumentName,Price,Detail) values("
                            + appInstanceID.ToString() + ",'"
                            + Guid.Parse(this.ProcessGUID.Text).ToString() + "','"
                            + this.TB_Title.Text.Replace("'", "''") + "','"
                            + this.TB_InstrumentName.Text.Replace("'", "''") + "',"
                            + decimal.Parse(this.TB_Price.Text, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + ",'"
                            + this.TB_Detail.Text.Replace("'", "''")
                            + "')";
                // A positive affected-row count counts as success; any other count gives the
                // failure alert.
                if (dbUtility.ExecuteNonQuery(sql,null) > 0)
                    ClientScript.RegisterStartupScript(this.GetType(), "msg", "<script>alert('流程启动成功！');</script>");
                else
                    ClientScript.RegisterStartupScript(this.GetType(), "msg", "<script>alert('流程启动失败！');</script>");
            }
        }
    }
}
