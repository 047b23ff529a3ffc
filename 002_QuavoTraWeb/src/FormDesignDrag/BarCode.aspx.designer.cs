namespace QuavoTra.Web.FormDesignDrag
{
    public partial class BarCode
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
