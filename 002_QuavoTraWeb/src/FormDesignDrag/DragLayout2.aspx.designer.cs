namespace QuavoTra.Web.FormDesignDrag
{
    public partial class DragLayout2
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList Ds;
        protected global::System.Web.UI.WebControls.DropDownList DsField;
        protected global::System.Web.UI.WebControls.DropDownList DsDrop;
    }
}
