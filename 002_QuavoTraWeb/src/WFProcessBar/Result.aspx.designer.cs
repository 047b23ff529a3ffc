namespace QuavoTra.Web.WFProcessBar
{
    public partial class Result
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
