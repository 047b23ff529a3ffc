// Stand-in for the host MES site's business layer (CIS.MES.Core), which is not part of this product:
// the look-ups that WFProcessBar calls, reading the host's tables (MES.sql) through the product's
// connection. The four workflow look-ups return the WFREFER link row of the record for their kind of
// process, whose definition the appSetting of that kind names.
using System.Collections.Generic;
using System.Linq;
using CIS.MES.Core.Model;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Utility;
using QuavoTra.Helper;

namespace CIS.MES.Core.Bussiness
{
    public class bllUserManage
    {
        /// <summary>
        /// The user of that USER_ID, null where there is none.
        /// </summary>
        public EIP_USERINFO GetUser(string userID)
        {
            return RepositoryFactory.CreateRepository().Query<EIP_USERINFO>("select * from EIP_USERINFO where USER_ID=" + ConfigHelper.ParameterPrefix + "userID", new { userID = userID }).FirstOrDefault();
        }
    }
}

namespace CIS.MES.Core.Bussiness.MMS
{
    public class bllManufacture
    {
        private string ParameterPrefix = ConfigHelper.ParameterPrefix;

        private List<T> Query<T>(string sql, object param)
        {
            return RepositoryFactory.CreateRepository().Query<T>(sql, param).ToList();
        }

        public MKM_ORDER GetMkmOrder(string orderID)
        {
            return Query<MKM_ORDER>("select * from MKM_ORDER where ORDER_ID=" + ParameterPrefix + "orderID", new { orderID = orderID }).FirstOrDefault();
        }

        public MKM_ORDER_DETAIL GetMkmOrderDetail(string pID)
        {
            return Query<MKM_ORDER_DETAIL>("select * from MKM_ORDER_DETAIL where P_ID=" + ParameterPrefix + "pID", new { pID = pID }).FirstOrDefault();
        }

        /// <summary>
        /// The order's products in the order they were created.
        /// </summary>
        public List<MKM_ORDER_DETAIL> GetMkmOrderDetailByOrder(string orderID)
        {
            return Query<MKM_ORDER_DETAIL>("select * from MKM_ORDER_DETAIL where ORDER_ID=" + ParameterPrefix + "orderID order by CREATE_DATE, P_ID", new { orderID = orderID });
        }

        public List<MKM_ORDER_ACCESSORY> GetMkmOrderAccessoryByOrder(string orderID)
        {
            return Query<MKM_ORDER_ACCESSORY>("select * from MKM_ORDER_ACCESSORY where ORDER_ID=" + ParameterPrefix + "orderID", new { orderID = orderID });
        }

        /// <summary>
        /// Every MMS order made for that product: the product's own (PARENT_ID = its P_ID) and
        /// those below them.
        /// </summary>
        public IEnumerable<MMS_ORDER> GetMmsOrderByOrderDetailID(string pID)
        {
            return Query<MMS_ORDER>("select * from MMS_ORDER where ORDER_DETAIL_ID=" + ParameterPrefix + "pID", new { pID = pID });
        }
    }

    public class bllManufactureProcess
    {
        public WFREFER GetManufactrueProcess(string orderID)
        {
            return new WFREFERMethod().GetProcessByRECORDGUID(orderID, ConfigHelper.GetAppSettingString("ManufactureProcessGUID"));
        }
    }
}

namespace CIS.MES.Core.Bussiness.WFS
{
    public class bllOrderDesignProcess
    {
        public WFREFER GetProcess(string orderID)
        {
            return new WFREFERMethod().GetProcessByRECORDGUID(orderID, ConfigHelper.GetAppSettingString("OrderDesignProcessGUID"));
        }
    }

    public class bllProduceNoticeProcess
    {
        public WFREFER GetProcess(string orderID)
        {
            return new WFREFERMethod().GetProcessByRECORDGUID(orderID, ConfigHelper.GetAppSettingString("ProduceNoticeProcessGUID"));
        }
    }

    public class bllBillConfirmProcess
    {
        public WFREFER BillConfirmProcess(string pID)
        {
            return new WFREFERMethod().GetProcessByRECORDGUID(pID, ConfigHelper.GetAppSettingString("BillConfirmProcessGUID"));
        }
    }
}

namespace CIS.MES.Core.Bussiness.MKM
{
    public class bllProductSendInstruction
    {
        /// <summary>
        /// The delivery instructions of the whole order; each row's ORDER_ID holds the P_ID of the
        /// product delivered.
        /// </summary>
        public List<MKM_DELIVERY_LIST> GetDeliveryListByMkmOrderID(string orderID)
        {
            return RepositoryFactory.CreateRepository().Query<MKM_DELIVERY_LIST>("select * from MKM_DELIVERY_LIST where MKM_ORDER_ID=" + ConfigHelper.ParameterPrefix + "orderID", new { orderID = orderID }).ToList();
        }
    }
}
