/*
 * Turns workflow data into tree structures for selection controls on web pages: flat lists of
 * users and roles, and the candidate next steps of a task together with the people who can handle
 * each step. GetConditionByTask works out the transition conditions for a task, either from a
 * FunctionCondition method tagged for its activity or from the condition text stored for the
 * activity. GetNextActivityTreeByTaskByZTree passes those conditions to
 * WorkflowService.GetNextActivityTreeByTask. The other builders take the conditions from the
 * caller and render the same NodeView list as zTree JSON, a script literal, a node list, or an
 * ASP.NET TreeView filled through CreateTreeView.
 */
using QuavoTra.Engine.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Engine.Xpdl.Node;
using System.Data;
using System.Data.OleDb;
using QuavoTra.Helper.Entity;
using System.Data.SqlClient;
using System.Data.Common;
using System.Web;

namespace QuavoTra.Helper
{
    /// <summary>
    /// Treats two performers as equal when their UserID values are equal, ignoring name and role;
    /// the hash code uses the same field, so the pair stays consistent for Distinct or dictionary
    /// lookups.
    /// </summary>
    public class PerformerComparer : EqualityComparer<Performer>
    {
        public override bool Equals(Performer x, Performer y)
        {
            return x.UserID == y.UserID;

        }

        public override int GetHashCode(Performer obj)
        {
            return obj.UserID.GetHashCode();
        }
    }
    public class TreeHelper
    {
        /// <summary>
        /// 得到所有的用户根据Ztree树
        /// </summary>
        /// <returns></returns>
        public static string GetAllUsersByZtree()
        {
            PerformerList _PerformerList = GetUserAndTaskMethod.GetUserMethod.GetAllUsers();
            List<ZtreeModel> _ResultValueList = new List<ZtreeModel>();
            ZtreeModel _zrm = null;
            // The root node's id is CommonHelper.ZtreeTempGuid and its parent is "0"; every user
            // hangs directly under that root, so three users yield four nodes in a two-level tree.
            string tempStr = CommonHelper.ZtreeTempGuid.ToString();
            _zrm = new ZtreeModel(tempStr, "0", "所有用户");
            _ResultValueList.Add(_zrm);
            //循环创建所有用户
            foreach (Performer _per in _PerformerList)
            {
                _zrm = new ZtreeModel(_per.UserID.ToString(), tempStr, _per.UserName);
                _ResultValueList.Add(_zrm);
            }
            return CommonHelper.ObjectToJson(_ResultValueList);
        }
        /// <summary>
        /// 获得所有的角色的Ztree树
        /// </summary>
        /// <returns></returns>
        public static string GetAllRolesByZtree()
        {
            //得到角色列表
            List<RoleModel> _RoleList = GetUserAndTaskMethod.GetUserMethod.GetAllRoles();
            //生成数状结构
            List<ZtreeModel> _ResultValueList = new List<ZtreeModel>();
            ZtreeModel _zrm = null;
            // Same two-level layout and the same root id as the user tree, with each role placed
            // under the root by its RoleID.
            string tempStr = CommonHelper.ZtreeTempGuid.ToString();
            _zrm = new ZtreeModel(tempStr, "0", "所有分组");
            _ResultValueList.Add(_zrm);
            //循环创建所有角色
            foreach (RoleModel _per in _RoleList)
            {
                _zrm = new ZtreeModel(_per.RoleID.ToString(), tempStr, _per.RoleName);
                _ResultValueList.Add(_zrm);
            }
            return CommonHelper.ObjectToJson(_ResultValueList);
        }

