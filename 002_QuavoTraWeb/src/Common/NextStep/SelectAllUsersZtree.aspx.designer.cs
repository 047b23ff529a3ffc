namespace QuavoTra.Web.Common.NextStep
{
    public partial class SelectAllUsersZtree
    {
        /// <summary>
        /// Head1 控件。
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        /// <summary>
        /// form1 控件。
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
