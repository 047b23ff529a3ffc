// Stand-in for the host MES site's business layer (CIS.MES.Core), which is not part of this product:
// the rows of its orders, order details, accessories, MMS orders, deliveries and users that
// WFProcessBar reads, each holding only the columns read there (tables in MES.sql).
using System;

namespace CIS.MES.Core.Model
{
    /// <summary>
    /// 销售订单
    /// </summary>
    public class MKM_ORDER
    {
        public string ORDER_ID { get; set; }
        public string BATCH_CODE { get; set; }
        public string CUSTOMER { get; set; }
        public string PROJECT_NAME { get; set; }
        public string CREATE_USER { get; set; }
        public DateTime? CREATE_DATE { get; set; }
    }

    /// <summary>
    /// 订单产品明细
    /// </summary>
    public class MKM_ORDER_DETAIL
    {
        public string P_ID { get; set; }
        public string MATERIAL_ID { get; set; }
        public string MATERIAL_NAME { get; set; }
        public string MATERIAL_DSCR { get; set; }
        public decimal? MATERIAL_NUM { get; set; }
        public DateTime? CREATE_DATE { get; set; }
        public string REMARK { get; set; }
        public decimal? DELIVERY_FLAG { get; set; }
    }

    /// <summary>
    /// 订单备品配件
    /// </summary>
    public class MKM_ORDER_ACCESSORY
    {
        public string MATERIAL_NAME { get; set; }
        public decimal? MATERIAL_NUM { get; set; }
        public string SPEC_DSCR { get; set; }
        public decimal? STATUS { get; set; }
    }

    /// <summary>
    /// 生产订单
    /// </summary>
    public class MMS_ORDER
    {
        public string ORDER_ID { get; set; }
        public string PARENT_ID { get; set; }
    }

    /// <summary>
    /// 发货指示
    /// </summary>
    public class MKM_DELIVERY_LIST
    {
        public string ORDER_ID { get; set; }
        public DateTime? CREATE_DATE { get; set; }
        public string CREATE_USER { get; set; }
    }

    /// <summary>
    /// 用户
    /// </summary>
    public class EIP_USERINFO
    {
        public string USER_NAME { get; set; }
    }
}
