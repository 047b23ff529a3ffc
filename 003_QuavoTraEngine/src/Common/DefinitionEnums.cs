namespace QuavoTra.Engine.Common
{
    // The member names below are the values the designer writes into the process XML.

    /// <summary>
    /// 活动类型（ActivityType/@type）
    /// </summary>
    public enum ActivityTypeEnum
    {
        StartNode = 1,
        EndNode = 2,
        GatewayNode = 3,
        TaskNode = 4,
        SubProcessNode = 5,
        PluginNode = 6
    }

    /// <summary>
    /// 任务的复杂类型（@complextype）：None 为普通任务，Countersign 为多人会签
    /// </summary>
    public enum ComplexTypeEnum
    {
        None = 0,
        Countersign = 1
    }

    /// <summary>
    /// 会签的办理方式（@mergetype）：依次或同时
    /// </summary>
    public enum MergeTypeEnum
    {
        Sequence = 0,
        Parallel = 1
    }

    /// <summary>
    /// 网关走向（@gatewayDirection）：全部、满足条件的、仅第一条满足条件的
    /// </summary>
    public enum GatewayDirectionEnum
    {
        None = 0,
        And = 1,
        Or = 2,
        XOr = 3
    }

    /// <summary>
    /// 网关拆分/合并（@gatewaySplitJoinType）
    /// </summary>
    public enum GatewaySplitJoinTypeEnum
    {
        None = 0,
        Split = 1,
        Join = 2
    }

    /// <summary>
    /// 转移条件类型（Condition/@type）
    /// </summary>
    public enum ConditionTypeEnum
    {
        Expression = 0
    }

    /// <summary>
    /// 转移的并行选项（GroupBehaviour/@parallelOption）
    /// </summary>
    public enum ParallelOptionEnum
    {
        And = 0,
        Or = 1,
        XOr = 2
    }

    /// <summary>
    /// 转移方向（Transition/@direction）；实例表按数值保存
    /// </summary>
    public enum TransitionTypeEnum
    {
        Forward = 1,
        Backward = 2
    }

    /// <summary>
    /// 活动实现方式（Implement/@type）
    /// </summary>
    public enum ImplementationTypeEnum
    {
        IAssembly = 0
    }
}
