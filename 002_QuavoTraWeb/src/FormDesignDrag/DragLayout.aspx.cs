/*
 * Page class with an empty Page_Load, so output comes only from markup; it is not partial, so it
 * has no designer fields.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CIS.MES.Core.Model;
using CIS.MES.Core.Bussiness;
using static QuavoTra.Helper.FormHelper;

namespace QuavoTra.Web.FormDesignDrag
{
    /// <summary>
    /// 代码拖拽表单
    /// </summary>
    public class DragLayout : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           
        }
    }
}
