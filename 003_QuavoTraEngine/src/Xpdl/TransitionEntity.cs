/*
 * Plain data classes that hold one transition of a process definition: its id, the ids of its
 * source and target activities, its direction and name, the designer's drawing data, and an
 * optional condition and group behaviour. Nothing here checks that the activity ids exist or that
 * the fields agree with each other.
 */
using System;
using QuavoTra.Engine.Common;

namespace QuavoTra.Engine.Xpdl
{
    /// <summary>
    /// 流程定义中的转移（Transitions/Transition）
    /// </summary>
    public class TransitionEntity
    {
        public Guid TransitionGUID { get; set; }
        /// <summary>
        /// The source and target are held as activity GUIDs, not as object references, so resolving
        /// them needs the activity list of the same process.
        /// </summary>
        public Guid FromActivityGUID { get; set; }
        public Guid ToActivityGUID { get; set; }
        public TransitionTypeEnum DirectionType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 设计器的连线样式
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 设计器的连线折点位置
        /// </summary>
        public string M { get; set; }
        public string marked { get; set; }
        public string alt { get; set; }
        /// <summary>
        /// 转移条件，没有时为 null
        /// </summary>
        public ConditionEntity Condition { get; set; }
        /// <summary>
        /// 分组行为，没有时为 null
        /// </summary>
        public GroupBehaviourEntity GroupBehaviour { get; set; }
    }

    /// <summary>
    /// 转移条件
    /// </summary>
    public class ConditionEntity
    {
        public ConditionTypeEnum ConditionType { get; set; }
        public string ConditionText { get; set; }
    }

    /// <summary>
    /// 转移的分组行为：优先级与并行选项
    /// </summary>
    public class GroupBehaviourEntity
    {
        /// <summary>
        /// Kept as a short, so a priority must fit in -32768..32767.
        /// </summary>
        public short Priority { get; set; }
        public ParallelOptionEnum ParallelOption { get; set; }
    }
}
