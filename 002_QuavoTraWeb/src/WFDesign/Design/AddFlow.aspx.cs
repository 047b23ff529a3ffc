/*
 * Sets up the workflow designer page on its first, non-postback load. It fills the enum-based
 * dropdowns, then the form and process pickers. When a ProcessGUID is given it copies that
 * process's stored fields into the text boxes. Finally it sets the public JSONDATA string, which
 * AddFlow1().XMLTOJSON builds from CopyProcessGUID if present, otherwise from ProcessGUID,
 * otherwise an empty object. Postbacks skip all of this, so control contents and JSONDATA are only
 * set on the initial GET.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Helper;
using Ext.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace QuavoTra.Web.WFDesign.Design
{
    public partial class AddFlow : System.Web.UI.Page
    {
        /// <summary>
        /// Shared by IniProcessInfo to look up the process being edited; the process list itself is
        /// fetched through a separate ProcessManager instance.
        /// </summary>
        private ProcessManager _pm = new ProcessManager();
        /// <summary>
        /// Holds the designer model; defaults to an empty object so the page still has a value when
        /// no GUID is supplied.
        /// </summary>
        public string JSONDATA = "{}";
 
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                InitDropDownListGroup(ele_ComplexTypeEnum, EnumToList(typeof(ComplexTypeEnum)), null, null);
                InitDropDownListGroup(ele_MergeTypeEnum, EnumToList(typeof(MergeTypeEnum)), null, null);
                InitDropDownListGroup(ele_GatewayDirectionEnum, EnumToList(typeof(GatewayDirectionEnum)), null, null);
                InitDropDownListGroup(ele_conditiontype, EnumToList(typeof(ConditionTypeEnum)), null, null);
                InitDropDownListGroup(ele_parallelOption, EnumToList(typeof(ParallelOptionEnum)), null, null);
                InitDropDownListGroup(ele_TransitionType, EnumToList(typeof(TransitionTypeEnum)), null, null);

                // Runs before the JSONDATA branch and reads only ProcessGUID, so a copy request
                // still shows an empty form unless ProcessGUID is also passed.
                IniProcessInfo(Request.QueryString["ProcessGUID"]);

                // CopyProcessGUID wins when both query values are present.
                if (Request.QueryString["CopyProcessGUID"] != null)
                { JSONDATA = new AddFlow1().XMLTOJSON(Request.QueryString["CopyProcessGUID"]); }
                else if (Request.QueryString["ProcessGUID"] != null)
                {
                    JSONDATA = new AddFlow1().XMLTOJSON(Request.QueryString["ProcessGUID"]);
                }
                else
                {
                    JSONDATA = "{}";
                }
            }
        }
        /// <summary>
        /// Clears the six process text fields; nothing in the shown code calls it.
        /// </summary>
        public void EmptyProcessInfo()
        {          
            ProcessGUID.Text = "";
            ProcessName.Text = "";
            PageUrl.Text = "";
            XmlFileName.Text = "";
            XmlFilePath.Text = "";
            ProcessDescription.Text = "";
        }
        /// <summary>
        /// 初始化流程元素
        /// </summary>
        public void IniProcessInfo(string ProcessGUID)
        {
            // A placeholder entry with FORM_ID 0 is appended to the fetched forms so the three
            // FindByValue("0") calls below always find an item to preselect.
            FormHelper.WfFormLayout formLayout = new FormHelper.WfFormLayout();
            List<FormHelper.WfFormLayout.WFFORM> wfforms = formLayout.GetFormList();
            FormHelper.WfFormLayout.WFFORM wfform = new FormHelper.WfFormLayout.WFFORM();
            wfform.FORM_ID = 0;
            wfform.FORM_NAME = "无选择";
            wfforms.Add(wfform);

            InitDropDownListGroup(PageUrlSelect, wfforms, "FORM_NAME", "FORM_ID");
            PageUrlSelect.Items.FindByValue("0").Selected = true;
            InitDropDownListGroup(ele_openSelect, wfforms, "FORM_NAME", "FORM_ID");
            ele_openSelect.Items.FindByValue("0").Selected = true;
            InitDropDownListGroup(ele_open_start_endSelect, wfforms, "FORM_NAME", "FORM_ID");
            ele_open_start_endSelect.Items.FindByValue("0").Selected = true;

            IList<ProcessEntity> ProcessList = new ProcessManager().GetAllProcess(null);
            InitDropDownListGroup(FlowList, ProcessList, "ProcessName", "ProcessGUID");

            // An empty or missing GUID leaves the text fields blank, which is the new-process
            // case.
            if (!string.IsNullOrEmpty(ProcessGUID))
            {
                ProcessEntity pe = _pm.GetById(Guid.Parse(ProcessGUID));
                this.ProcessGUID.Text = pe.ProcessGUID.ToString();
                ProcessName.Text = pe.ProcessName;
                PageUrl.Text = pe.PageUrl;
                PageUrlSelect.SelectedValue = pe.PageUrl;
                // Drops ".xml" so only the bare file name is edited, e.g. "leave.xml" becomes
                // "leave".
                XmlFileName.Text = pe.XmlFileName.Replace(".xml","");
                XmlFilePath.Text = pe.XmlFilePath;
                ProcessDescription.Text = pe.Description;
            }
        }

        /// <summary>
        /// Null field names fall back to "Text" and "Value", the property names the enum lists rely
        /// on through DropDownModel.
        /// </summary>
        private void InitDropDownListGroup(DropDownList dropDownList, object DataSource, string DataTextField = null, string DataValueField = null)
        {
            dropDownList.DataSource = DataSource;
            dropDownList.DataTextField = DataTextField == null ? "Text" : DataTextField;
            dropDownList.DataValueField = DataValueField == null ? "Value" : DataValueField;
            dropDownList.DataBind();
        }

        public static IList EnumToList(Type enumType)
        {
            ArrayList list = new ArrayList();
            // A leading blank item keeps the list from defaulting to a real enum value, so the
            // user must choose one.
            list.Add(new DropDownModel("", ""));              //为了实现提醒选择
            foreach (string s in Enum.GetNames(enumType))
            {
                list.Add(new DropDownModel(s, s));
            }
            return list;
        }
    }
}
