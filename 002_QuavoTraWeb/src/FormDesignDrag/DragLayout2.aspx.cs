/*
 * On first load, when INI_FORM_ID is in the query string, loads that form's data sources through
 * WfFormData and binds them to the Ds and DsDrop drop-downs. DS_NAME serves as both the text and
 * the value of each item. Postbacks skip the binding.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using static QuavoTra.Helper.FormHelper;

namespace QuavoTra.Web.FormDesignDrag
{
    /// <summary>
    /// 代码拖拽表单2 
    /// 连接数据库 生成设计界面
    /// </summary>
    public partial class DragLayout2 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (Request.QueryString["INI_FORM_ID"] != null)
                {
                    var wfdata = new WfFormData();
                    // int.Parse throws if INI_FORM_ID is present but not an integer.
                    var dslist = wfdata.GetDSByFORM_ID(int.Parse(Request.QueryString["INI_FORM_ID"]));

                    WfFormData.WFFORMDS wfDs = new WfFormData.WFFORMDS();
                    wfDs.DS_NAME = "";
                    // The entry with an empty DS_NAME at index 0 makes the first option of both
                    // lists blank.
                    dslist.Insert(0,wfDs);
                    InitDropDownListGroup(this.Ds, dslist, "DS_NAME", "DS_NAME");
                    InitDropDownListGroup(this.DsDrop, dslist, "DS_NAME", "DS_NAME");
                }
            }
        }
        /// <summary>
        /// Binds any IList to the given drop-down; a null field name falls back to "Text" or
        /// "Value".
        /// </summary>
        private void InitDropDownListGroup(DropDownList DD, System.Collections.IList DataSource, string DataTextField = null, string DataValueField = null)
        {
            DD.DataSource = DataSource;
            DD.DataTextField = DataTextField == null ? "Text" : DataTextField;
            DD.DataValueField = DataValueField == null ? "Value" : DataValueField;
            DD.DataBind();
        }
    }
}
