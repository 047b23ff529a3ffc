namespace QuavoTra.Web.TaskList
{
    public partial class ProcessList
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Ext.Net.ResourceManager MainResourceMgr;
        protected global::Ext.Net.GridPanel GridDevice;
        protected global::Ext.Net.Button btnAdd;
        protected global::Ext.Net.Button btnDeleteForm;
        protected global::Ext.Net.Store Store_GridDevice;
        protected global::Ext.Net.GridView GridView1;
    }
}
