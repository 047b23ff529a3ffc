namespace QuavoTra.Web.WFDesign.Design
{
    public partial class AddFlow
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm propertyForm;
        protected global::System.Web.UI.WebControls.TextBox ProcessGUID;
        protected global::System.Web.UI.WebControls.TextBox ProcessName;
        protected global::System.Web.UI.WebControls.TextBox XmlFileName;
        protected global::System.Web.UI.WebControls.TextBox XmlFilePath;
        protected global::System.Web.UI.WebControls.TextBox ProcessDescription;
        protected global::System.Web.UI.WebControls.TextBox PageUrl;
        protected global::System.Web.UI.WebControls.DropDownList PageUrlSelect;
        protected global::System.Web.UI.WebControls.DropDownList FlowList;
        protected global::System.Web.UI.WebControls.DropDownList ele_open_start_endSelect;
        protected global::System.Web.UI.WebControls.DropDownList ele_openSelect;
        protected global::System.Web.UI.WebControls.DropDownList ele_ComplexTypeEnum;
        protected global::System.Web.UI.WebControls.DropDownList ele_MergeTypeEnum;
        protected global::System.Web.UI.WebControls.DropDownList ele_GatewayDirectionEnum;
        protected global::System.Web.UI.WebControls.DropDownList ele_TransitionType;
        protected global::System.Web.UI.WebControls.DropDownList ele_conditiontype;
        protected global::System.Web.UI.WebControls.DropDownList ele_parallelOption;
    }
}
