/*
 * Renders the order overview page. On the first load it reads OrderID from the query string, loads
 * the order with its details and accessories, and fills public strings for the page markup. These
 * are a title line, the customer, the project and an HTML block of cards. Each order detail gets
 * one card and the accessories get a final card. Every card ends with a 查看 link whose orderid and
 * pid attributes use the names GetProcess reads from the form; the accessories card has an empty
 * pid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CIS.MES.Core.Bussiness.MMS;
using CIS.MES.Core.Model;
using System.Text;
using CIS.MES.Core.Bussiness;

namespace QuavoTra.Web.WFProcessBar
{
    public partial class index : System.Web.UI.Page
    {
        /// <summary>
        /// These stay empty when no order is found, because GetAllProcess returns before setting
        /// them.
        /// </summary>
        public String TitleID = "";
        public String TitleCustomer = "";
        public String TitleProject = "";

        public String OrderDetailBody = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                GetAllProcess(Request.QueryString["OrderID"]);
            }
        }

        public void GetAllProcess(String MkmOrderID)
        {
            bllManufacture bll = new bllManufacture();
            MKM_ORDER mkmOrder = bll.GetMkmOrder(MkmOrderID);
            if (mkmOrder == null)
                return;
            List<MKM_ORDER_DETAIL> orderDetailLst = bll.GetMkmOrderDetailByOrder(mkmOrder.ORDER_ID);
            List<MKM_ORDER_ACCESSORY> orderAccessories = bll.GetMkmOrderAccessoryByOrder(mkmOrder.ORDER_ID);

            // The batch code is appended only when it is non-empty, e.g. "订单编号:A1" becomes
            // "订单编号:A1,生产批号:B7".
            TitleID = "订单编号:" + mkmOrder.ORDER_ID;
            if (!String.IsNullOrEmpty(mkmOrder.BATCH_CODE))
                TitleID += ",生产批号:" + mkmOrder.BATCH_CODE;

            TitleCustomer = mkmOrder.CUSTOMER;
            TitleProject = mkmOrder.PROJECT_NAME;

            StringBuilder orderDetailBody = new StringBuilder();
            // i numbers the cards, giving the classes plan1, plan2 and so on. Only the first card
            // gets popular-plan and id '1'; the rest get id '2'. For example, three details give
            // plan1 (popular), plan2 and plan3.
            int i = 0;
            foreach (MKM_ORDER_DETAIL od in orderDetailLst)
            {
                String planClass = "plan" + (i + 1);
                if (i == 0)
                    orderDetailBody.Append("<div class='plan " + planClass + " popular-plan' id='1'>");//头部
                else
                    orderDetailBody.Append("<div class='plan " + planClass + "' id='2'>");//头部

                // Text fields are HTML-encoded, while the quantity and date are appended as they
                // are.
                orderDetailBody.Append("<div class='header'>" + HttpUtility.HtmlEncode(od.MATERIAL_NAME) + "</div>");
                orderDetailBody.Append("<div class='price'>数量：" + od.MATERIAL_NUM + "</div>");
                orderDetailBody.Append("<div class='monthly'>创建时间：" + od.CREATE_DATE + "</div>");//创建时间
                orderDetailBody.Append("<ul>");
                orderDetailBody.Append("<li><b>编码：</b>" + HttpUtility.HtmlEncode(od.MATERIAL_ID) + "</li>");
                orderDetailBody.Append("<li><b>名称：</b>" + HttpUtility.HtmlEncode(od.MATERIAL_NAME) + "</li>");
                orderDetailBody.Append("<li><b>描述：</b>" + HttpUtility.HtmlEncode(od.MATERIAL_DSCR) + "</li>");
                orderDetailBody.Append("<li><b>备注：</b>" + HttpUtility.HtmlEncode(od.REMARK) + "</li>");
                orderDetailBody.Append("</ul>");
                orderDetailBody.Append("<a class='signup' orderid='" + HttpUtility.HtmlEncode(mkmOrder.ORDER_ID) + "' pid='" + HttpUtility.HtmlEncode(od.P_ID) + "'>查看</a>");
                orderDetailBody.Append("</div>");
                i++;
            }
            // With no detail cards, the accessories card takes the popular-plan class, so one card
            // is always highlighted.
            if (orderDetailLst.Count != 0)
                orderDetailBody.Append("<div class='plan planOther'>");
            else
                orderDetailBody.Append("<div class='plan planOther popular-plan'>");
            orderDetailBody.Append("<div class='header'>备品配件</div>");
            orderDetailBody.Append("<ul>");
            foreach (MKM_ORDER_ACCESSORY oa in orderAccessories)
            {
                orderDetailBody.Append("<li><b>名称:</b>" + HttpUtility.HtmlEncode(oa.MATERIAL_NAME) + ",<b>数量:</b>" + oa.MATERIAL_NUM);
                // The spec is added only when present, and the list item is closed in both
                // branches.
                if (!String.IsNullOrEmpty(oa.SPEC_DSCR))
                    orderDetailBody.Append(",<b>规格:</b>" + HttpUtility.HtmlEncode(oa.SPEC_DSCR) + "</li>");
                else
                    orderDetailBody.Append("</li>");
            }
            orderDetailBody.Append("</ul>");
            // The empty pid makes GetProcess take its branch without a pid, which derives shipping
            // from accessory status.
            orderDetailBody.Append("<a class='signup' orderid='" + HttpUtility.HtmlEncode(mkmOrder.ORDER_ID) + "' pid=''>查看</a>");
            orderDetailBody.Append("</div>");
            OrderDetailBody = orderDetailBody.ToString();
        }
    }
}
