using QuavoTra.Engine.Business.Entity;
using DapperExtensions;

namespace QuavoTra.Helper
{
    /// <summary>
    /// 流程节点与业务状态对应表
    /// </summary>
    [Table("WFACTIVITYSTATUS")]
    public class WFACTIVITYSTATUS
    {
        #region 属性
        #region ACTIVITYGUID
        /// <summary>
        /// 节点模型ID
        /// </summary>
        [IsKey]
        public string ACTIVITYGUID { get; set; }
        #endregion

        #region STATUS
        /// <summary>
        /// 业务状态
        /// </summary>
        public string STATUS { get; set; }
        #endregion

        #region PROCESSGUID
        /// <summary>
        /// 流程模型ID
        /// </summary>
        public string PROCESSGUID { get; set; }
        #endregion

        #region CONDITIONS
        /// <summary>
        /// 条件
        /// </summary>
        public string CONDITIONS { get; set; }
        #endregion
        #endregion
    }
}
