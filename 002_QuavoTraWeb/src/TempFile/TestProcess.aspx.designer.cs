namespace QuavoTra.Web.TempFile
{
    public partial class TestProcess
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Ext.Net.ResourceManager MainResourceMgr;
        protected global::Ext.Net.FormPanel QueryForm;
        protected global::Ext.Net.ComboBox PROCESSGUID_SELECT;
        protected global::Ext.Net.ComboBox IDType;
        protected global::Ext.Net.TextField Text_RECORDGUID;
        protected global::Ext.Net.Button Btn_ViewProcess;
        protected global::Ext.Net.TextField TextField1;
        protected global::Ext.Net.TextField TextField2;
        protected global::Ext.Net.Button Btn_StartProcess;
        protected global::Ext.Net.Button Btn_RunProcess;
        protected global::Ext.Net.Button Btn_RunProcessSave;
        protected global::Ext.Net.Button Button1;
        protected global::Ext.Net.Button Btn_Withdraw;
        protected global::Ext.Net.Button Btn_SendBack;
        protected global::Ext.Net.Button Btn_Reverse;
        protected global::Ext.Net.Button Btn_SetTaskRead;
        protected global::Ext.Net.Button Btn_Entrust;
        protected global::Ext.Net.Button Btn_Fly;
        protected global::Ext.Net.Button Button2;
    }
}