        /// <summary>
        /// 根据已经构建好的任务TaskView构建出需要跳转到的下一个步骤
        /// </summary>
        /// <param name="taskviewentity">当前环节任务</param>
        /// <returns></returns>
        public static IDictionary<string, string> GetConditionByTask(TaskViewEntity taskviewentity)
        {
            string MethodName = "";
            // Scans the public methods of FunctionCondition for a ConditionAttribute whose
            // ActivityGUID string equals this task's activity GUID; the first match ends the loop,
            // so if several methods carry the same GUID, whichever GetMethods returns first is
            // used.
            Type ty = typeof(FunctionCondition);   //类名全称 
            System.Reflection.MethodInfo[] mi = ty.GetMethods();   //获取对象方法类型 
            foreach (System.Reflection.MethodInfo m in mi)
            {
                FunctionCondition.ConditionAttribute attribute = (FunctionCondition.ConditionAttribute)System.Attribute.GetCustomAttribute(m, typeof(FunctionCondition.ConditionAttribute));
                if (attribute != null)
                {
                    if (attribute.ActivityGUID == taskviewentity.ActivityGUID.ToString())
                    {
                        MethodName = m.Name;
                        break;
                    }

                }
            }
            // Stored conditions are consulted only when no tagged method was found; a method match
            // skips this whole block.
            if (MethodName == "")//如果活动本身未指定条件
            {
                List<WFACTIVITYSTATUS> _status = new WFACTIVITYSTATUSMethod().GetStatusByProcessGUID(taskviewentity.ProcessGUID.ToString());
               
                // Of all the status rows for the process, the first one belonging to this activity
                // is used.
                WFACTIVITYSTATUS _instatus = _status.Where(x => x.ACTIVITYGUID == taskviewentity.ActivityGUID.ToString()).FirstOrDefault();

                if (_instatus != null)
                {
                    if (!string.IsNullOrEmpty(_instatus.CONDITIONS))//如果WFACTIVITYSTATUS表中指定了本步骤的条件，直接译析这些条件
                    {
                   
                        // Each && separator becomes the marker 叒 padded with spaces;
                        // ParseUserParam below receives the text in this padded form, with the
                        // :FLOW. and :FORM. prefixes still present.
                        _instatus.CONDITIONS = _instatus.CONDITIONS.Replace("&&", " 叒 ");
                        FormHelper.WfFormLayout layout = new FormHelper.WfFormLayout();
                        string FORM_URL = "";
                        ActivityEntity currentActivity = layout.GetFormID(taskviewentity.ProcessGUID, taskviewentity.ActivityGUID,out FORM_URL, TasksType.Other);

                        int FORM_ID = 0;
                        // The form ID comes from the activity's open value: when open is empty
                        // FORM_ID stays 0, and a non-numeric value makes int.Parse throw
                        // FormatException.
                        if (!string.IsNullOrEmpty(currentActivity.open))
                            FORM_ID = int.Parse(currentActivity.open);
                        // form is the first form instance of this process instance that has that
                        // FORM_ID, or null when none has it; it is passed on either way.
                        FormHelper.WfFormLayout.WFFORMINSTANCE form = layout.GetFormINSTANCEByProcessInstanceID(taskviewentity.ProcessInstanceID).Where(x => x.FORM_ID == FORM_ID).FirstOrDefault();
                        IList<DbParameter> TranslateParam = layout.ParseUserParam(_instatus.CONDITIONS, form);

                        // Only after the parameters are parsed is the padding removed and are the
                        // prefixes stripped. Worked example: a=:FORM.x&&b=2 becomes a=:FORM.x 叒
                        // b=2, then a=x叒b=2, which splits into the clauses a=x and b=2.
                        _instatus.CONDITIONS = _instatus.CONDITIONS.Replace(" 叒 ", "叒");
                        _instatus.CONDITIONS = _instatus.CONDITIONS.Replace(":FLOW.", "");
                        _instatus.CONDITIONS = _instatus.CONDITIONS.Replace(":FORM.", "");
                        IDictionary<string, string> newCondition = new Dictionary<string, string>();//条件键值对
                        IDictionary<string, string> newParamCondition = new Dictionary<string, string>();//条件键值对
                        if (_instatus.CONDITIONS.IndexOf("叒") != -1)
                        {
                            string[] clauses = _instatus.CONDITIONS.Split('叒');
                            for (int index = 0; index < clauses.Length; index++)
                            {
                                // Clauses without = are skipped. For every other clause, the key
                                // is the text before the first = and the value is the text between
                                // the first and second =. Dictionary.Add throws ArgumentException
                                // if the same key appears twice.
                                if (clauses[index].IndexOf("=") == -1)
                                    continue;
                                string[] keyValue = clauses[index].Split('=');
                                newParamCondition.Add(keyValue[0], keyValue[1]);
                            }
                        }
                        else
                        {
                            string[] keyValue = _instatus.CONDITIONS.Split('=');
                            newParamCondition.Add(keyValue[0], keyValue[1]);
                        }

                        // When ParseUserParam returned parameters, each value is treated as a
                        // parameter name. If a parameter has exactly that name, its value (or
                        // empty for null) replaces the text; otherwise the text is kept. In the
                        // example above, a parameter named x with value 10 gives {a:10, b:2}.
                        if (TranslateParam != null)
                        {
                            //这里转换由条件表达式过来的参数(转换过后的参数要跟表单的参数名称一致，这样才能改表单参数的值)
                            foreach (var x in newParamCondition)
                            {
                                DbParameter NewParam = TranslateParam.Where(y => y.ParameterName == (x.Value == null ? "" : x.Value)).FirstOrDefault();
                                if (NewParam != null)  //从数据库中读取的参数匹配参数
                                    newCondition.Add(x.Key, (NewParam.Value == null ? "" : NewParam.Value.ToString()));
                                else
                                    newCondition.Add(x.Key, (x.Value == null ? "" : x.Value));
                            }
                        }
                        else
                            newCondition = newParamCondition;

                        // Returning here skips the method-based path entirely.
                        return newCondition;
                    }
                }
            }

            // Reached when no tagged method exists and no stored condition applied, either because
            // the activity has no status row or because its CONDITIONS is empty; the caller then
            // receives null as the conditions.
            if (MethodName == "")//如果流程控件创建任务时没有指定跳转的路由,方法选取第一条路由
                return null;
            else//根据指定的条件运行路由，这是传统的条件方法
            {            
                //如果流程走自定义的路由那么就执行方法中指定的转移条件
                PluginNode _PluginNode = new PluginNode(new ActivityEntity());
                TaskImplementDetail _ExecuteMethod = new TaskImplementDetail();
                _ExecuteMethod.Assembly = "QuavoTra.Helper";
                _ExecuteMethod.Interface = "QuavoTra.Helper.Service.IFunctionCondition";
                _ExecuteMethod.ModelClass = "QuavoTra.Helper.FunctionCondition";
                _ExecuteMethod.Method = MethodName;
                //这里扩展了执行方法路由的传递参数，现只支持一个参数
                object obj = _PluginNode.InvokeMethod(_ExecuteMethod, new object[] { taskviewentity });
                return CommonHelper.JsonToObject<IDictionary<string, string>>(obj.ToString());
            }
        }
        /// <summary>
        /// 得到下一步流程运行对象的Ztree结构字符串
        /// </summary>
        /// <param name="TaskID">当前完成的任务参数</param>
        /// <returns>树状结构字符串</returns>
        public static string GetNextActivityTreeByTaskByZTree(int TaskID)
        {

            // Loads the task view, derives its conditions with GetConditionByTask and asks the
            // workflow service for the next steps; each step becomes a top-level node whose parent
            // is "0".
            WorkflowService _workflowservice = new WorkflowService();

            Performer _CurrentSystemUser = GetUserAndTaskMethod.GetUserMethod.GetCurrentLoginUser();
            TaskViewEntity _taskview = _workflowservice.GetTaskView(TaskID);           
            IDictionary<string, string> _ConditionData = GetConditionByTask(_taskview);
            IList<NodeView> ListNew = _workflowservice.GetNextActivityTreeByTask(_taskview, _ConditionData);
            List<ZtreeModel> _nodes = new List<ZtreeModel>();
            ZtreeModel _node = null;
            foreach (NodeView activity in ListNew)
            {
                // An end step gets the logged-in user as its only child, in place of role members.
                if (activity.ActivityType == ActivityTypeEnum.EndNode)
                {
                    _node = new ZtreeModel(activity.ID.ToString(), "0", activity.Text);                   
                    _nodes.Add(_node); 
                   _nodes.Add(new ZtreeModel(_CurrentSystemUser.UserID.ToString(), activity.ID.ToString(), _CurrentSystemUser.UserName)); 
                }
                else
                {
                    _node = new ZtreeModel(activity.ID.ToString(), "0", activity.Text);
                    _nodes.Add(_node); 
                   
                    // Other steps list the members of the step's roles first, then the performers
                    // already attached to the step, so the same user can be added twice under one
                    // step.
                    foreach (Performer _per in GetUserAndTaskMethod.GetUserMethod.GetUserListByRoleIDList(activity.Roles)) //得到组下面的用户
                    {
                        _node = new ZtreeModel(_per.UserID.ToString(), activity.ID.ToString(), _per.UserName);
                     
                        _nodes.Add(_node); 
                    }
                    foreach (Performer _per1 in activity.Users)  //这个是得到业务类返回的角色的人
                    {
                        _node = new ZtreeModel(_per1.UserID.ToString(), activity.ID.ToString(), _per1.UserName);
                    
                        _nodes.Add(_node);
                    }
                
                }
            }
            // Duplicates, as judged by ZtreeModelComparer, are dropped before the list is
            // serialized to JSON.
            return CommonHelper.ObjectToJson(_nodes.Distinct(new ZtreeModel.ZtreeModelComparer()).ToList<ZtreeModel>());
        }

