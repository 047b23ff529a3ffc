namespace QuavoTra.Web
{
    public partial class RunProcessTeach4
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.Label Label2;

        protected global::System.Web.UI.WebControls.Label Label3;

        protected global::System.Web.UI.WebControls.Label Label4;

        protected global::QuavoTra.Helper.BehaviorHtml WriteHtml;
    }
}
