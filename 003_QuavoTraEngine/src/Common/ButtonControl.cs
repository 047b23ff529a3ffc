namespace QuavoTra.Engine.Common
{
    /// <summary>
    /// 活动的按钮权限（流程定义 Button/Control），1 为可用，0 为不可用
    /// </summary>
    public class ButtonControl
    {
        /// <summary>
        /// 提交
        /// </summary>
        public int Run { get; set; }
        /// <summary>
        /// 直接送出
        /// </summary>
        public int RunStratight { get; set; }
        /// <summary>
        /// 撤回
        /// </summary>
        public int Withdraw { get; set; }
        /// <summary>
        /// 退回
        /// </summary>
        public int SentBack { get; set; }
        /// <summary>
        /// 返签
        /// </summary>
        public int Reverse { get; set; }
        /// <summary>
        /// 委托
        /// </summary>
        public int Entrust { get; set; }
    }
}