        /// <summary>
        /// 得到下一步流程运行对象的Ztree节点列表
        /// </summary>
        /// <param name="ProcessGUID">流程GUID</param>
        /// <param name="ActivityGUID">当前活动GUID</param>
        /// <param name="TransCondition">转移条件</param>
        /// <returns>树节点列表</returns>
        public static List<ZtreeModel> GetNextActivityTreeByActivityGUID(string ProcessGUID, string ActivityGUID , IDictionary<string, string> TransCondition = null)
        {
            // Works without a task: a task view holding only the process and activity GUIDs is
            // built, and Guid.Parse throws FormatException if either text is not a GUID.
            // Conditions come from the caller, not from GetConditionByTask.
            WorkflowService _workflowservice = new WorkflowService();

            Performer _CurrentSystemUser = GetUserAndTaskMethod.GetUserMethod.GetCurrentLoginUser();
            TaskViewEntity _taskview = new TaskViewEntity();
            _taskview.ProcessGUID = Guid.Parse(ProcessGUID);
            _taskview.ActivityGUID = Guid.Parse(ActivityGUID);

            IList<NodeView> ListNew = _workflowservice.GetNextActivityTreeByTask(_taskview, TransCondition);
            List<ZtreeModel> _nodes = new List<ZtreeModel>();
            ZtreeModel _node = null;
            foreach (NodeView activity in ListNew)
            {
                if (activity.ActivityType == ActivityTypeEnum.EndNode)
                {
                    _node = new ZtreeModel(activity.ID.ToString(), "0", activity.Text);
                    _nodes.Add(_node);
                    _nodes.Add(new ZtreeModel(_CurrentSystemUser.UserID.ToString(), activity.ID.ToString(), _CurrentSystemUser.UserName));
                }
                else
                {
                    _node = new ZtreeModel(activity.ID.ToString(), "0", activity.Text);
                    _nodes.Add(_node);

                    foreach (Performer _per in GetUserAndTaskMethod.GetUserMethod.GetUserListByRoleIDList(activity.Roles)) //得到组下面的用户
                    {
                        _node = new ZtreeModel(_per.UserID.ToString(), activity.ID.ToString(), _per.UserName);

                        _nodes.Add(_node);
                    }
                    foreach (Performer _per1 in activity.Users)  //这个是得到业务类返回的角色的人
                    {
                        _node = new ZtreeModel(_per1.UserID.ToString(), activity.ID.ToString(), _per1.UserName);

                        _nodes.Add(_node);
                    }

                }
            }
            // Unlike the task-based version, the list is returned without deduplication or JSON
            // serialization, so a user reached both through a role and through activity.Users
            // appears twice.
            return _nodes;
        }

