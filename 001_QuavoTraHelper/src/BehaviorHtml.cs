using QuavoTra.Engine.Common;
using System.Web;
using System.Web.UI;

namespace QuavoTra.Helper
{
    /// <summary>
    /// Renders the workflow buttons of its page's task (the page is a WFBasePage), which
    /// WFBasePage.WFButtonClick handles when the form is posted: the task's buttons whose flag in
    /// the activity's Button/Control is 1, the process state buttons, the draft button, and the
    /// hidden PerformersJSON field with the link to the page that chooses the next performers.
    /// </summary>
    public class BehaviorHtml : Control
    {
        private static void Button(HtmlTextWriter writer, string name, string text)
        {
            writer.Write("<input type=\"submit\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlAttributeEncode(text) + "\" /> ");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var page = Page as WFBasePage;
            var task = page == null ? null : page.GetTaskViewEntity();
            ButtonControl control = task == null ? new ButtonControl() : new FlowHelper().GetButtonControl(task);
            writer.Write("<div class=\"wf-buttons\">");
            if (control.Run == 1) Button(writer, "Btn_RunProcess", "提交");
            if (control.RunStratight == 1) Button(writer, "Btn_RunProcessStratight", "直接送出");
            if (control.Withdraw == 1) Button(writer, "Btn_WithdrawProcess", "撤回");
            if (control.SentBack == 1) Button(writer, "Btn_SentBackProcess", "送回");
            if (control.Entrust == 1) Button(writer, "Btn_EntrustProcess", "委托");
            if (control.Reverse == 1) Button(writer, "Btn_ReverseProcess", "反办");
            Button(writer, "Btn_ResumeProcess", "恢复");
            Button(writer, "Btn_SuspendedProcess", "挂起");
            Button(writer, "Btn_CanceledProcess", "取消");
            Button(writer, "Btn_DiscardedProcess", "废弃");
            Button(writer, "IsSave", "保存草稿");
            writer.Write("<input type=\"hidden\" id=\"PerformersJSON\" name=\"PerformersJSON\" />");
            if (task != null)
            {
                string url = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/QuavoTra.Web/Common/NextStep/SelectNextStepZTree.aspx?TaskID=" + task.TaskID;
                writer.Write("<a id=\"SelectNextStep\" href=\"" + url + "\" onclick=\"window.open(this.href,'SelectNextStep','width=420,height=520');return false;\">选择下一步办理人</a>");
            }
            writer.Write("</div>");
        }
    }
}
