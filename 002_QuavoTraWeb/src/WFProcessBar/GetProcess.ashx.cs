/*
 * Builds the progress timeline for one order as a response to a posted form with orderid and pid.
 * Once the order is found, it appends exactly eight Content entries in a fixed order: creation,
 * design, production notice, bill confirmation, purchasing, production, shipment and completion.
 * An entry holds a user name and time when its workflow or delivery record exists, and empty text
 * otherwise. A non-empty pid reads the stages for one order detail. An empty pid, as sent by the
 * accessories card, leaves the five workflow stages empty. The output is the JSON list, the
 * separator 叒, then the step number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using QuavoTra.Helper;
using QuavoTra.Engine.Business.Entity;
using CIS.MES.Core.Bussiness.MMS;
using CIS.MES.Core.Bussiness.WFS;
using CIS.MES.Core.Bussiness.MKM;
using CIS.MES.Core.Bussiness;
using CIS.MES.Core.Model;

namespace QuavoTra.Web.WFProcessBar
{
    public class GetProcess : IHttpHandler
    {
        /// <summary>
        /// Returning false tells ASP.NET to create a new handler instance for each request instead
        /// of reusing one.
        /// </summary>
        public bool IsReusable
        {
            get {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            // The field names orderid and pid match the attributes of the 查看 links built by
            // index.aspx.cs.
            string OrderID = context.Request.Form["orderid"];
            string PID = context.Request.Form["pid"];
            bllManufacture mmsBllManufacture = new bllManufacture();
            MKM_ORDER mkmOrder = mmsBllManufacture.GetMkmOrder(OrderID);
            // If no order is found, nothing is written and the response body stays empty.
            if (mkmOrder == null)
                return;

            // The detail is loaded even when pid is empty, but only the branch with a pid uses it.
            MKM_ORDER_DETAIL OrderDetail = mmsBllManufacture.GetMkmOrderDetail(PID);

            List<MKM_ORDER_ACCESSORY> orderAccessories = mmsBllManufacture.GetMkmOrderAccessoryByOrder(mkmOrder.ORDER_ID);

            bllOrderDesignProcess bllOrderDesign = new bllOrderDesignProcess();
            bllProduceNoticeProcess bllProduceNotice = new bllProduceNoticeProcess();
            bllBillConfirmProcess bllBillConfirm = new bllBillConfirmProcess();
            bllManufactureProcess bllManufactureProc = new bllManufactureProcess();
            bllProductSendInstruction sendInstr = new bllProductSendInstruction();
            DeveloperPackage dPackage = new DeveloperPackage();
            bllUserManage user = new bllUserManage();
            List<Content> content = new List<Content>();
            // The creation entry is always present; it has the creator's name only when the user
            // lookup returns a record.
            EIP_USERINFO userInfo = user.GetUser(mkmOrder.CREATE_USER);
            if (userInfo != null)
                content.Add(new Content() { title = "订单创建", content = userInfo.USER_NAME + "创建了订单 " + mkmOrder.CREATE_DATE.ToString() });
            else
                content.Add(new Content() { title = "订单创建", content = mkmOrder.CREATE_DATE.ToString() });
            // step starts at 1 for the creation entry. Each later stage sets a higher number than
            // the stages before it, so the final value is the last stage whose condition held.
            int step = 1;
            if (!string.IsNullOrEmpty(PID))
            {
                // Design and production notice are looked up by the MKM order ID, while bill
                // confirmation and manufacturing use the detail's P_ID.
                WFREFER reffer_orderDesign = bllOrderDesign.GetProcess(mkmOrder.ORDER_ID);
                if (reffer_orderDesign != null)
                {
                    var orderDesignProcess = dPackage.GetProcessInstance(reffer_orderDesign.PROCESSINSTANCEID);
                    content.Add(new Content() { title = "订单设计", content = orderDesignProcess.CreatedByUserName + "提交了设计 " + orderDesignProcess.CreatedDateTime.ToString() });
                    step = 2;
                }
                else
                    content.Add(new Content() { title = "订单设计", content = "" });
                WFREFER reffer_produceNotice = bllProduceNotice.GetProcess(mkmOrder.ORDER_ID);
                if (reffer_produceNotice != null)
                {
                    var produceNoticeProcess = dPackage.GetProcessInstance(reffer_produceNotice.PROCESSINSTANCEID);
                    content.Add(new Content() { title = "生产通知", content = produceNoticeProcess.CreatedByUserName + "发行了生产通知单 " + produceNoticeProcess.CreatedDateTime.ToString() });
                    step = 3;
                }
                else
                    content.Add(new Content() { title = "生产通知", content = "" });

                WFREFER reffer_bill = bllBillConfirm.BillConfirmProcess(OrderDetail.P_ID);
                // Declared outside the if block so that the purchasing entry can reuse this
                // instance's Ended user and time.
                ProcessInstanceEntity processinstanceEntity_billConfirm = null;
                if (reffer_bill != null)
                {
                    processinstanceEntity_billConfirm = dPackage.GetProcessInstance(reffer_bill.PROCESSINSTANCEID);
                    content.Add(new Content() { title = "料单确认", content = processinstanceEntity_billConfirm.CreatedByUserName + "提交了产品料单 " + processinstanceEntity_billConfirm.CreatedDateTime.ToString() });
                    step = 4;
                }
                else
                    content.Add(new Content() { title = "料单确认", content = "" });

                var mmsOrders = mmsBllManufacture.GetMmsOrderByOrderDetailID(OrderDetail.P_ID);
                // Of the MMS orders for this detail, the first one whose PARENT_ID equals the
                // detail's P_ID is used.
                MMS_ORDER mmsOrder = mmsOrders.Where(y => y.PARENT_ID == OrderDetail.P_ID).FirstOrDefault();
                if (mmsOrder != null)
                {
                    WFREFER reffer_manufacture = bllManufactureProc.GetManufactrueProcess(mmsOrder.ORDER_ID);
                    if (reffer_manufacture != null)
                    {
                        // The production entry uses this instance's creator and creation time.
                        ProcessInstanceEntity processinstanceEntity_mmsOrder = dPackage.GetProcessInstance(reffer_manufacture.PROCESSINSTANCEID);
                        // Without a bill confirmation the purchase entry is empty.
                        if (processinstanceEntity_billConfirm != null)
                        {
                            content.Add(new Content() { title = "物料采购", content = processinstanceEntity_billConfirm.EndedByUserName + "确认了采购需求 " + processinstanceEntity_billConfirm.EndedDateTime.ToString() });
                            step = 5;
                        }
                        else
                            content.Add(new Content() { title = "物料采购", content = "" });
                        content.Add(new Content() { title = "产品生产", content = processinstanceEntity_mmsOrder.CreatedByUserName + "安排产品生产 " + processinstanceEntity_mmsOrder.CreatedDateTime.ToString() });
                        step = 6;
                    }
                    else
                    {
                        if (processinstanceEntity_billConfirm != null)
                        {
                            content.Add(new Content() { title = "物料采购", content = processinstanceEntity_billConfirm.EndedByUserName + "确认了采购需求 " + processinstanceEntity_billConfirm.EndedDateTime.ToString() });
                            step = 5;
                        }
                        else
                            content.Add(new Content() { title = "物料采购", content = "" });
                        // With an MMS order but no manufacturing workflow, the production entry
                        // stays empty, yet step is still set to 6.
                        content.Add(new Content() { title = "产品生产", content = "" });
                        step = 6;
                    }
                }
                else
                {
                    // Without an MMS order, purchasing and production stay empty and step keeps
                    // its earlier value.
                    content.Add(new Content() { title = "物料采购", content = "" });
                    content.Add(new Content() { title = "产品生产", content = "" });
                }

                List<MKM_DELIVERY_LIST> orderDeliLists = sendInstr.GetDeliveryListByMkmOrderID(mkmOrder.ORDER_ID);
                // Only delivery rows whose ORDER_ID equals this detail's P_ID count for this
                // detail.
                List<MKM_DELIVERY_LIST> deliLists = orderDeliLists.Where(x => x.ORDER_ID == OrderDetail.P_ID).ToList();
                if (deliLists.Count > 0)
                {
                    // When DELIVERY_FLAG is 1, both shipment and completion are filled; for any
                    // other value only shipment is filled and step stops at 7.
                    if (OrderDetail.DELIVERY_FLAG == 1)
                    {
                        // The earliest delivery row gives the shipment entry and the latest gives
                        // the completion entry. For example, rows created on D1 < D2 show D1 with
                        // its creator, then D2 with its creator. A single row fills both entries.
                        var minDate = deliLists.Min(x => x.CREATE_DATE);
                        // If several rows share the earliest date, the first of them in list order
                        // is used.
                        MKM_DELIVERY_LIST deliList1 = deliLists.Where(x => x.CREATE_DATE == minDate).FirstOrDefault();
                        EIP_USERINFO user1 = user.GetUser(deliList1.CREATE_USER);
                        if (user1 != null)
                            content.Add(new Content() { title = "产品发货", content = user1.USER_NAME + "提交了发货指示 " + minDate.ToString() });
                        else
                            content.Add(new Content() { title = "产品发货", content = minDate.ToString() });
                        step = 7;
                        var maxDate = deliLists.Max(x => x.CREATE_DATE);
                        MKM_DELIVERY_LIST deliList2 = deliLists.Where(x => x.CREATE_DATE == maxDate).FirstOrDefault();
                        EIP_USERINFO user2 = user.GetUser(deliList2.CREATE_USER);
                        if (user2 != null)
                            content.Add(new Content() { title = "订单完成", content = user2.USER_NAME + "完成发货 " + maxDate.ToString() });
                        else
                            content.Add(new Content() { title = "订单完成", content = maxDate.ToString() });
                        step = 8;
                    }
                    else
                    {
                        // Shipment is filled from the earliest row as above; completion stays
                        // empty.
                        var minDate = deliLists.Min(x => x.CREATE_DATE);
                        MKM_DELIVERY_LIST deliList1 = deliLists.Where(x => x.CREATE_DATE == minDate).FirstOrDefault();
                        EIP_USERINFO user1 = user.GetUser(deliList1.CREATE_USER);
                        if (user1 != null)
                            content.Add(new Content() { title = "产品发货", content = user1.USER_NAME + "提交了发货指示 " + minDate.ToString() });
                        else
                            content.Add(new Content() { title = "产品发货", content = minDate.ToString() });
                        content.Add(new Content() { title = "订单完成", content = "" });
                        step = 7;
                    }
                }
                else
                {
                    content.Add(new Content() { title = "产品发货", content = "" });
                    content.Add(new Content() { title = "订单完成", content = "" });
                }
            }
            else
            {
                content.Add(new Content() { title = "订单设计", content = "" });
                content.Add(new Content() { title = "生产通知", content = "" });
                content.Add(new Content() { title = "料单确认", content = "" });
                content.Add(new Content() { title = "物料采购", content = "" });
                content.Add(new Content() { title = "产品生产", content = "" });
                // Without a pid, all delivery rows of the order are used with no filter by detail.
                List<MKM_DELIVERY_LIST> deliLists = sendInstr.GetDeliveryListByMkmOrderID(mkmOrder.ORDER_ID);
                if (deliLists.Count > 0)
                {
                    // flag stays 1 only if every accessory has STATUS 1. An empty accessory list
                    // also leaves it at 1, so any delivery then fills completion.
                    int flag = 1;
                    foreach (var val in orderAccessories)
                    {
                        if (val.STATUS != 1)
                        {
                            flag = 0;
                            break;
                        }
                    }
                    if (flag == 1)
                    {
                        var minDate = deliLists.Min(x => x.CREATE_DATE);
                        MKM_DELIVERY_LIST deliList1 = deliLists.Where(x => x.CREATE_DATE == minDate).FirstOrDefault();
                        EIP_USERINFO user1 = user.GetUser(deliList1.CREATE_USER);
                        if (user1 != null)
                            content.Add(new Content() { title = "产品发货", content = user1.USER_NAME + "提交了发货指示 " + minDate.ToString() });
                        else
                            content.Add(new Content() { title = "产品发货", content = minDate.ToString() });
                        step = 7;
                        var maxDate = deliLists.Max(x => x.CREATE_DATE);
                        MKM_DELIVERY_LIST deliList2 = deliLists.Where(x => x.CREATE_DATE == maxDate).FirstOrDefault();
                        EIP_USERINFO user2 = user.GetUser(deliList2.CREATE_USER);
                        if (user2 != null)
                            content.Add(new Content() { title = "订单完成", content = user2.USER_NAME + "完成发货 " + maxDate.ToString() });
                        else
                            content.Add(new Content() { title = "订单完成", content = maxDate.ToString() });
                        step = 8;
                    }
                    else
                    {
                        // At least one accessory has a STATUS other than 1, so only the shipment
                        // entry is filled.
                        var minDate = deliLists.Min(x => x.CREATE_DATE);
                        MKM_DELIVERY_LIST deliList1 = deliLists.Where(x => x.CREATE_DATE == minDate).FirstOrDefault();
                        EIP_USERINFO user1 = user.GetUser(deliList1.CREATE_USER);
                        if (user1 != null)
                            content.Add(new Content() { title = "产品发货", content = user1.USER_NAME + "提交了发货指示 " + minDate.ToString() });
                        else
                            content.Add(new Content() { title = "产品发货", content = minDate.ToString() });
                        content.Add(new Content() { title = "订单完成", content = "" });
                        step = 7;
                    }
                }
                else
                {
                    content.Add(new Content() { title = "产品发货", content = "" });
                    content.Add(new Content() { title = "订单完成", content = "" });
                }
            }
            // A caller has to split on 叒 to separate the JSON list from the step, for example
            // "[…]叒6".
            context.Response.Write(CommonHelper.ObjectToJson(content) + "叒" + step);
        }

        /// <summary>
        /// One item of the serialized list. title names the stage, and content is its text, or
        /// empty when the stage has no record.
        /// </summary>
        public class Content
        {
            public int step { get; set; }
            public string title { get; set; }
            public string content { get; set; }
        }
    }
}
