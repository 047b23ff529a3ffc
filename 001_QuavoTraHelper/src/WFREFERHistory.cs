using System;
using QuavoTra.Engine.Business.Entity;
using DapperExtensions;

namespace QuavoTra.Helper
{
    /// <summary>
    /// 流程单历史表
    /// </summary>
    [Table("WFREFER_History")]
    public class WFREFERHistory
    {
        #region 属性
        #region RECORDGUID
        /// <summary>
        ///  唯一记录ID
        /// </summary>
        public string RECORDGUID { get; set; }
        #endregion

        #region APPINSTANCEID
        /// <summary>
        /// 父实例ID
        /// </summary>
        public int APPINSTANCEID { get; set; }
        #endregion

        #region PROCESSGUID
        /// <summary>
        /// 流程模型ID
        /// </summary>
        public string PROCESSGUID { get; set; }
        #endregion

        #region PROCESSINSTANCEID
        /// <summary>
        /// 流程实例ID
        /// </summary>
        [IsKey]
        public int PROCESSINSTANCEID { get; set; }
        #endregion

        #region ACTIVITYGUID
        /// <summary>
        /// 节点模型ID
        /// </summary>
        public string ACTIVITYGUID { get; set; }
        #endregion

        #region ACTIVITYINSTANCEID
        /// <summary>
        /// 节点实例ID
        /// </summary>
        public string ACTIVITYINSTANCEID { get; set; }
        #endregion

        #region ACTIVITYNAME
        /// <summary>
        /// 节点名称
        /// </summary>
        public string ACTIVITYNAME { get; set; }
        #endregion

        #region STATUS
        /// <summary>
        /// 工作状态
        /// </summary>
        public string STATUS { get; set; }
        #endregion

        #region PARENT_PROCESSINSTANCEID
        /// <summary>
        /// 父流程实例ID
        /// </summary>
        [IsNoUpdate]
        public int? PARENT_PROCESSINSTANCEID { get; set; }
        #endregion

        #region UPDATETIME
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UPDATETIME { get; set; }
        #endregion

        #region CREATEDBYUSERID
        /// <summary>
        /// 提交人账号
        /// </summary>
        public string CREATEDBYUSERID { get; set; }
        #endregion

        #region CREATEDBYUSERNAME
        /// <summary>
        /// 提交人
        /// </summary>
        public string CREATEDBYUSERNAME { get; set; }
        #endregion

        #region CREATEDDATETIME
        /// <summary>
        /// 提交时间
        /// </summary>
        public string CREATEDDATETIME { get; set; }
        #endregion

        #region ASSIGNEDTOUSERS
        /// <summary>
        /// 分配人账号
        /// </summary>
        public string ASSIGNEDTOUSERS { get; set; }
        #endregion

        #region BACKWARDTYPE
        /// <summary>
        /// 退回类型
        /// </summary>
        public string BACKWARDTYPE { get; set; }
        #endregion

        #region BACKSRCACTIVITYINSTANCEID
        /// <summary>
        /// 退回节点ID
        /// </summary>
        public string BACKSRCACTIVITYINSTANCEID { get; set; }
        #endregion

        #region PROCESSSTATE
        /// <summary>
        /// 流程状态
        /// </summary>
        public int PROCESSSTATE { get; set; }
        #endregion
        #endregion
    }
}
