/*
 * Page class whose Page_Load is empty, so the page's output comes only from its markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CIS.MES.Core.Model;
using CIS.MES.Core.Bussiness;
using System.Data.SqlClient;
using System.Data.OleDb;
using QuavoTra.Message;

namespace QuavoTra.Web.Layout
{
    public class ListTemplate : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
