/*
 * Describes one activity offered as a next step: its ID, name and type, plus the role IDs and
 * users allowed to perform it.
 */
using System;
using System.Collections.Generic;

namespace QuavoTra.Engine.Common
{
    /// <summary>
    /// 下一步可选的活动节点，及其角色和用户
    /// </summary>
    public class NodeView
    {
        public Guid ID { get; set; }
        public string Text { get; set; }
        public ActivityTypeEnum ActivityType { get; set; }
        public IList<string> Roles { get; set; }
        public PerformerList Users { get; set; }
    }
}
