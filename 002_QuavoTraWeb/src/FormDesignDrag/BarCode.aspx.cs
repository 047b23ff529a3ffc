/*
 * Code-behind whose Page_Load is empty, so the page renders only from its markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using static QuavoTra.Helper.FormHelper;

namespace QuavoTra.Web.FormDesignDrag
{
    public partial class BarCode : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