        /// <summary>
        /// 反序列化不是Json的数据
        /// </summary>
        /// <param name="NotJsonDataString">不是Json的格式数据</param>
        /// <returns></returns>
        public static IDictionary<Guid, PerformerList> DSerializeNotJsonToNextActivityPerformers(string NotJsonDataString)
        {
            // Expected input: groups separated by commas, performers inside a group separated by
            // +, and each performer written as activityGuid*userId*userName. For example,
            // <guidA>*5*u5+<guidA>*7*u7,<guidB>*9*u9 yields two entries: guidA with users 5 and 7,
            // and guidB with user 9.
            IDictionary<Guid, PerformerList> _result = new Dictionary<Guid, PerformerList>();
            string[] _senArray = NotJsonDataString.Split(',');
            foreach (string perStr in _senArray)
            {
                string _actguid = "";
                PerformerList _pers = new PerformerList();
                string[] _perArray = perStr.Split('+');
                foreach (string Per in _perArray)
                {
                    string[] _perProperty = Per.Split('*');
                    _pers.Add(new Performer(int.Parse(_perProperty[1]), _perProperty[2]));
                    // The activity key of a group comes from its last performer, because each pass
                    // overwrites it; a userId that is not an integer makes int.Parse throw.
                    _actguid = _perProperty[0];
                }
                // Dictionary.Add throws if two groups name the same activity GUID, and Guid.Parse
                // throws if the key is not a GUID.
                _result.Add(Guid.Parse(_actguid), _pers);
            }
            return _result;
        }
        public static string GetNextActivityTreeByTaskTOJsonTree(int TaskID, IDictionary<string, string> TransCondition = null)
        {
            // Produces a script object literal rather than strict JSON, since keys are unquoted
            // and strings use single quotes. Each step is an expanded, non-leaf node whose
            // children are leaf user nodes.
            WorkflowService _workflowservice = new WorkflowService();
            Performer _CurrentSystemUser = GetUserAndTaskMethod.GetUserMethod.GetCurrentLoginUser();
            TaskViewEntity _taskview = _workflowservice.GetTaskView(TaskID);
            IList<NodeView> ListNew = _workflowservice.GetNextActivityTreeByTask(_taskview, TransCondition);
            // The text is built by concatenation with names quoted in single quotes (their text
            // escaped for script), and a trailing comma follows every item.
            string tStr = "";
            tStr += "[";
            foreach (NodeView activity in ListNew)
            {
                // Only names pass through JavaScriptStringEncode; IDs are inserted as their plain
                // ToString text.
                tStr += "{text:'" + HttpUtility.JavaScriptStringEncode(activity.Text) + "',ID:'" + activity.ID.ToString() + "',leaf: false, expanded: true,checked:false,children: [";
                // An end step gets the logged-in user as its single child, as in the zTree
                // builders.
                if (activity.ActivityType == ActivityTypeEnum.EndNode)
                {
                    tStr += "{text:'" + HttpUtility.JavaScriptStringEncode(_CurrentSystemUser.UserName) + "',ID:'" + _CurrentSystemUser.UserID.ToString() + "',leaf: true,checked:false},";
                    tStr += "]},";
                }
                else
                {
                    foreach (Performer _per in GetUserAndTaskMethod.GetUserMethod.GetUserListByRoleIDList(activity.Roles)) //得到组下面的用户
                    {
                        tStr += "{text:'" + HttpUtility.JavaScriptStringEncode(_per.UserName) + "',ID:'" + _per.UserID.ToString() + "',leaf: true,checked:false},";
                    }
                    foreach (Performer _per1 in activity.Users)  //这个是得到业务类返回的角色的人
                    {
                        tStr += "{text:'" + HttpUtility.JavaScriptStringEncode(_per1.UserName) + "',ID:'" + _per1.UserID.ToString() + "',leaf: true,checked:false},";
                    }
                    // No deduplication happens here, so a user found both through a role and
                    // through activity.Users is listed twice under the step.
                    tStr += "]},";
                }
            }
            tStr += "]";
            return tStr;
        }
        /// <summary>
        /// 将下一步流程运行对象填充到TreeView控件
        /// </summary>
        /// <param name="treeView">要填充的TreeView控件</param>
        /// <param name="TaskID">当前完成的任务参数</param>
        /// <param name="TransCondition">转移条件</param>
        public static void  GetNextActivityTreeByTaskToNetTreeView(System.Web.UI.WebControls.TreeView treeView, int TaskID, IDictionary<string, string> TransCondition = null)
        {
            // Fills the given TreeView through CreateTreeView, using conditions supplied by the
            // caller rather than those from GetConditionByTask.
            WorkflowService _workflowservice = new WorkflowService();
            Performer _CurrentSystemUser = GetUserAndTaskMethod.GetUserMethod.GetCurrentLoginUser();
            TaskViewEntity _taskview = _workflowservice.GetTaskView(TaskID);
            IList<NodeView> ListNew = _workflowservice.GetNextActivityTreeByTask(_taskview, TransCondition);
            // When the only next step is an end step, only the current user and role are shown.
            if (ListNew.Count == 1 && ListNew[0].ActivityType == ActivityTypeEnum.EndNode)//如果当前步骤为结束节点
            {
                List<TreeActivityRoleModel> _CurrentActivityRoles = new List<TreeActivityRoleModel>();
                // The single pair links the end step's ID with the current user's RoleID, and the
                // current user is the only performer, so CreateTreeView shows one role with that
                // user under it.
                _CurrentActivityRoles.Add(new TreeActivityRoleModel(ListNew[0].ID, _CurrentSystemUser.RoleID));

                PerformerList _CurrentActivityUsers = new PerformerList();
                _CurrentActivityUsers.Add(new Performer(_CurrentSystemUser.UserID, _CurrentSystemUser.UserName, _CurrentSystemUser.RoleID, _CurrentSystemUser.RoleName));

                CreateTreeView(treeView, ListNew, _CurrentActivityRoles, _CurrentActivityUsers);
            }
            else
            {
                List<TreeActivityRoleModel> _CurrentActivityRoles = new List<TreeActivityRoleModel>();
                foreach (NodeView activity in ListNew)
                {
                    // Every role of every step is recorded as a pair of step ID and role, and all
                    // role IDs are then resolved to users in one call; the returned users are tied
                    // only to a role, not to a step.
                    foreach (string _per in activity.Roles) //得到组下面的用户
                    {
                        _CurrentActivityRoles.Add(new TreeActivityRoleModel(activity.ID, _per));
                    }
                }
                List<string> ListString = new List<string>();
                foreach (TreeActivityRoleModel _RoleModel in _CurrentActivityRoles)
                {
                    ListString.Add(_RoleModel.RoleID);
                }
                PerformerList _CurrentActivityUsers = GetUserAndTaskMethod.GetUserMethod.GetUserListByRoleIDList(ListString);
                PerformerList _CurrentActivityUsers2 = new PerformerList();
                foreach (NodeView activity in ListNew)
                {
                    foreach (Performer _per1 in activity.Users)  //这个是得到业务类返回的角色的人
                    {
                        _CurrentActivityUsers2.Add(_per1);
                        // Performers attached to a step also add a pair for their own role, so
                        // that role node appears under the step even when the step does not list
                        // the role.
                        _CurrentActivityRoles.Add(new TreeActivityRoleModel(activity.ID, _per1.RoleID));
                    }
                }
                _CurrentActivityUsers.AddRange(_CurrentActivityUsers2);
                // Role pairs and users are deduplicated before the tree is built, so each role
                // appears once per step and each user once under each of their roles.
                CreateTreeView(treeView, ListNew, _CurrentActivityRoles.Distinct(new TreeActivityRoleModel.TreeActivityRoleModelComparer()).ToList<TreeActivityRoleModel>(), _CurrentActivityUsers.GroupBy(p => new { p.UserID, p.RoleID }).Select(g => g.First()).ToList<Performer>());

            }
         
        }
        /// <summary>
        /// Appends a three-level tree under a new root whose value is 0: steps, then the roles
        /// paired with each step, then the users holding each role. Nodes are added to
        /// treeView.Nodes without clearing it first, so calling this twice adds a second root.
        /// </summary>
        public static void CreateTreeView( System.Web.UI.WebControls.TreeView treeView, IList<NodeView> NodeViewList, List<TreeActivityRoleModel> CurrentActivityRoles, List<Performer> CurrentActivityUsers)
        {
            //创建根对象
            System.Web.UI.WebControls.TreeNode Root = new System.Web.UI.WebControls.TreeNode();
            Root.Text = "选择下步处理人";
            Root.Value = "0";
            treeView.Nodes.Add(Root);
            foreach (var activity in NodeViewList)
            {
                System.Web.UI.WebControls.TreeNode Node1 = new System.Web.UI.WebControls.TreeNode();
                Node1.Text = activity.Text;
                Node1.Value = activity.ID.ToString();
                Root.ChildNodes.Add(Node1);
                // Pairs are matched to a step by comparing the pair's ProcessGUID with the step's
                // ID.
                List<TreeActivityRoleModel> _FindCurrentActivityRoles = CurrentActivityRoles.FindAll(p => p.ProcessGUID == activity.ID);
                foreach (var role in _FindCurrentActivityRoles)
                {
                    System.Web.UI.WebControls.TreeNode Node2 = new System.Web.UI.WebControls.TreeNode();
                    // Users are matched by RoleID only, so a user holding a role appears under
                    // that role in every step that has it, even if the user was attached to a
                    // different step.
                    List<Performer> _users = CurrentActivityUsers.FindAll(p => p.RoleID == role.RoleID);
                    // The role node shows the RoleName of the first matched user, or the RoleID
                    // text when no user holds the role.
                    Node2.Text = _users.Count > 0 ? _users[0].RoleName : role.RoleID.ToString();
                    Node2.Value = role.RoleID.ToString();
                    Node1.ChildNodes.Add(Node2);
                    foreach (Performer p in _users)
                    {
                        System.Web.UI.WebControls.TreeNode Node3 = new System.Web.UI.WebControls.TreeNode();
                        Node3.Text = p.UserName;
                        Node3.Value = p.UserID.ToString();
                        Node2.ChildNodes.Add(Node3);
                    }
                }
            }
        }


    }
}
