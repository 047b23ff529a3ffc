/*
 * Reads a process definition from its XML file and turns the Activity and Transition nodes into
 * ActivityEntity and TransitionEntity objects. Definition loads the document once per ProcessGUID
 * into a static cache shared by all instances; when no entity was given, it first looks up the
 * WfProcess row. Every list and lookup converts the nodes anew, so callers get fresh objects each
 * time. RemoveProcessDefinition drops the cached document, and the next access reads the file
 * again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Utility;

namespace QuavoTra.Engine.Xpdl
{
    /// <summary>
    /// 一个流程的定义，读自设计器保存的 XML 文件；读过的定义按 ProcessGUID 缓存
    /// </summary>
    public class ProcessModel
    {
        /// <summary>
        /// Every node path is taken below this root, so a document with another root gives empty
        /// lists rather than an error.
        /// </summary>
        private const string ProcessPath = "Package/WorkflowProcess/Process";
        /// <summary>
        /// Static and guarded by locking on itself; entries stay until RemoveProcessDefinition
        /// removes them.
        /// </summary>
        private static readonly Dictionary<Guid, XmlDocument> _definitions = new Dictionary<Guid, XmlDocument>();

        private readonly Guid _processGUID;
        /// <summary>
        /// Looked up from WfProcess only on a cache miss when the constructor got no entity, then
        /// kept for the life of this model.
        /// </summary>
        private ProcessEntity _entity;

        public ProcessModel(Guid processGUID)
        {
            _processGUID = processGUID;
        }

        public ProcessModel(ProcessEntity entity)
        {
            // A given entity saves the database lookup, but its file is read only if the GUID is
            // not cached yet.
            _entity = entity;
            _processGUID = entity.ProcessGUID;
        }

        /// <summary>
        /// 流程的定义文档：缓存中的，或从定义文件读入并缓存
        /// </summary>
        private XmlDocument Definition
        {
            get
            {
                // The lock is held across the database read and the file load, so while one
                // definition loads, callers for every other process wait too.
                lock (_definitions)
                {
                    XmlDocument doc;
                    if (!_definitions.TryGetValue(_processGUID, out doc))
                    {
                        if (_entity == null)
                        {
                            _entity = new ProcessManager().GetById(_processGUID);
                            if (_entity == null)
                                throw new ApplicationException("流程定义不存在：" + _processGUID);
                        }
                        // Example: BaseDirectory "D:\site\", WorkflowFileServer "Flows",
                        // XmlFilePath "hr" and XmlFileName "leave.xml" give
                        // "D:\site\Flows\hr\leave.xml".
                        string path = AppDomain.CurrentDomain.BaseDirectory + ConfigHelper.GetAppSettingString("WorkflowFileServer") + "\\" + _entity.XmlFilePath + "\\" + _entity.XmlFileName;
                        doc = new XmlDocument();
                        // With no resolver set, Load fetches no external DTD or entity that the
                        // file refers to.
                        doc.XmlResolver = null;
                        doc.Load(path);
                        // Cached only after a successful load. A failed Load leaves no entry, so
                        // the next access tries the file again.
                        _definitions[_processGUID] = doc;
                    }
                    return doc;
                }
            }
        }

        /// <summary>
        /// 删除缓存的流程定义（定义文件改写之后）
        /// </summary>
        public void RemoveProcessDefinition()
        {
            lock (_definitions)
            {
                // The model keeps its _entity, so the reload uses the same XmlFilePath and
                // XmlFileName as before.
                _definitions.Remove(_processGUID);
            }
        }

        public ActivityEntity GetStartActivity()
        {
            // The first start node in document order, or null when the definition has none.
            return GetActivityList().FirstOrDefault(a => a.ActivityType == ActivityTypeEnum.StartNode);
        }

        public ActivityEntity GetEndActivity()
        {
            return GetActivityList().FirstOrDefault(a => a.ActivityType == ActivityTypeEnum.EndNode);
        }

        /// <summary>
        /// 指定的活动，没有时为 null
        /// </summary>
        public ActivityEntity GetActivity(Guid activityGUID)
        {
            XmlNode node = GetXmlActivityNodeFromXmlFile(activityGUID);
            return node == null ? null : ConvertXmlActivityNodeToActivityEntity(node);
        }

        public List<ActivityEntity> GetActivityList()
        {
            return GetActivityList(Definition);
        }

        public List<ActivityEntity> GetActivityList(XmlDocument xmlDoc)
        {
            // Works on any given document, but the activities still get this model's ProcessGUID.
            return Nodes(xmlDoc, "Activities/Activity").Select(ConvertXmlActivityNodeToActivityEntity).ToList();
        }

        /// <summary>
        /// 流程定义中的全部转移
        /// </summary>
        public List<TransitionEntity> GetTransitionList()
        {
            return GetTransitionEntity(Definition);
        }

        public List<TransitionEntity> GetTransitionEntity(XmlDocument xmlDoc)
        {
            return Nodes(xmlDoc, "Transitions/Transition").Select(ConvertXmlTransitionNodeToTransitionEntity).ToList();
        }

        /// <summary>
        /// 流程定义中指定活动的 Activity 节点，没有时为 null
        /// </summary>
        public XmlNode GetXmlActivityNodeFromXmlFile(Guid activityGUID)
        {
            // Parses the id of each node in turn until one matches. An id that is not a GUID makes
            // Guid.Parse throw before any later node is reached.
            return Nodes(Definition, "Activities/Activity").FirstOrDefault(n => Guid.Parse(XMLHelper.GetXmlAttribute(n, "id")) == activityGUID);
        }

        private static IEnumerable<XmlNode> Nodes(XmlDocument xmlDoc, string path)
        {
            return xmlDoc.SelectNodes(ProcessPath + "/" + path).Cast<XmlNode>();
        }

        private static T ParseEnum<T>(XmlNode node, string attributeName, T defaultValue) where T : struct
        {
            T value;
            // Enum.TryParse accepts names and numbers: "StartNode" gives that member, and "3"
            // gives the value 3 whether or not it is defined. A missing or misspelled value gives
            // defaultValue, and matching is case-sensitive.
            return Enum.TryParse(XMLHelper.GetXmlAttribute(node, attributeName), out value) ? value : defaultValue;
        }

        private static int ParseInt(XmlNode node, string attributeName)
        {
            int value;
            // Example: "1" gives 1; a missing or non-numeric attribute gives 0.
            return int.TryParse(XMLHelper.GetXmlAttribute(node, attributeName), out value) ? value : 0;
        }

        private ActivityEntity ConvertXmlActivityNodeToActivityEntity(XmlNode node)
        {
            XmlNode typeNode = node.SelectSingleNode("ActivityType");
            XmlNode content = node.SelectSingleNode("Implement/Content");
            XmlNode control = node.SelectSingleNode("Button/Control");
            // CompleteOrder is parsed with the invariant culture, so "0.5" reads as 0.5 whatever
            // the server's culture; an absent or unparsable value stays null.
            float completeOrder;

            var activity = new ActivityEntity();
            activity.ActivityGUID = Guid.Parse(XMLHelper.GetXmlAttribute(node, "id"));
            activity.ProcessGUID = _processGUID;
            activity.ActivityName = XMLHelper.GetXmlAttribute(node, "name");
            activity.open = XMLHelper.GetXmlAttribute(node, "open");
            activity.ActivityType = ParseEnum(typeNode, "type", default(ActivityTypeEnum));
            activity.ActivityTypeDetail = new ActivityTypeDetail
            {
                ComplexType = ParseEnum(typeNode, "complextype", ComplexTypeEnum.None),
                MergeType = ParseEnum(typeNode, "mergetype", default(MergeTypeEnum)),
                CompleteOrder = float.TryParse(XMLHelper.GetXmlAttribute(typeNode, "completeorder"), NumberStyles.Float, CultureInfo.InvariantCulture, out completeOrder) ? completeOrder : (float?)null
            };
            activity.GatewaySplitJoinType = ParseEnum(typeNode, "gatewaySplitJoinType", GatewaySplitJoinTypeEnum.None);
            activity.GatewayDirectionType = ParseEnum(typeNode, "gatewayDirection", GatewayDirectionEnum.None);
            if (content != null)
            {
                activity.TaskImplementDetail = new TaskImplementDetail
                {
                    Assembly = XMLHelper.GetXmlAttribute(content, "assembly"),
                    Interface = XMLHelper.GetXmlAttribute(content, "interface"),
                    ModelClass = XMLHelper.GetXmlAttribute(content, "modelclass"),
                    Method = XMLHelper.GetXmlAttribute(content, "method"),
                    MethodAfter = XMLHelper.GetXmlAttribute(content, "methodafter"),
                    MethodBack = XMLHelper.GetXmlAttribute(content, "methodback"),
                    MethodBackAfter = XMLHelper.GetXmlAttribute(content, "methodbackafter"),
                    methodcondition = XMLHelper.GetXmlAttribute(content, "methodcondition")
                };
            }
            activity.BC = new ButtonControl
            {
                Run = ParseInt(control, "Run"),
                RunStratight = ParseInt(control, "RunStratight"),
                Withdraw = ParseInt(control, "Withdraw"),
                SentBack = ParseInt(control, "SentBack"),
                Reverse = ParseInt(control, "Reverse"),
                Entrust = ParseInt(control, "Entrust")
            };
            // One role ID per Performer node, in document order.
            activity.Roles = node.SelectNodes("Performers/Performer").Cast<XmlNode>().Select(n => XMLHelper.GetXmlAttribute(n, "roleid")).ToList();
            // int.Parse throws FormatException for a User node whose userid is not a number, so
            // one bad user stops the whole conversion.
            activity.Users = new PerformerList();
            // A step's own users hold no role: "", as the user directories give a person without one.
            activity.Users.AddRange(node.SelectNodes("Users/User").Cast<XmlNode>().Select(n => new Performer(int.Parse(XMLHelper.GetXmlAttribute(n, "userid")), XMLHelper.GetXmlAttribute(n, "username"), "", "")));
            // The Location node remains part of the cached document, so any change to it changes
            // the definition that every ProcessModel of this GUID sees.
            activity.LocationNode = node.SelectSingleNode("Location");
            return activity;
        }

        private static TransitionEntity ConvertXmlTransitionNodeToTransitionEntity(XmlNode node)
        {
            XmlNode condition = node.SelectSingleNode("Condition");
            XmlNode group = node.SelectSingleNode("GroupBehaviour");
            short priority;

            var transition = new TransitionEntity();
            // The id, from and to attributes must be GUIDs, or Guid.Parse throws.
            transition.TransitionGUID = Guid.Parse(XMLHelper.GetXmlAttribute(node, "id"));
            transition.FromActivityGUID = Guid.Parse(XMLHelper.GetXmlAttribute(node, "from"));
            transition.ToActivityGUID = Guid.Parse(XMLHelper.GetXmlAttribute(node, "to"));
            // A missing or unparsable direction counts as Forward.
            transition.DirectionType = ParseEnum(node, "direction", TransitionTypeEnum.Forward);
            transition.Name = XMLHelper.GetXmlAttribute(node, "name");
            transition.type = XMLHelper.GetXmlAttribute(node, "type");
            transition.M = XMLHelper.GetXmlAttribute(node, "M");
            transition.marked = XMLHelper.GetXmlAttribute(node, "marked");
            transition.alt = XMLHelper.GetXmlAttribute(node, "alt");
            // Condition stays null without a Condition node; a Condition node without
            // ConditionText gets an empty text.
            if (condition != null)
            {
                XmlNode text = condition.SelectSingleNode("ConditionText");
                transition.Condition = new ConditionEntity
                {
                    ConditionType = ParseEnum(condition, "type", default(ConditionTypeEnum)),
                    ConditionText = text == null ? "" : text.InnerText
                };
            }
            // GroupBehaviour stays null without its node. A priority of "2" gives 2, and a missing
            // or non-numeric priority gives 0.
            if (group != null)
            {
                transition.GroupBehaviour = new GroupBehaviourEntity
                {
                    Priority = short.TryParse(XMLHelper.GetXmlAttribute(group, "priority"), out priority) ? priority : (short)0,
                    ParallelOption = ParseEnum(group, "parallelOption", default(ParallelOptionEnum))
                };
            }
            return transition;
        }
    }
}
