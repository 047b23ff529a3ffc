/*
 * Code-behind with an empty Page_Load, so the page renders only its markup and runs no server
 * logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CIS.MES.Core.Bussiness;
using CIS.MES.Core.Bussiness.MKM;
using CIS.MES.Core.Bussiness.MMS;
using CIS.MES.Core.Model;

namespace QuavoTra.Web.WFProcessBar
{
    public partial class Result : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           
        }
    }
}
