/*
 * Lists form layouts from WfFormLayout in a grid and deletes selected ones through a
 * client-callable method. Page_Load fills the grid once; InitGridDevice refills it on each store
 * reload, which Delete triggers after its loop.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Helper;
using static QuavoTra.Helper.FormHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace QuavoTra.Web.TaskList
{
    public partial class FormList : System.Web.UI.Page
    {
        /// <summary>
        /// Used by InitGridDevice and Delete; ASP.NET creates a new page, and so a new instance of
        /// this, for every request.
        /// </summary>
        private WfFormLayout fl = new WfFormLayout();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                WfFormLayout layout = new WfFormLayout();
                List<WfFormLayout.WFFORM> lists = layout.GetFormList();
                GridDevice.GetStore().DataSource = lists;

            }
        }
        protected void InitGridDevice(object sender, Ext.Net.StoreReadDataEventArgs e)
        {
            List<WfFormLayout.WFFORM> lists = fl.GetFormList();
            GridDevice.GetStore().DataSource = lists;
            GridDevice.GetStore().DataBind();

        }

        [Ext.Net.DirectMethod]
        public void Delete(string Values)
        {
            // Each row must carry a FORM_ID that parses as an int; an empty array returns with no
            // alert and no reload.
            Dictionary<string, string>[] dics = Ext.Net.JSON.Deserialize<Dictionary<string, string>[]>(Values);
            if (dics.Count() == 0)
            {
                return;
            }
            WfFormLayout.WFFORM form = null;
            foreach (Dictionary<string, string> d in dics)
            {
                // Only FORM_ID is set, so DeleteForm receives the key alone.
                form = new WfFormLayout.WFFORM();
                form.FORM_ID = int.Parse(d["FORM_ID"]);
                fl.DeleteForm(form);
            }
            Ext.Net.X.Msg.Alert("恭喜你", "删除成功").Show();
            GridDevice.GetStore().Reload();
        }

    }
}
