/*
 * Shows all process definitions in a grid with delete, and builds a category tree for the client
 * on demand. The grid is bound on first load and rebound by InitGridDevice whenever the store
 * reads. RefreshTree, called from the client, sets the edit flag; InitTree then loads the
 * categories of SortType into source, and CreateTree nests them under one synthetic root by
 * PARENT_ID. The fields live for one request only, so isEdit and source must be set within the
 * same call that builds the tree.
 */
using QuavoTra.Engine;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace QuavoTra.Web.TaskList
{
    public partial class ProcessList : System.Web.UI.Page
    {
        /// <summary>
        /// Category type passed to SortHelper.GetList and stored on the root node; always 1 here.
        /// </summary>
        int SortType = 1;
        SortHelper sortHelper = new SortHelper();
        /// <summary>
        /// When true, every tree node gets a checkbox that starts unchecked; RefreshTree sets it
        /// before building.
        /// </summary>
        bool isEdit = false;

        protected void Page_Load(object sender, EventArgs e)
        {

            if (!IsPostBack)
            {

                IList<ProcessEntity> plist = new ProcessManager().GetAllProcess(null);

                GridDevice.GetStore().DataSource = plist.ToList<ProcessEntity>();
                GridDevice.GetStore().DataBind();
            }
        }

        protected void InitGridDevice(object sender, Ext.Net.StoreReadDataEventArgs e)
        {
            IList<ProcessEntity> list = new ProcessManager().GetAllProcess(null);
            GridDevice.GetStore().DataSource = list.ToList<ProcessEntity>();
            GridDevice.GetStore().DataBind();

        }

        [Ext.Net.DirectMethod]
        public void Delete(string Values)
        {
            // Each row must carry a ProcessGUID that Guid.Parse accepts; a bad value throws after
            // earlier rows are already deleted.
            Dictionary<string, string>[] dics = Ext.Net.JSON.Deserialize<Dictionary<string, string>[]>(Values);
            if (dics.Count() == 0)
            {
                return;
            }
            ProcessManager pm = new ProcessManager();
            foreach (Dictionary<string, string> d in dics)
            {
                pm.Delete(Guid.Parse(d["ProcessGUID"]));
            }
            Ext.Net.X.Msg.Alert("恭喜你", "删除成功").Show();
            GridDevice.GetStore().Reload();
        }

        #region 分类解析
        [Ext.Net.DirectMethod]
        public string RefreshTree(int isEditNum)
        {

            // Any value other than 1 builds a tree without checkboxes.
            if (isEditNum == 1)
            {
                isEdit = true;
            }
            else
            {
                isEdit = false;
            }
            return InitTree(null).ToJson();
        }
        /// <summary>
        /// Clears the given collection, or a new one, so it holds just the root. The root carries
        /// the same attribute keys as real categories, with empty values, so the client reads every
        /// node alike.
        /// </summary>
        public Ext.Net.NodeCollection InitTree(Ext.Net.NodeCollection nodes)
        {
            if (nodes == null) nodes = new Ext.Net.NodeCollection();
            Ext.Net.Node root = new Ext.Net.Node();
            root.NodeID = "";
            root.Text = "所有分类";
            if (isEdit)
                root.Checked = false;
            root.Expanded = true;
            root.Icon = (Ext.Net.Icon)167;
            root.CustomAttributes.Add(new Ext.Net.ConfigItem("SORT_ID", "", Ext.Net.ParameterMode.Value));
            root.CustomAttributes.Add(new Ext.Net.ConfigItem("SORT_NAME", root.Text, Ext.Net.ParameterMode.Value));
            root.CustomAttributes.Add(new Ext.Net.ConfigItem("SORT_DSCR", "", Ext.Net.ParameterMode.Value));
            root.CustomAttributes.Add(new Ext.Net.ConfigItem("SEQ_NO", "", Ext.Net.ParameterMode.Value));
            root.CustomAttributes.Add(new Ext.Net.ConfigItem("REMARK", "", Ext.Net.ParameterMode.Value));
            root.CustomAttributes.Add(new Ext.Net.ConfigItem("PARENT_ID", "", Ext.Net.ParameterMode.Value));
            root.CustomAttributes.Add(new Ext.Net.ConfigItem("SORT_TYPE", SortType.ToString(), Ext.Net.ParameterMode.Value));
            nodes.Clear();
            nodes.Add(root);

            // source must be loaded before CreateTree, which reads it through the field.
            source = sortHelper.GetList(SortType.ToString());
            // Starting from null makes the top-level categories those whose PARENT_ID is null; an
            // empty-string parent is not matched.
            CreateTree(root, null, 0);
            return nodes;
        }
        List<SortHelper.WFSORT> source = null;
        /// <summary>
        /// Adds each child of rootValue under root and recurses into children that have children of
        /// their own. Example: A (parent null) and B (parent A) give root, then A (collapsed, not a
        /// leaf), then B (a leaf). Each level scans the whole source list twice.
        /// </summary>
        private void CreateTree(Ext.Net.Node root, string rootValue, int intDepth)
        {
            intDepth = intDepth + 1;
            var childrenList = source.Where(x => x.PARENT_ID == rootValue).ToList();
            foreach (SortHelper.WFSORT sort in childrenList)
            {

                Ext.Net.Node rootchild = new Ext.Net.Node();
                rootchild.NodeID = "";
                rootchild.Text = sort.SORT_NAME;
                if (isEdit)
                    rootchild.Checked = false;
                rootchild.Expanded = true;
                rootchild.CustomAttributes.Add(new Ext.Net.ConfigItem("SORT_ID", sort.SORT_ID, Ext.Net.ParameterMode.Value));
                rootchild.CustomAttributes.Add(new Ext.Net.ConfigItem("SORT_NAME", sort.SORT_NAME, Ext.Net.ParameterMode.Value));
                rootchild.CustomAttributes.Add(new Ext.Net.ConfigItem("SORT_DSCR", sort.SORT_DSCR, Ext.Net.ParameterMode.Value));
                // A missing SEQ_NO becomes an empty string.
                rootchild.CustomAttributes.Add(new Ext.Net.ConfigItem("SEQ_NO", !sort.SEQ_NO.HasValue ? "" : sort.SEQ_NO.ToString(), Ext.Net.ParameterMode.Value));
                rootchild.CustomAttributes.Add(new Ext.Net.ConfigItem("REMARK", sort.REMARK, Ext.Net.ParameterMode.Value));
                rootchild.CustomAttributes.Add(new Ext.Net.ConfigItem("PARENT_ID", sort.PARENT_ID, Ext.Net.ParameterMode.Value));
                rootchild.CustomAttributes.Add(new Ext.Net.ConfigItem("SORT_TYPE", sort.SORT_TYPE, Ext.Net.ParameterMode.Value));
                root.Children.Add(rootchild);
                var childrenChildList = source.Where(y => y.PARENT_ID == sort.SORT_ID).ToList();
                if (childrenChildList.Count == 0)
                {
                    rootchild.Leaf = true;
                }
                else
                {
                    rootchild.Leaf = false;
                    rootchild.Expanded = false;
                    rootchild.Icon = (Ext.Net.Icon)167;
                    CreateTree(rootchild, sort.SORT_ID, intDepth);//递归
                }

            }
        }
        #endregion

    }
}
