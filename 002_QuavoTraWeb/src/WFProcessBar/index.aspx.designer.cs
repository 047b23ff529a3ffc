namespace QuavoTra.Web.WFProcessBar
{
    public partial class index
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
