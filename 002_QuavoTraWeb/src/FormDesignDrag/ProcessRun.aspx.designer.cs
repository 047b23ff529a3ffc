namespace QuavoTra.Web.FormDesignDrag
{
    public partial class ProcessRun
    {
        /// <summary>
        /// form1 控件。
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
