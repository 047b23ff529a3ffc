namespace QuavoTra.Web.WFDesign.Design
{
    public partial class ViewFlow
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm propertyForm;
        protected global::System.Web.UI.WebControls.Label TaskActivityName;
        protected global::System.Web.UI.WebControls.Label ProcessState;
        protected global::System.Web.UI.WebControls.Label AppInstanceID;
        protected global::System.Web.UI.WebControls.Label AppName;
        protected global::System.Web.UI.WebControls.Label CreatedByUserName;
        protected global::System.Web.UI.WebControls.Label CreatedDateTime;
        protected global::System.Web.UI.WebControls.Label NOWActivityName;
        protected global::System.Web.UI.WebControls.TextBox NOWActivityGUID;
        protected global::System.Web.UI.WebControls.Label NOWActivityState;
        protected global::System.Web.UI.WebControls.Label NOWCreatedByUserName;
        protected global::System.Web.UI.WebControls.Label NOWCreatedDateTime;
        protected global::System.Web.UI.WebControls.Label NOWAssignedToUserName;
    }
}
