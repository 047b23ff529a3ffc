namespace QuavoTra.Web
{
    public partial class StartProcessTeach
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox ProcessGUID;

        protected global::System.Web.UI.WebControls.TextBox TB_Title;

        protected global::System.Web.UI.WebControls.TextBox TB_InstrumentName;

        protected global::System.Web.UI.WebControls.TextBox TB_Price;

        protected global::System.Web.UI.WebControls.TextBox TB_Detail;

        protected global::System.Web.UI.WebControls.Button Btn_StartProcess;
    }
}
