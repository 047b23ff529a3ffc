namespace QuavoTra.Web.Common.NextStep
{
    public partial class SelectNextStepZTree
    {
        /// <summary>
        /// form1 控件。
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
