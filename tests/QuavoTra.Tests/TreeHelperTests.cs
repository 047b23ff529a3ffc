using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.UI.WebControls;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Service;
using QuavoTra.Helper;
using QuavoTra.Helper.Entity;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The process Data/Helper2/Tree.xml: Start, Ask (the activity of FunctionCondition's routine:
    /// Price above 10000 goes to Big, else to Small), Big (role 2 and user 2; Kind e goes to End, a to
    /// Small and Check, by the condition stored for it), Small (role 3, form 9 of its own), Check
    /// (role 3 and user 1, named O'Neil there), End. Its form is number 7.
    /// </summary>
    public static class TreeProcess
    {
        public static readonly Guid Process = new Guid("5b000000-0000-0000-0000-000000000000");
        public static readonly Guid Ask = new Guid("c9b60fbf-de54-4c6d-b45d-2a29443232e0");
        public static readonly WorkflowService Service = new WorkflowService();
        static int app = new Random().Next(1000000, 2000000);

        static TreeProcess()
        {
            Register(Process, "7");
            var status = new WFACTIVITYSTATUSMethod();
            if (!status.GetStatusByProcessGUID(Process.ToString()).Any())
                foreach (var c in new[] { Tuple.Create(Ask, "Price=1"), Tuple.Create(A(3), "Kind=:FORM.kind&&App=:FLOW.APPINSTANCEID"), Tuple.Create(A(4), "Level=3") })
                    status.InsertStatus(new WFACTIVITYSTATUS { PROCESSGUID = Process.ToString(), ACTIVITYGUID = c.Item1.ToString(), CONDITIONS = c.Item2 });
        }

        public static Guid A(int n) { return new Guid("5b000000-0000-0000-0000-" + n.ToString("D12")); }

        // A process record over Tree.xml whose form (PageUrl) is the given one.
        public static Guid Register(Guid process, string pageUrl)
        {
            if (new ProcessManager().GetById(process) == null)
                new ProcessManager().Insert(new ProcessEntity { ProcessGUID = process, ProcessName = "Tree", PageUrl = pageUrl, XmlFilePath = "Helper2", XmlFileName = "Tree.xml", CreatedDateTime = DateTime.Now, LastUpdatedDateTime = DateTime.Now });
            return process;
        }

        static WfAppRunner Runner(int user, int appID, Guid process, int taskID = 0)
        {
            return new WfAppRunner { AppName = "Tree", AppInstanceID = appID, ProcessGUID = process, UserID = user, UserName = Login.Users[user][3], TaskID = taskID };
        }

        // The user starts a record and gets the task at Ask.
        public static TaskViewEntity Start(int user, Guid? process = null)
        {
            var started = Service.StartProcess(Runner(user, Interlocked.Increment(ref app), process ?? Process));
            Assert.Null(started.Message);
            return TaskOf(user, started.ProcessInstanceID);
        }

        // The task's user runs it on to activity n for the performer, with the condition key=value.
        public static TaskViewEntity Run(TaskViewEntity task, int n, int performer, string key, string value)
        {
            var runner = Runner(task.AssignedToUserID, task.AppInstanceID, task.ProcessGUID, task.TaskID);
            runner.Conditions = new Dictionary<string, string> { { key, value } };
            runner.NextActivityPerformers = new Dictionary<Guid, PerformerList> { { A(n), new PerformerList { new Performer(performer, Login.Users[performer][3]) } } };
            Assert.Null(Service.RunProcessApp(runner).Message);
            return TaskOf(performer, task.ProcessInstanceID);
        }

        static TaskViewEntity TaskOf(int user, int processInstanceID)
        {
            return new DisplayHelper().GetTasks(user).Where(t => t.ProcessInstanceID == processInstanceID).OrderByDescending(t => t.TaskID).FirstOrDefault();
        }
    }

    public class TreeHelperTests
    {
        static readonly string Root = CommonHelper.ZtreeTempGuid.ToString();

        // id:pId:name of each node, with the shared root and Tree's activities by short names.
        static string Nodes(string json)
        {
            return string.Join(",", CommonHelper.JsonToObject<List<ZtreeModel>>(json).Select(n => Short(n.id) + ":" + Short(n.pId) + ":" + n.name));
        }

        static string Short(string id)
        {
            return id == Root ? "R" : id.StartsWith("5b000000") ? "A" + int.Parse(id.Substring(24)) : id;
        }

        static string Nodes(TreeNodeCollection nodes)
        {
            return string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text + (n.ChildNodes.Count > 0 ? "(" + Nodes(n.ChildNodes) + ")" : "")).OrderBy(n => n));
        }

        [Fact]
        public void UserAndRoleTreesHangTheDirectoryUnderOneRoot()
        {
            Assert.Equal("R:0:所有用户,1:R:管理员,2:R:张三,3:R:李四,4:R:王五", Nodes(TreeHelper.GetAllUsersByZtree()));
            Assert.Equal("R:0:所有分组,1:R:管理员,2:R:部门经理,3:R:员工", Nodes(TreeHelper.GetAllRolesByZtree()));
        }

        [Fact]
        public void TheRoutineOfTheTasksActivityDecidesItsNextStepsOverAStoredCondition()
        {
            Login.As(1);
            var ask = TreeProcess.Start(1);
            Assert.Equal("10001", TreeHelper.GetConditionByTask(ask)["Price"]);
            // Role 2's user and the step's own user 2 are one node.
            Assert.Equal("A3:0:Big,2:A3:张三", Nodes(TreeHelper.GetNextActivityTreeByTaskByZTree(ask.TaskID)));
            // A stored condition of plain values; without routine or stored condition none, so the first way out.
            Assert.Equal("3", TreeHelper.GetConditionByTask(new TaskViewEntity { ProcessGUID = TreeProcess.Process, ActivityGUID = TreeProcess.A(4) })["Level"]);
            Assert.Null(TreeHelper.GetConditionByTask(new TaskViewEntity { ProcessGUID = TreeProcess.Process, ActivityGUID = TreeProcess.A(6) }));
        }

        [Fact]
        public void AStoredConditionTakesItsFormAndFlowValuesFromTheFormInstance()
        {
            Login.As(1);
            var big = TreeProcess.Run(TreeProcess.Start(1), 3, 2, "Price", "20000");
            Login.As(2);
            // No form instance yet: the values are empty and no way out holds.
            Assert.Equal("Kind=,App=", string.Join(",", TreeHelper.GetConditionByTask(big).Select(c => c.Key + "=" + c.Value)));
            Assert.Equal("", Nodes(TreeHelper.GetNextActivityTreeByTaskByZTree(big.TaskID)));
            new FormHelper.WfFormLayout().AddFormINSTANCE(new FormHelper.WfFormLayout.WFFORMINSTANCE
            {
                ProcessInstanceID = big.ProcessInstanceID, FORM_ID = 7, AppInstanceID = big.AppInstanceID, ProcessGUID = TreeProcess.Process.ToString(),
                FORM_VALUE = "{\"list\":[{\"id\":\"kind\",\"value\":\"e\"}]}"
            });
            Assert.Equal("Kind=e,App=" + big.AppInstanceID, string.Join(",", TreeHelper.GetConditionByTask(big).Select(c => c.Key + "=" + c.Value)));
            // The end step offers the signed-in user.
            Assert.Equal("A5:0:End,2:A5:张三", Nodes(TreeHelper.GetNextActivityTreeByTaskByZTree(big.TaskID)));
        }

        // A step of the JSON tree with its users (id:name).
        static string Step(string text, int n, params string[] users)
        {
            return "{text:'" + text + "',ID:'" + TreeProcess.A(n) + "',leaf: false, expanded: true,checked:false,children: ["
                + string.Concat(users.Select(u => "{text:'" + u.Split(':')[1] + "',ID:'" + u.Split(':')[0] + "',leaf: true,checked:false},")) + "]},";
        }

        [Fact]
        public void JsonTreeTreeViewAndActivityTreeListTheNextStepsPerformers()
        {
            Login.As(2);
            var big = TreeProcess.Run(TreeProcess.Start(1), 3, 2, "Price", "20000");
            var a = new Dictionary<string, string> { { "Kind", "a" } };
            var e = new Dictionary<string, string> { { "Kind", "e" } };
            Assert.Equal("[" + Step("Small", 4, "3:李四", "4:王五") + Step("Check", 6, "3:李四", "4:王五", "1:O\\u0027Neil") + "]", TreeHelper.GetNextActivityTreeByTaskTOJsonTree(big.TaskID, a));
            Assert.Equal("[" + Step("End", 5, "2:张三") + "]", TreeHelper.GetNextActivityTreeByTaskTOJsonTree(big.TaskID, e));
            // Under each step its roles with their users, and the step's own users under no role.
            var view = new TreeView();
            TreeHelper.GetNextActivityTreeByTaskToNetTreeView(view, big.TaskID, a);
            Assert.Equal("选择下步处理人(Check((O'Neil),员工(李四,王五)),Small(员工(李四,王五)))", Nodes(view.Nodes));
            view = new TreeView();
            TreeHelper.GetNextActivityTreeByTaskToNetTreeView(view, big.TaskID, e);
            Assert.Equal("选择下步处理人(End(部门经理(张三)))", Nodes(view.Nodes));
            var tree = TreeHelper.GetNextActivityTreeByActivityGUID(TreeProcess.Process.ToString(), TreeProcess.Ask.ToString(), new Dictionary<string, string> { { "Price", "5" } });
            Assert.Equal("A4:0:Small,3:A4:李四,4:A4:王五", Nodes(CommonHelper.ObjectToJson(tree)));
        }
    }
}
