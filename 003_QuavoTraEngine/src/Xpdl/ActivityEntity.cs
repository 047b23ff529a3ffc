/*
 * Plain holders that ProcessModel fills from one Activity node of a process definition.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuavoTra.Engine.Common;

namespace QuavoTra.Engine.Xpdl
{
    /// <summary>
    /// 流程定义中的活动（Activities/Activity）
    /// </summary>
    public class ActivityEntity
    {
        public Guid ActivityGUID { get; set; }
        /// <summary>
        /// Set from the ProcessModel that read the node, not from the XML.
        /// </summary>
        public Guid ProcessGUID { get; set; }
        public string ActivityName { get; set; }
        /// <summary>
        /// 活动的表单：表单ID，或 "表单ID#地址"
        /// </summary>
        public string open { get; set; }
        /// <summary>
        /// An absent or unparsable type attribute leaves default(ActivityTypeEnum).
        /// </summary>
        public ActivityTypeEnum ActivityType { get; set; }
        public ActivityTypeDetail ActivityTypeDetail { get; set; }
        /// <summary>
        /// 活动的实现（Implement/Content），没有时为 null
        /// </summary>
        public TaskImplementDetail TaskImplementDetail { get; set; }
        /// <summary>
        /// 按钮权限，没有定义时全部为 0
        /// </summary>
        public ButtonControl BC { get; set; }
        /// <summary>
        /// 执行角色的ID（Performers/Performer/@roleid）
        /// </summary>
        public IList<string> Roles { get; set; }
        /// <summary>
        /// 指定的执行用户（Users/User）
        /// </summary>
        public PerformerList Users { get; set; }
        /// <summary>
        /// Both gateway types fall back to None when the attribute is absent or unparsable.
        /// </summary>
        public GatewaySplitJoinTypeEnum GatewaySplitJoinType { get; set; }
        public GatewayDirectionEnum GatewayDirectionType { get; set; }
        /// <summary>
        /// 设计器中的位置（Location 节点）
        /// </summary>
        public XmlNode LocationNode { get; set; }
    }

    /// <summary>
    /// 活动类型的细节（ActivityType 的 complextype、mergetype、completeorder）
    /// </summary>
    public class ActivityTypeDetail
    {
        /// <summary>
        /// ComplexType falls back to None, and MergeType to its default, when the attribute cannot
        /// be parsed.
        /// </summary>
        public ComplexTypeEnum ComplexType { get; set; }
        public MergeTypeEnum MergeType { get; set; }
        /// <summary>
        /// 会签完成比例，未设置时为 null
        /// </summary>
        public float? CompleteOrder { get; set; }
    }

    /// <summary>
    /// 活动的实现：程序集、接口、类及各事件方法的名称
    /// </summary>
    public class TaskImplementDetail
    {
        /// <summary>
        /// PluginNode passes Assembly to Assembly.Load and ModelClass to GetType. Assembly is
        /// therefore an assembly name, ModelClass a type name that includes its namespace, and
        /// Method the name of the public method that is called.
        /// </summary>
        public string Assembly { get; set; }
        public string Interface { get; set; }
        public string ModelClass { get; set; }
        public string Method { get; set; }
        public string MethodAfter { get; set; }
        public string MethodBack { get; set; }
        public string MethodBackAfter { get; set; }
        public string methodcondition { get; set; }
    }
}
