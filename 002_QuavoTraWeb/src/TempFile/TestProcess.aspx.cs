/*
 * Developer test page that drives one process instance through DeveloperPackage calls taken from
 * form fields. IDType decides how Text_RECORDGUID is read: with "1" it is a record GUID paired
 * with the selected process, otherwise it is parsed as an int and used as the process instance ID.
 * Btn_GetNext writes the next performers into TextField1, which Btn_RunProcess then passes on, and
 * TextField2 supplies the transition condition for start, run and next.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace QuavoTra.Web.TempFile
{
    public partial class TestProcess : System.Web.UI.Page
    {
        /// <summary>
        /// One DeveloperPackage per page instance, shared by every button handler in the request.
        /// </summary>
        DeveloperPackage flow = new DeveloperPackage();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                InitProcessGuidSelect(PROCESSGUID_SELECT);
            }
        }

        /// <summary>
        /// Fills the combo with all process definitions plus one extra entry named for all
        /// processes, with only its name set; the combo shows ProcessName and uses ProcessGUID as
        /// the value.
        /// </summary>
        public void InitProcessGuidSelect(Ext.Net.ComboBox comboBox)
        {
            IList<ProcessEntity> list = new ProcessManager().GetAllProcess(null);
            ProcessEntity pe = new ProcessEntity();
            pe.ProcessName = "所有流程";
            list.Add(pe);

            comboBox.DisplayField = "ProcessName";
            comboBox.ValueField = "ProcessGUID";
            comboBox.EmptyText = "请选择...";

            comboBox.GetStore().DataSource = list;
            comboBox.GetStore().DataBind();
        }

        /// <summary>
        /// Builds a condition dictionary with a single TaskType key taken from TextField2; an empty
        /// field still adds the key.
        /// </summary>
        public IDictionary<string, string> GetTransCondition()
        {
            IDictionary<string, string> dic = new Dictionary<string, string>();

            dic.Add("TaskType", this.TextField2.Text);

            return dic;
        }

        protected void Btn_StartProcess_Event(object sender, Ext.Net.DirectEventArgs e)
        {

            flow.DeveloperStartProcess(Text_RECORDGUID.Text, PROCESSGUID_SELECT.Text, null, null, null, GetTransCondition());


        }

        protected void Btn_RunProcess_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            // Any IDType other than "1" sends the text as an int, so non-numeric text makes
            // int.Parse throw.
            if (IDType.Value.ToString() == "1")
            {
                flow.DeveloperRunProcess(Text_RECORDGUID.Text, PROCESSGUID_SELECT.Text, null, null, GetTransCondition(), TextField1.Text);
            }
            else
            {
                // Unlike the other else branches, this one still passes the selected process GUID.
                flow.DeveloperRunProcess("", PROCESSGUID_SELECT.Text, int.Parse(Text_RECORDGUID.Text), null, GetTransCondition(), TextField1.Text);
            }

        }

        protected void Btn_RunProcessSave_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            if (IDType.Value.ToString() == "1")
            {
                flow.DeveloperSaveProcess(Text_RECORDGUID.Text, PROCESSGUID_SELECT.Text, null);
            }
            else
            {
                flow.DeveloperSaveProcess("", "", int.Parse(Text_RECORDGUID.Text));
            }
        }

        protected void Btn_GetNext_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            // Builds activity*userID*userName entries for each key of nextPerformers, with '+'
            // between performers of one activity and ',' after each activity.
            StringBuilder sb = new StringBuilder();


            IDictionary<Guid, PerformerList> nextPerformers = null;

            if (IDType.Value.ToString() == "1")
            {
                nextPerformers = flow.DeveloperGetProcessNext(Text_RECORDGUID.Text, PROCESSGUID_SELECT.Text, null, null, GetTransCondition());
            }
            else
            {
                nextPerformers = flow.DeveloperGetProcessNext("", "", int.Parse(Text_RECORDGUID.Text), null, GetTransCondition());
            }

            foreach (KeyValuePair<Guid, PerformerList> kvp in nextPerformers)
            {
                foreach (Performer per in kvp.Value)
                {
                    sb.Append(kvp.Key.ToString() + "*" + per.UserID.ToString()+"*"+per.UserName + "+");
                }
                sb.Append(",");
            }
            // With one activity the trailing "+," is removed; with more, each "+," becomes ",".
            // Example: activities G1 (user 1, A) and G2 (user 2, B) build "G1*1*A+,G2*2*B+,",
            // which becomes "G1*1*A,G2*2*B" after TrimEnd.
            if (nextPerformers.Count == 1)
                sb.Replace("+,", "");
            else
                sb.Replace("+,", ",");

            // TextField1 is the performer string that Btn_RunProcess sends, so getting the next
            // performers before running fills it in.
            TextField1.Text = sb.ToString().TrimEnd(',');
        }



        protected void Btn_Withdraw_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            if (IDType.Value.ToString() == "1")
            {
                flow.DeveloperWithdrawProcess(Text_RECORDGUID.Text, PROCESSGUID_SELECT.Text, null, null);
            }
            else
            {
                flow.DeveloperWithdrawProcess("", "", int.Parse(Text_RECORDGUID.Text), null);
            }
        }

        protected void Btn_SendBack_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            if (IDType.Value.ToString() == "1")
            {
                flow.DeveloperSendBackProcess(Text_RECORDGUID.Text, PROCESSGUID_SELECT.Text, null, null);
            }
            else
            {
                flow.DeveloperSendBackProcess("", "", int.Parse(Text_RECORDGUID.Text), null);
            }
        }

        protected void Btn_Reverse_Event(object sender, Ext.Net.DirectEventArgs e)
        {

            if (IDType.Value.ToString() == "1")
            {
                flow.DeveloperReverseProcess(Text_RECORDGUID.Text, PROCESSGUID_SELECT.Text, null);
            }
            else
            {
                flow.DeveloperReverseProcess("", "", int.Parse(Text_RECORDGUID.Text));
            }
        }

        /// <summary>
        /// This handler and the next three only show a not-available alert.
        /// </summary>
        protected void Btn_SetTaskRead_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            Ext.Net.X.Msg.Alert("对不起", "该功能暂不开放").Show();
        }

        protected void Btn_Entrust_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            Ext.Net.X.Msg.Alert("对不起", "该功能暂不开放").Show();
        }

        protected void Btn_Fly_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            Ext.Net.X.Msg.Alert("对不起", "该功能暂未完成").Show();
        }

        protected void Btn_UpdateProcess_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            Ext.Net.X.Msg.Alert("对不起", "该功能暂未完成").Show();
        }

        protected void Btn_ViewProcess_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            if (IDType.Value.ToString() == "1")
            {
                WFREFER rf = flow.DeveloperGetProcess(Text_RECORDGUID.Text, PROCESSGUID_SELECT.Text, null);
                // View is a client-side function. In this branch the instance ID comes from the
                // record lookup; in the other, the text box value is used as that ID directly
                // after an int round-trip.
                Ext.Net.X.AddScript("View(" + rf.PROCESSINSTANCEID.ToString() + ")");
            }
            else
            {
                Ext.Net.X.AddScript("View(" + int.Parse(Text_RECORDGUID.Text).ToString() + ")");
            }
        }
    }
}
