/*
 * Renders a read-only view of a running workflow instance. Page_Load resolves a task view from the
 * TaskID query value. It then loads every transition instance of that process instance into
 * ALLTransitionList before calling XMLTOJSON, because the lines section of the output filters that
 * list. XMLTOJSON reads the process's XPDL file and emits a JavaScript object literal (unquoted
 * keys, single-quoted strings) with initNum, title, nodes, lines and an empty areas map.
 * Transitions already taken are marked and relabelled with how often they were submitted or sent
 * back. The remaining labels list each open or running activity as "#"-separated text.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Utility;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Helper;
using static QuavoTra.Helper.FormHelper;
using QuavoTra.Message;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;

namespace QuavoTra.Web.WFDesign.Design
{
    public partial class ViewFlow : System.Web.UI.Page
    {
        /// <summary>
        /// Null until Page_Load fills it; XMLTOJSON's lines loop calls Where on it, so it must be
        /// set first.
        /// </summary>
        private List<TransitionInstanceEntity> ALLTransitionList = null;
        private FlowHelper mesflow = new FlowHelper();
        public string JSONDATA = "{}";

        /// <summary>
        /// Escapes quotes, backslashes and control characters so free text can sit inside the
        /// single-quoted literals written below.
        /// </summary>
        private static string Js(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value);
        }

        public string XMLTOJSON(string ProcessGUID)
        {
            ProcessManager pm = new ProcessManager();
            ProcessEntity pe = pm.GetById(Guid.Parse(ProcessGUID));

            string baseFilesPath = ConfigHelper.GetAppSettingString("WorkflowFileServer");
            // The path is the application base directory, then the configured WorkflowFileServer
            // folder, then the process's XmlFilePath and XmlFileName, joined with backslashes.
            string FilePath = AppDomain.CurrentDomain.BaseDirectory + baseFilesPath + "\\" + pe.XmlFilePath + "\\" + pe.XmlFileName;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(FilePath);

            StringBuilder sb = new StringBuilder();
            // A missing process node gives "0"; a node without an initNum attribute yields null,
            // which the next line also turns into "0". The value is emitted unquoted, so it
            // appears as a number.
            string initNum = XMLHelper.GetXmlNodeByXpath(xmlDoc, XPDLDefinition.StrXmlWorkflowProcessPath) == null ? "0" : XMLHelper.GetXmlAttribute(XMLHelper.GetXmlNodeByXpath(xmlDoc, XPDLDefinition.StrXmlWorkflowProcessPath), "initNum");
            string initNumString = initNum == null ? "0" : initNum;
            sb.Append("{initNum:" + initNumString + ",title:'" + Js(pe.ProcessName) + "',nodes:{");

            ProcessModel pmodel = new ProcessModel(pe);
            List<ActivityEntity> AcList = pmodel.GetActivityList(xmlDoc);
            int AcNum = 0;
            foreach (ActivityEntity ae in AcList)
            {
                // AcNum counts activities so the last one closes with "}" and earlier ones with
                // "},", giving no trailing comma; with three activities the endings are "},",
                // "},", "}".
                AcNum++;
                sb.Append("'" + ae.ActivityGUID.ToString() + "':");
                sb.Append("{");
                sb.Append("name:'" + Js(ae.ActivityName) + "',id:'" + ae.ActivityGUID.ToString() + "',open:'" + Js(ae.open) + "'");
                XmlNode LocationNode = ae.LocationNode;
                // Position and size are written only when the activity has a location node; each
                // attribute value is appended raw, as a number.
                if (LocationNode != null)
                {
                    sb.Append(",left:" + XMLHelper.GetXmlAttribute(LocationNode, "left"));
                    sb.Append(",top:" + XMLHelper.GetXmlAttribute(LocationNode, "top"));
                    sb.Append(",width:" + XMLHelper.GetXmlAttribute(LocationNode, "width"));
                    sb.Append(",height:" + XMLHelper.GetXmlAttribute(LocationNode, "height"));
                }
                sb.Append(",");
                //写入活动的类型
                switch (ae.ActivityType)
                {
                    case ActivityTypeEnum.StartNode: sb.Append("type:'start round'"); break;
                    case ActivityTypeEnum.EndNode: sb.Append("type:'end'"); break;
                    case ActivityTypeEnum.TaskNode:
                        {
                            // Any complex type other than None turns a task into a 'chat' node
                            // carrying its merge type and optional completion order; otherwise it
                            // is a plain 'task'.
                            if (ae.ActivityTypeDetail.ComplexType != ComplexTypeEnum.None)
                            {
                                sb.Append("type:'chat',ComplexTypeEnum:'" + ae.ActivityTypeDetail.ComplexType.ToString() + "'");
                                sb.Append(",MergeTypeEnum:'" + ae.ActivityTypeDetail.MergeType.ToString() + "'");
                                if (ae.ActivityTypeDetail.CompleteOrder != null)
                                {
                                    sb.Append(",completeorder:'" + ae.ActivityTypeDetail.CompleteOrder.ToString() + "'");
                                }
                            }
                            else
                            {
                                sb.Append("type:'task'");
                            }
                            if (ae.TaskImplementDetail != null)
                            {
                                sb.Append(",assembly:'" + Js(ae.TaskImplementDetail.Assembly) + "'");
                                sb.Append(",Ainterface:'" + Js(ae.TaskImplementDetail.Interface) + "'");
                                sb.Append(",modelclass:'" + Js(ae.TaskImplementDetail.ModelClass) + "'");
                                sb.Append(",method:'" + Js(ae.TaskImplementDetail.Method) + "'");
                                sb.Append(",methodafter:'" + Js(ae.TaskImplementDetail.MethodAfter) + "'");
                                sb.Append(",methodback:'" + Js(ae.TaskImplementDetail.MethodBack) + "'");
                                sb.Append(",methodbackafter:'" + Js(ae.TaskImplementDetail.MethodBackAfter) + "'");
                                sb.Append(",methodcondition:'" + Js(ae.TaskImplementDetail.methodcondition) + "'");
                            }

                            //写入活动的按钮和角色
                            ButtonControl bc = ae.BC;
                            // Button flags are wrapped in a one-element array and written only
                            // when the activity has a button control.
                            if (bc != null)
                            {
                                sb.Append(",Buttons:[{Run:'" + bc.Run.ToString() + "',RunStratight:'" + bc.RunStratight.ToString() + "',Withdraw:'" + bc.Withdraw.ToString() + "',SentBack:'" + bc.SentBack.ToString() + "',Reverse:'" + bc.Reverse.ToString() + "',Entrust:'" + bc.Entrust.ToString() + "'}]");
                            }

                            IList<String> RoleList = ae.Roles;
                            sb.Append(",Roles:[");
                            // Roles and users use the same counter trick as the outer loop; an
                            // empty list still emits "Roles:[]" or "Users:[]".
                            int i = 0;
                            foreach (string role in RoleList)
                            {
                                i++;
                                sb.Append("{roleid:'" + Js(role) + "'");
                                if (i < RoleList.Count) sb.Append("},"); else sb.Append("}");
                            }
                            sb.Append("]");

                            PerformerList UserList = ae.Users;
                            sb.Append(",Users:[");
                            int J = 0;
                            foreach (Performer User in UserList)
                            {
                                J++;
                                sb.Append("{userid:'" + Js(User.UserID.ToString()) + "',username:'" + Js(User.UserName) + "'");
                                if (J < UserList.Count) sb.Append("},"); else sb.Append("}");
                            }
                            sb.Append("]");
                        }
                        break;
                    case ActivityTypeEnum.SubProcessNode:
                        // The subprocess id is read from the raw XML ActivityType element's subid
                        // attribute rather than from the entity.
                        XmlNode ActivityNode = pmodel.GetXmlActivityNodeFromXmlFile(ae.ActivityGUID);
                        string activitysubids = XMLHelper.GetXmlAttribute(ActivityNode.SelectSingleNode("ActivityType"), "subid");
                        sb.Append("type:'complex mix',subid:'" + Js(activitysubids) + "'");
                        break;

                    // Split gateways become 'fork' and every other split/join type becomes 'join';
                    // the direction enum is written alongside.
                    case ActivityTypeEnum.GatewayNode: sb.Append("type:'" + (ae.GatewaySplitJoinType == GatewaySplitJoinTypeEnum.Split ? "fork" : "join") + "'"); sb.Append(",GatewayDirectionEnum:'" + ae.GatewayDirectionType.ToString() + "'"); break;
                    // Plugin nodes carry the same implementation fields as tasks but no buttons,
                    // roles or users.
                    case ActivityTypeEnum.PluginNode: 
                        {
                            sb.Append("type:'node'");
                            if (ae.TaskImplementDetail != null)
                            {
                                sb.Append(",assembly:'" + Js(ae.TaskImplementDetail.Assembly) + "'");
                                sb.Append(",Ainterface:'" + Js(ae.TaskImplementDetail.Interface) + "'");
                                sb.Append(",modelclass:'" + Js(ae.TaskImplementDetail.ModelClass) + "'");
                                sb.Append(",method:'" + Js(ae.TaskImplementDetail.Method) + "'");
                                sb.Append(",methodafter:'" + Js(ae.TaskImplementDetail.MethodAfter) + "'");
                                sb.Append(",methodback:'" + Js(ae.TaskImplementDetail.MethodBack) + "'");
                                sb.Append(",methodbackafter:'" + Js(ae.TaskImplementDetail.MethodBackAfter) + "'");
                                sb.Append(",methodcondition:'" + Js(ae.TaskImplementDetail.methodcondition) + "'");
                            }
                        }
                        break;
                }
                if (AcNum < AcList.Count) sb.Append("},"); else sb.Append("}");
            }
            // Closes the nodes map; the comma leads into the lines map.
            sb.Append("},");

            List<TransitionEntity> TransitionList = pmodel.GetTransitionEntity(xmlDoc);

            sb.Append("lines:{");
            int TNum = 0;
            foreach (TransitionEntity ac in TransitionList)
            {
                TNum++;
                sb.Append("'" + ac.TransitionGUID.ToString() + "':");
                sb.Append("{");
                // Forward instances match this transition's exact from/to pair and exclude
                // backward ones.
                List<TransitionInstanceEntity> ForwardTransition = ALLTransitionList.Where(jk => jk.TransitionType != (int)TransitionTypeEnum.Backward && jk.FromActivityGUID == ac.FromActivityGUID && jk.ToActivityGUID == ac.ToActivityGUID).ToList();
                // Backward instances match the reverse pair, since a sendback runs from this
                // transition's target to its source.
                List<TransitionInstanceEntity> BackTransition = ALLTransitionList.Where(jk => jk.TransitionType == (int)TransitionTypeEnum.Backward && jk.FromActivityGUID == ac.ToActivityGUID && jk.ToActivityGUID == ac.FromActivityGUID).ToList();
                if (BackTransition.Count==0)
                {
                    // When no exact reverse pair exists, any backward instance landing on this
                    // transition's source with FlyingType 0 is counted instead.
                    BackTransition = ALLTransitionList.Where(jk => jk.TransitionType == (int)TransitionTypeEnum.Backward && jk.ToActivityGUID == ac.FromActivityGUID && jk.FlyingType == 0).ToList();
                }
                
                TransitionInstanceEntity ForwardTransit = ForwardTransition.FirstOrDefault();
                TransitionInstanceEntity BackTransit = BackTransition.FirstOrDefault();
                string name = ac.Name;
                string marked = "false";
                // Only transitions with a forward instance get marked. For example, two matching
                // backward instances and one forward instance append the submitted/returned text
                // followed by "2". A forward-only transition with three instances appends the
                // submitted text followed by "3".
                if (ForwardTransit != null && BackTransit != null)
                {
                    if (BackTransition.Count() > 1)
                        name += "已提交<->被退回" + BackTransition.Count().ToString() + "次";
                    else
                        name += "已提交<->被退回";
                    marked = "true";
                }
                else if (ForwardTransit != null && BackTransit == null)
                {
                    if (ForwardTransition.Count() > 1)
                        name += "已提交" + ForwardTransition.Count().ToString() + "次";
                    else
                        name += "已提交";
                    marked = "true";
                }

                // marked is emitted as a bare true/false literal and M is emitted unquoted.
                sb.Append("from:'" + ac.FromActivityGUID.ToString() + "',to:'" + ac.ToActivityGUID.ToString() + "',TransitionType:'" + ac.DirectionType.ToString() + "',name:'" + Js(name) + "',id:'" + ac.TransitionGUID.ToString() + "',type:'" + Js(ac.type) + "',M:" + ac.M + ",marked:" + marked + ",alt:'" + Js(ac.alt) + "'");
                if (ac.Condition != null)
                {
                    // Newlines are stripped from the condition text before encoding so the value
                    // stays on one line.
                    sb.Append(",conditiontype:'" + ac.Condition.ConditionType.ToString() + "',conditiontext:'" + Js(Regex.Replace(ac.Condition.ConditionText, "[\\n\\r]", "")) + "'");
                }
                if (ac.GroupBehaviour != null)
                {
                    sb.Append(",priority:'" + ac.GroupBehaviour.Priority.ToString() + "',parallelOption:'" + ac.GroupBehaviour.ParallelOption.ToString() + "'");
                }
                if (TNum < TransitionList.Count) sb.Append("},"); else sb.Append("}");
            }

            sb.Append("},");
            // areas is always empty; the final brace closes the top-level object.
            sb.Append("areas:{}"); sb.Append("}");

            return sb.ToString();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                //显示工作流流程图
                if (Request.QueryString["TaskID"] != null)
                {
                    TaskViewEntity taskView = null;

                    // TaskID 0 means no specific task. The first task or subprocess activity that
                    // is Completed, Open or Running is chosen, and its first task supplies the
                    // view.
                    if (int.Parse(Request.QueryString["TaskID"]) == 0)
                    {
                        IList<ActivityInstanceEntity> processActivities = mesflow.GetActivityInstances(int.Parse(Request.QueryString["ProcessInstanceID"]));
                        var taskActivity = processActivities.Where(x => (x.ActivityState == (int)ActivityStateEnum.Completed && (x.ActivityType == (int)ActivityTypeEnum.TaskNode || x.ActivityType == (int)ActivityTypeEnum.SubProcessNode)) || (x.ActivityState == (int)ActivityStateEnum.Open || x.ActivityState == (int)ActivityStateEnum.Running) && (x.ActivityType == (int)ActivityTypeEnum.TaskNode || x.ActivityType == (int)ActivityTypeEnum.SubProcessNode)).FirstOrDefault();
                        int taskid = mesflow.GetTasksByActivityInstanceID(taskActivity.ActivityInstanceID).FirstOrDefault().TaskID;
                        taskView = mesflow.GetTaskViewEntity(taskid);
                    }
                    else
                        taskView = mesflow.GetTaskViewEntity(int.Parse(Request.QueryString["TaskID"]));

                    // Must precede XMLTOJSON, which reads this list when marking transitions.
                    ALLTransitionList = mesflow.GetTransitionListByProcessInstanceID(taskView.ProcessInstanceID);

                    JSONDATA = XMLTOJSON(taskView.ProcessGUID.ToString());

                    ProcessState.Text = mesflow.ProcessStateRender(taskView.ProcessState.ToString());
                    AppInstanceID.Text = taskView.ProcessInstanceID.ToString();
                    AppName.Text = taskView.AppName.ToString();
                    CreatedByUserName.Text = taskView.CreatedByUserName.ToString();
                    CreatedDateTime.Text = taskView.CreatedDateTime.ToString();
                    // The task's activity name is shown only for a real positive TaskID, not for
                    // the TaskID 0 lookup.
                    if(int.Parse(Request.QueryString["TaskID"]) >0) TaskActivityName.Text = taskView.ActivityName;

                    string NOWActivityGUIDtext = "";
                    string NOWActivityNametext = "";
                    string NOWActivityStatetext = "";
                    string NOWCreatedByUserNametext = "";
                    string NOWCreatedDateTimetext = "";
                    string NOWAssignedtext = "";


                    IList<ActivityInstanceEntity> activityInstances = mesflow.GetActivityInstances(taskView.ProcessInstanceID);
                    // Only Open and Running activities count as current; each contributes one
                    // "#"-terminated entry to every label below. Two open activities A and B give
                    // "A#B#".
                    var openActivities = activityInstances.Where(y => (y.ActivityState == (int)ActivityStateEnum.Open || y.ActivityState == (int)ActivityStateEnum.Running));
                    foreach (ActivityInstanceEntity aie in openActivities)
                    {
                        NOWActivityGUIDtext += aie.ActivityGUID.ToString() + "#";
                        NOWActivityNametext += aie.ActivityName + "#";
                        NOWActivityStatetext += mesflow.ActivityStateRender(aie.ActivityState.ToString(), aie.BackwardType) + "#";
                        NOWCreatedByUserNametext += aie.CreatedByUserName + "#";
                        NOWCreatedDateTimetext += aie.CreatedDateTime.ToString() + "#";

                        List<TaskEntity> NOWAssigned = mesflow.GetTasksByActivityInstanceID(aie.ActivityInstanceID);
                        // Assignees within one activity are comma-joined without a trailing comma,
                        // then the activity's entry ends with "#".
                        int n = 1;
                        foreach (TaskEntity ur in NOWAssigned)
                        {
                            if (n < NOWAssigned.Count) NOWAssignedtext += ur.AssignedToUserName + ","; else NOWAssignedtext += ur.AssignedToUserName;
                            n++;
                        }

                        NOWAssignedtext += "#";
                    }

                    NOWActivityGUID.Text = NOWActivityGUIDtext;
                    NOWActivityName.Text = NOWActivityNametext;
                    NOWActivityState.Text = NOWActivityStatetext;
                    NOWCreatedByUserName.Text = NOWCreatedByUserNametext;
                    NOWCreatedDateTime.Text = NOWCreatedDateTimetext;
                    NOWAssignedToUserName.Text = NOWAssignedtext;
                }
                else
                {
                    // Without TaskID, the page renders an empty model.
                    JSONDATA = "{}";
                }
            }
        }
    }
}
