namespace QuavoTra.Web.TempFile
{
    public partial class ShowTasks
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox inputYear;

        protected global::System.Web.UI.WebControls.TextBox inputMonth;

        protected global::System.Web.UI.WebControls.TextBox inputDay;

        protected global::System.Web.UI.WebControls.TextBox inputDayFrom;

        protected global::System.Web.UI.WebControls.TextBox inputDayTo;
    }
}
