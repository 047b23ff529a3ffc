namespace QuavoTra.Web.FormDesignDrag
{
    public partial class ProcessStart
    {
        /// <summary>
        /// form1 控件。
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        /// <summary>
        /// FlowTitle_server 控件。
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox FlowTitle_server;

        /// <summary>
        /// txt_flowhtml 控件。
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txt_flowhtml;

        /// <summary>
        /// Btn_CisSaveForm_server 控件。
        /// </summary>
        protected global::System.Web.UI.WebControls.Button Btn_CisSaveForm_server;
    }
}
