namespace QuavoTra.Helper
{
    /// <summary>
    /// 使用树设置下一步处理人时的方式
    /// </summary>
    public enum NextStepEnum:int
    {
        /// <summary>
        /// 树状选人
        /// </summary>
        TreeType = 1,
        /// <summary>
        /// 直选按钮选人
        /// </summary>
        ButtonStraightType = 2,
        /// <summary>
        /// 混合类型，树状选人和直选按钮选人都有
        /// </summary>
        MixType = 3,
        /// <summary>
        /// 直选第一个节点的第一个用户
        /// </summary>
        ButtonStraightTypeFirstUser = 4
    }
}
