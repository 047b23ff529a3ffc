/*
 * Posts to the site's ashx handlers through Site.Post and checks their raw answers. Design creates
 * a process through the designer handler and saves its flow JSON with real GUIDs. It also writes
 * the engine's XML file, so DeveloperPackage can run the process. Main builds, on first use, one
 * shared design with a waiting instance, a child of that instance, and one instance run to the
 * end; the read-only tests reuse it, while tests that change a design make their own. Handler
 * answers are JSON, HTML fragments or plain codes, and are compared as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Data;
using QuavoTra.Helper;
using QuavoTra.Web.WFDesign.Design;
using QuavoTra.Web.WFDesign.Entity;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The site's handlers over HTTP, on processes designed through AddFlow1 and run here.
    /// </summary>
    public class HandlerTests
    {
        const string Designer = "WFDesign/Design/AddFlow1.ashx", FormRole = "WFDesign/GooFlow0.7/GetAddFormRole.ashx", Layout = "FormDesignDrag/saveLayout.ashx";

        // Start -> Apply (张三, with buttons) -> Check (李四) -> End; #0..#3 activities, #4..#6 lines.
        const string Json = "{initNum:4,title:'Web',nodes:[{id:'#0',name:'Start',type:'start round',Buttons:[],Roles:[],Users:[]},"
            + "{id:'#1',name:'Apply',type:'task',Buttons:[{Run:'1',RunStratight:'0',Withdraw:'1',SentBack:'0',Reverse:'1',Entrust:'0'}],Roles:[],Users:[{userid:'2',username:'张三'}]},"
            + "{id:'#2',name:'Check',type:'task',Buttons:[],Roles:[],Users:[{userid:'3',username:'李四'}]},{id:'#3',name:'End',type:'end'}],"
            + "lines:[{id:'#4',from:'#0',to:'#1'},{id:'#5',from:'#1',to:'#2'},{id:'#6',from:'#2',to:'#3'}],areas:[]}";

        /// <summary>
        /// One designed process. Process is its id from the designer, A holds the GUIDs that
        /// replace the marks #0 to #6, and Name is unique per design, so files and process names
        /// never clash.
        /// </summary>
        internal class Design
        {
            public Guid Process;
            /// <summary>
            /// Fresh GUIDs for each design, so two designs never share activity ids.
            /// </summary>
            public Guid[] A = Enumerable.Range(0, 7).Select(i => Guid.NewGuid()).ToArray();
            public string Name = "Web" + Guid.NewGuid().ToString("N");

            // Designs the process through AddFlow1 (info, then save-flow) and writes the same
            // definition for the engine of the tests.
            public Design(string flow = Json)
            {
                // Replaces each #i in the template with A[i]. The template has only #0 to #6, so
                // no longer mark is cut by a shorter one.
                string json = Enumerable.Range(0, 7).Aggregate(flow, (s, i) => s.Replace("#" + i, A[i].ToString()));
                // An info call without ProcessGUID adds a process and answers with its new GUID.
                Process = Guid.Parse(Site.Post(Designer, "AjaxType", "info", "ProcessName", Name, "XmlFileName", Name, "XmlFilePath", "Web"));
                // isadd 0 saves the flow of the process that was just added.
                Site.Post(Designer, "AjaxType", "save-flow", "ProcessGUID", Process, "isadd", "0", "result", json);
                // The engine reads Data/Web/<Name>.xml under the test base directory, so the same
                // JSON is written there as workflow XML.
                new AddFlow1().JsonToWorkFlowXML(new ProcessManager().GetById(Process), CommonHelper.JsonToObject<JsonData>(json), 2)
                    .Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Web", Name + ".xml"));
            }

            // Starts the process for a new record as 张三; gives its process instance.
            public int Start(int? parent = null)
            {
                string record = Guid.NewGuid().ToString();
                // Starts as user 2, with the app name "Web".
                Login.As(2);
                Assert.Null(new DeveloperPackage().DeveloperStartProcess(record, Process.ToString(), parent, 2, "Web").Message);
                return new DeveloperPackage().DeveloperGetProcess(record, Process.ToString(), null).PROCESSINSTANCEID;
            }

            public int Task(int instance, int activity)
            {
                // The single task id for this instance at activity index a; Single fails if there
                // is none or there are several.
                return RepositoryFactory.CreateRepository().Query<int>("select TaskID from vwWfActivityInstanceTasks where ProcessInstanceID=@p and ActivityGUID=@a", new { p = instance, a = A[activity] }).Single();
            }
        }

        // One design with a process waiting at Apply, a child of it, and one run to the end.
        static readonly Lazy<Tuple<Design, int, int, int>> Main = new Lazy<Tuple<Design, int, int, int>>(() =>
        {
            // Lazy builds this once, on first use, and every test that reads Main shares it.
            var d = new Design();
            // child is started with waiting as its parent.
            int waiting = d.Start(), child = d.Start(waiting), done = d.Start();
            // User 2 runs done from Apply to Check, and then user 3 runs it from Check to End.
            Assert.Null(new DeveloperPackage().DeveloperRunProcess("", "", done, 2).Message);
            Login.As(3);
            Assert.Null(new DeveloperPackage().DeveloperRunProcess("", "", done, 3).Message);
            return Tuple.Create(d, waiting, child, done);
        });

        static JObject Form(string name)
        {
            // Posting without FORM_ID saves a new form and answers with its id; posting
            // INI_FORM_ID answers with the saved form as JSON.
            int id = int.Parse(Site.Post(Layout, "FORM_NAME", name, "FORM_DESC", "", "LAYOUT", "<img src='/CIS.MES.Site/QuavoTra.Web/a.png'/>", "LAYOUTHTML", "<input id='Title'/>",
                "LAYOUTHTMLElement", "{count:'1',list:[{id:'Title',name:'标题',type:'text'}]}"));
            return JObject.Parse(Site.Post(Layout, "INI_FORM_ID", id));
        }

        [Fact]
        public void GetFlowDataGivesTheButtonFlagsOfTheTasksActivity()
        {
            var m = Main.Value;
            int task = m.Item1.Task(m.Item2, 1);
            // The Apply task of the waiting instance, asked for with TasksType 3.
            var data = JObject.Parse(Site.Post("Common/NextStep/GetFlowData.ashx", "TasksType", 3, "TaskID", task));
            // The flags match Apply's Buttons entry in the design JSON, ActivityType is 4 for this
            // task activity, and TaskID echoes the task.
            Assert.Equal("1 0 1 0 1 0 4 " + task, string.Join(" ", new[] { "Run", "RunStratight", "Withdraw", "SentBack", "Reverse", "Entrust", "ActivityType", "TaskID" }.Select(k => data[k])));
        }

        [Fact]
        public void NextStepZTreeJsonGivesTheNextStepsOfATaskAllRolesOrAllUsers()
        {
            var m = Main.Value;
            // For a task, the tree lists each next activity as a node, with its users as children
            // linked through pId.
            var tree = JArray.Parse(Site.Post("Common/NextStep/NextStepZTreeJson.ashx", "TaskID", m.Item1.Task(m.Item2, 1)));
            Assert.Contains(tree, n => (string)n["id"] == m.Item1.A[2].ToString() && (string)n["name"] == "Check");
            Assert.Contains(tree, n => (string)n["pId"] == m.Item1.A[2].ToString() && (string)n["name"] == "李四");
            // IsRole=1 without a task lists all roles; posting nothing lists all users.
            Assert.Contains("部门经理", Site.Post("Common/NextStep/NextStepZTreeJson.ashx", "IsRole", 1));
            Assert.Contains("王五", Site.Post("Common/NextStep/NextStepZTreeJson.ashx"));
        }

        [Fact]
        public void ListDataGivesThePageOfTheUsersTasksWithItsTotal()
        {
            var m = Main.Value;
            // TasksType goes in the query string and paging in the form: start 0, limit 20.
            var page = JObject.Parse(Site.Post("Layout/ListData.ashx?TasksType=3", "start", 0, "limit", 20));
            Assert.Equal((int)page["total"], page["root"].Count());
            // The page includes the waiting instance's Apply task, held by user 2.
            Assert.Contains(page["root"], t => (int)t["TaskID"] == m.Item1.Task(m.Item2, 1) && (int)t["AssignedToUserID"] == 2);
        }

        [Fact]
        public void AddFlow1AddsAndUpdatesAProcessSavesItsFlowAndGivesOrCopiesItsForm()
        {
            var d = new Design();
            Assert.Equal(d.Name, new ProcessManager().GetById(d.Process).ProcessName);
            // The form-role handler's status list already names the designed activities.
            Assert.Contains("Check", Site.Post(FormRole, "GetAdd", "GetStatus", "PROCESSGUID", d.Process));
            // A second add with the same file name answers Add-1 and adds nothing.
            Assert.Equal("Add-1", Site.Post(Designer, "AjaxType", "info", "ProcessName", "Again", "XmlFileName", d.Name, "XmlFilePath", "Web"));
            // An info call with ProcessGUID updates that process and answers with its GUID.
            Assert.Equal(d.Process.ToString(), Site.Post(Designer, "AjaxType", "info", "ProcessGUID", d.Process, "ProcessName", "Renamed", "XmlFileName", d.Name, "XmlFilePath", "Web"));
            Assert.Equal("Renamed", new ProcessManager().GetById(d.Process).ProcessName);
            // The answer is Update-1 when the file name does not match the process's file.
            Assert.Equal("Update-1", Site.Post(Designer, "AjaxType", "info", "ProcessGUID", d.Process, "ProcessName", "Lost", "XmlFileName", "None", "XmlFilePath", "Web"));
            // No file goes outside the process folder.
            Assert.Equal("Add0", Site.Post(Designer, "AjaxType", "info", "ProcessName", "Out", "XmlFileName", d.Name, "XmlFilePath", ".."));

            var form = Form("Sign");
            // save-form stores the form id as the process's PageUrl.
            Site.Post(Designer, "AjaxType", "save-form", "ProcessGUID", d.Process, "FORM_ID", form["FORM_ID"]);
            Assert.Equal(form["FORM_ID"].ToString(), new ProcessManager().GetById(d.Process).PageUrl);
            var got = JObject.Parse(Site.Post(Designer, "AjaxType", "get-form", "ProcessGUID", d.Process));
            Assert.Equal(new object[] { "Sign", form["LAYOUT"].ToString() }, new object[] { (string)got["FORM_NAME"], (string)got["LAYOUT"] });
            // An id with "-" and a name appended makes the handler save a copy of the form, named
            // with a suffix, and link the copy instead.
            Site.Post(Designer, "AjaxType", "save-form", "ProcessGUID", d.Process, "FORM_ID", form["FORM_ID"] + "-Sign");
            var copy = JObject.Parse(Site.Post(Designer, "AjaxType", "get-form", "ProcessGUID", d.Process));
            Assert.Equal(new object[] { "Sign-副本", "<input id='Title'/>" }, new object[] { (string)copy["FORM_NAME"], (string)copy["LAYOUTHTML"] });
            Assert.NotEqual(form["FORM_ID"].ToString(), copy["FORM_ID"].ToString());
        }

        [Fact]
        public void GetAddFormRoleGivesAndSavesTheControlRolesAndActivityStatuses()
        {
            var d = new Design();
            // The form id and a page joined with '#', in the same shape as a PageUrl.
            string form = Form("Roles")["FORM_ID"] + "#x";
            Func<string> get = () => Site.Post(FormRole, "GetAdd", "Get", "form_id_open", form, "form_processguid", d.Process, "form_activityguid", d.A[1]);
            // The role table lists each form element with its id, name and type, next to an
            // unchecked read-only box.
            Assert.Contains("<td>Title</td><td>标题</td><td>text</td><td><input type='checkbox' /></td>", get());
            // Saving a role answers 1; ISREADONLY and ISHIDE are sent as the text 'true' or
            // 'false'.
            Assert.Equal("1", Site.Post(FormRole, "GetAdd", "Add", "FORM_ID", form, "PROCESSGUID", d.Process, "ACTIVITYGUID", d.A[1], "ISREADONLY", "true", "ISHIDE", "false", "REGULAREX", "\\d+", "CONTROLID", "Title"));
            // After the save, the read-only box is checked and the pattern appears in its text
            // box.
            Assert.Contains("<td><input type='checkbox' checked/></td><td><input type='checkbox' /></td><td><input class='input-small' type='text' value='\\d+'/>", get());

            Func<string, string, string> status = (a, s) => Site.Post(FormRole, "GetAdd", "AddStatus", "PROCESSGUID", d.Process, "ACTIVITYGUID", a, "STATUS", s, "CONDITIONS", "");
            // An empty status saves nothing and answers 0.
            Assert.Equal("0", status(d.A[1].ToString(), ""));
            Assert.Equal("1", status(d.A[1].ToString(), "S1"));
            Assert.Contains("value='S1'", Site.Post(FormRole, "GetAdd", "GetStatus", "PROCESSGUID", d.Process));
            // A status moves from the activity that held it.
            Assert.Equal("1", status(d.A[2].ToString(), "S1"));
            // Splits the status table into rows; each row begins with its activity's 36-character
            // GUID.
            var rows = Site.Post(FormRole, "GetAdd", "GetStatus", "PROCESSGUID", d.Process).Split(new[] { "<tr id='" }, StringSplitOptions.None);
            Assert.Equal(d.A[2].ToString(), rows.Single(r => r.Contains("value='S1'")).Substring(0, 36));
        }

        [Fact]
        public void GetTaskListByActivityGUIDShowsTheStartTheTasksAndTheEndOfAProcess()
        {
            var m = Main.Value;
            // Renders the handling detail of one activity in one instance.
            Func<int, int, string> show = (instance, a) => Site.Post("WFDesign/GooFlow0.7/GetTaskListByActivityGUID.ashx", "ActivityGUID", m.Item1.A[a], "ProcessInstanceID", instance);
            // For done, Start shows the submitter, user 2.
            Assert.Contains("提交人：</td><td>张三", show(m.Item4, 0));
            // Check shows who sent the record there and, next, who handled it.
            Assert.Contains("<td>Check</td><td>张三</td>", show(m.Item4, 2));
            Assert.Contains("<td>李四</td>", show(m.Item4, 2));
            Assert.Contains("审批办结人：</td><td>李四", show(m.Item4, 3));
            // The waiting instance has not reached End.
            Assert.Contains("未运行至该审批步骤", show(m.Item2, 3));
        }

        [Fact]
        public void GettreeAllProcessGivesAParentWithItsChildAndNothingForALoneProcess()
        {
            var m = Main.Value;
            var tree = JArray.Parse(Site.Post("WFDesign/GooFlow0.7/GettreeAllProcess.ashx", "ProcessInstanceID", m.Item2));
            // The tree lists the parent with an empty pId, then the child under it, giving
            // "waiting: child:waiting".
            Assert.Equal(m.Item2 + ": " + m.Item3 + ":" + m.Item2, string.Join(" ", tree.Select(n => n["id"] + ":" + n["pId"])));
            Assert.All(tree, n => Assert.Equal(m.Item1.Name, (string)n["name"]));
            // An instance without a parent or a child gets a plain message instead of JSON.
            Assert.Equal("流程无需树形展示", Site.Post("WFDesign/GooFlow0.7/GettreeAllProcess.ashx", "ProcessInstanceID", m.Item4));
        }

        [Fact]
        public void SaveLayoutSavesAFormAndGivesItForACopy()
        {
            var form = Form("Layout");
            // The layout keeps its site-rooted image path unchanged.
            Assert.Equal(new object[] { "Layout", "<img src='/CIS.MES.Site/QuavoTra.Web/a.png'/>" }, new object[] { (string)form["FORM_NAME"], (string)form["LAYOUT"] });
            // Posting with FORM_ID updates that form and answers with the same id.
            Assert.Equal(form["FORM_ID"].ToString(), Site.Post(Layout, "FORM_ID", form["FORM_ID"], "FORM_NAME", "Layout2", "LAYOUT", "", "LAYOUTHTML", "", "LAYOUTHTMLElement", ""));
            Assert.Equal("Layout2", (string)JObject.Parse(Site.Post(Layout, "INI_FORM_ID", form["FORM_ID"]))["FORM_NAME"]);
        }

        [Fact]
        public void SaveDBListsSavesAndDeletesDataSetsAndGivesTheirFieldNames()
        {
            // A random form id, so data sets left by earlier runs do not mix in.
            int form = new Random().Next(100000, 1000000);
            Func<object[], string> post = f => Site.Post("FormDesignDrag/saveDB.ashx", new object[] { "FORM_ID", form, "DS_NAME", "ds" }.Concat(f).ToArray());
            // DataSet_Save answers 1. A second save under the same name replaces the SQL, so the
            // list holds a single entry.
            Assert.Equal("1", post(new object[] { "DataSetOrPara", "DataSet_Save", "DS_SQL", "select 1 from T" }));
            Assert.Equal("1", post(new object[] { "DataSetOrPara", "DataSet_Save", "DS_SQL", "select t.ID, t.NAME as title from T t" }));
            var list = JArray.Parse(post(new object[] { "DataSetOrPara", "DataSet" }));
            Assert.Equal("ds select t.ID, t.NAME as title from T t", list.Single()["DS_NAME"] + " " + list.Single()["DS_SQL"]);
            // DataSet_Field gives the select's column names, using the alias after "as": ID and
            // title.
            Assert.Equal("ID title", string.Join(" ", JArray.Parse(post(new object[] { "DataSetOrPara", "DataSet_Field" })).Select(f => (string)f["fieldname"])));
            // The alias is also found when AS is written in uppercase.
            Assert.Equal("1", post(new object[] { "DataSetOrPara", "DataSet_Save", "DS_SQL", "select t.ID, t.NAME AS title from T t" }));
            Assert.Equal("ID title", string.Join(" ", JArray.Parse(post(new object[] { "DataSetOrPara", "DataSet_Field" })).Select(f => (string)f["fieldname"])));
            Assert.Equal("1", post(new object[] { "DataSetOrPara", "DataSet_Del" }));
            // After DataSet_Del the list is an empty JSON array.
            Assert.Equal("[]", post(new object[] { "DataSetOrPara", "DataSet" }));
        }

        [Fact]
        public void GetProcessGivesTheTimelineOfAnOrderWithOrWithoutItsProduct()
        {
            string order = Guid.NewGuid().ToString(), product = Guid.NewGuid().ToString(), user = Guid.NewGuid().ToString();
            // A random instance number and fresh GUIDs, so the inserted rows do not collide with
            // those of earlier runs.
            int instance = new Random().Next(100000000, 200000000);
            using (var session = SessionFactory.CreateSession())
                RepositoryFactory.CreateRepository().Execute(session.Connection,
                    "insert into EIP_USERINFO (USER_ID, USER_NAME) values (@u, '赵六');"
                    + "insert into MKM_ORDER (ORDER_ID, CREATE_USER, CREATE_DATE) values (@o, @u, @d);"
                    + "insert into MKM_ORDER_DETAIL (P_ID, ORDER_ID, DELIVERY_FLAG) values (@p, @o, 1);"
                    + "insert into MKM_ORDER_ACCESSORY (ORDER_ID, STATUS) values (@o, 0);"
                    + "insert into MKM_DELIVERY_LIST values (@o, @p, @d, @u), (@o, @p, @d2, @u);"
                    + "insert into WfProcessInstance (ProcessInstanceID, CreatedByUserName, CreatedDateTime) values (@i, '张三', @d);"
                    + "insert into WFREFER (RECORDGUID, PROCESSGUID, PROCESSINSTANCEID) values (@o, 'cfa571bf-8f96-449d-9397-9bfc949694e5', @i)",
                    new { o = order, p = product, u = user, i = instance, d = DateTime.Now, d2 = DateTime.Now.AddDays(1) }, session.Transaction);
            Func<string, string> timeline = pid =>
            {
                // The answer is a JSON list of timeline steps followed by a second part after the
                // separator.
                var answer = Site.Post("WFProcessBar/GetProcess.ashx", "orderid", order, "pid", pid).Split('叒');
                // Each step is shown as its title and the first word of its content, followed by
                // the second part.
                return string.Join("|", JArray.Parse(answer[0]).Select(c => c["title"] + " " + ((string)c["content"]).Split(' ')[0])) + " " + answer[1];
            };
            // With the product, the design step shows the instance's creator and the second part
            // is 8. Without it, the design and completion contents are empty and the second part
            // is 7.
            Assert.Equal("订单创建 赵六创建了订单|订单设计 张三提交了设计|生产通知 |料单确认 |物料采购 |产品生产 |产品发货 赵六提交了发货指示|订单完成 赵六完成发货 8", timeline(product));
            Assert.Equal("订单创建 赵六创建了订单|订单设计 |生产通知 |料单确认 |物料采购 |产品生产 |产品发货 赵六提交了发货指示|订单完成  7", timeline(""));
            // An unknown order answers with an empty string.
            Assert.Equal("", Site.Post("WFProcessBar/GetProcess.ashx", "orderid", "none", "pid", ""));
        }

        [Fact]
        public void ParseFormAndTempAddAnswerAsWritten()
        {
            // Both handlers answer with a fixed text, whatever is posted.
            Assert.Equal("Hello World", Site.Post("FormDesign/ParseForm/ParseForm.ashx", "FORM_NAME", "Leave", "LAYOUTHTMLElement", "{count:'1',list:[{id:'Title',name:'Title',type:'text'}]}"));
            Assert.Equal("Hello World", Site.Post("FormDesignDrag/TempAdd.ashx"));
        }
    }
}
