using QuavoTra.Engine.Common;
using System.Web;
using System.Web.UI;

namespace QuavoTra.Helper
{
    /// <summary>
    /// Renders the workflow buttons of its page's task (the page is a WFBasePage), which
    /// WFBasePage.WFButtonClick handles when the form is posted: the task's buttons whose flag in
    /// the activity's Button/Control is 1, the process state buttons, the draft button, and the
    /// hidden PerformersJSON field with the links to the pages that choose the next performers (or,
    /// to entrust the task, its new performer); submitting and entrusting need that choice.
    /// </summary>
    public class BehaviorHtml : Control
    {
        private const string NeedsChoice = " onclick=\"if(!document.getElementById('PerformersJSON').value){alert('请先选择办理人');return false;}\"";

        private static void Button(HtmlTextWriter writer, string name, string text, string onclick = "")
        {
            writer.Write("<input type=\"submit\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlAttributeEncode(text) + "\"" + onclick + " /> ");
        }

        private static void Picker(HtmlTextWriter writer, string id, string page, string text)
        {
            string url = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/QuavoTra.Web/Common/NextStep/" + page;
            writer.Write("<a id=\"" + id + "\" href=\"" + url + "\" onclick=\"window.open(this.href,'" + id + "','width=420,height=520');return false;\">" + text + "</a> ");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var page = Page as WFBasePage;
            var task = page == null ? null : page.GetTaskViewEntity();
            ButtonControl control = task == null ? new ButtonControl() : new FlowHelper().GetButtonControl(task);
            writer.Write("<div class=\"wf-buttons\">");
            if (control.Run == 1) Button(writer, "Btn_RunProcess", "提交", NeedsChoice);
            if (control.RunStratight == 1) Button(writer, "Btn_RunProcessStratight", "直接送出");
            if (control.Withdraw == 1) Button(writer, "Btn_WithdrawProcess", "撤回");
            if (control.SentBack == 1) Button(writer, "Btn_SentBackProcess", "送回");
            if (control.Entrust == 1) Button(writer, "Btn_EntrustProcess", "委托", NeedsChoice);
            if (control.Reverse == 1) Button(writer, "Btn_ReverseProcess", "反办");
            Button(writer, "Btn_ResumeProcess", "恢复");
            Button(writer, "Btn_SuspendedProcess", "挂起");
            Button(writer, "Btn_CanceledProcess", "取消");
            Button(writer, "Btn_DiscardedProcess", "废弃");
            Button(writer, "IsSave", "保存草稿");
            writer.Write("<input type=\"hidden\" id=\"PerformersJSON\" name=\"PerformersJSON\" />");
            if (task != null) Picker(writer, "SelectNextStep", "SelectNextStepZTree.aspx?TaskID=" + task.TaskID, "选择下一步办理人");
            if (control.Entrust == 1) Picker(writer, "SelectEntrustUser", "SelectAllUsersZtree.aspx", "选择委托人");
            writer.Write("</div>");
        }
    }
}
