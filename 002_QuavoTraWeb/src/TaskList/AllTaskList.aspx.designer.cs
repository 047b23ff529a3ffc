namespace QuavoTra.Web.TaskList
{
    public partial class AllTaskList
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Ext.Net.ResourceManager MainResourceMgr;
        protected global::Ext.Net.FormPanel QueryForm;
        protected global::Ext.Net.Button SetRead_Batch;
        protected global::Ext.Net.Button RunProcessStratight_Batch;
        protected global::Ext.Net.Button SendBack_Batch;
        protected global::Ext.Net.GridPanel GridDevice;
        protected global::Ext.Net.Store Store_GridDevice;
        protected global::Ext.Net.Column C1;
        protected global::Ext.Net.Column C2;
        protected global::Ext.Net.Column C3;
        protected global::Ext.Net.Column C4;
        protected global::Ext.Net.DateColumn C5;
        protected global::Ext.Net.Column C6;
        protected global::Ext.Net.DateColumn C7;
        protected global::Ext.Net.DateColumn C8;
        protected global::Ext.Net.Column C9;
        protected global::Ext.Net.Column C10;
        protected global::Ext.Net.Column C11;
        protected global::Ext.Net.Column C12;
        protected global::Ext.Net.GridView GridView1;
    }
}
