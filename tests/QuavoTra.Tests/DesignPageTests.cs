/*
 * Builds one process through the designer handler, reads its saved XML back from the site, and
 * copies that XML where the engine used by the tests loads it. The engine is then driven through
 * DeveloperPackage and Login.As while the pages are checked over HTTP. Design does that work once:
 * the Lazy Designed field shares it across tests, and each test starts its own instance from it,
 * so tests do not see each other's tasks. Activity ids are looked up by activity name through
 * Design.A because the ids in the saved XML are not the "demo" ids that were posted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using QuavoTra.Engine.Data;
using QuavoTra.Helper;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The flow designer and viewer (AddFlow, ViewFlow), the performer pickers and the order progress
    /// pages, over HTTP against the site.
    /// </summary>
    public class DesignPageTests
    {
        /// <summary>
        /// Both the "info" post and the "save-flow" post go to this handler.
        /// </summary>
        const string Designer = "WFDesign/Design/AddFlow1.ashx";

        /// <summary>
        /// Builds one node as a script object literal, with bare keys and single-quoted values. The
        /// strings go in unescaped, so they must not contain a single quote. Nodes are spaced 120
        /// apart, so node 3 sits at left 360.
        /// </summary>
        static string Node(int id, string name, string type, string buttons = "", string roles = "", string users = "")
        {
            return "{id:'demo" + id + "',name:'" + name + "',type:'" + type + "',open:'0',left:" + 120 * id + ",top:40,width:86,height:24,marked:'false',alt:'',ComplexTypeEnum:'',MergeTypeEnum:'',"
                + "completeorder:'',GatewayDirectionEnum:'',subid:'',assembly:'',Buttons:[" + buttons + "],Roles:[" + roles + "],Users:[" + users + "]}";
        }

        /// <summary>
        /// from and to take the numbers given to Node and get the same "demo" prefix, so Line(6, 2,
        /// 3) joins demo2 to demo3.
        /// </summary>
        static string Line(int id, int from, int to, string direction = "Forward", string name = "")
        {
            return "{id:'demo" + id + "',from:'demo" + from + "',to:'demo" + to + "',name:'" + name + "',type:'sl',M:0,marked:'false',alt:'',TransitionType:'" + direction
                + "',conditiontype:'',conditiontext:'',priority:'',parallelOption:''}";
        }

        // The flow as AddFlow.aspx's script posts it: Start -> Apply (张三) -> Check (李四, and role 员工: 李四, 王五) -> End,
        // and a backward line Check -> Apply.
        static readonly string Flow = "{initNum:8,title:'页面',nodes:[" + string.Join(",", Node(1, "Start", "start round"),
            Node(2, "Apply", "task", "{Run:'1',RunStratight:'0',Withdraw:'1',SentBack:'0',Reverse:'0',Entrust:'0'}", "", "{userid:'2',username:'张三'}"),
            Node(3, "Check", "task", "{Run:'1',RunStratight:'0',Withdraw:'0',SentBack:'1',Reverse:'0',Entrust:'0'}", "{roleid:'3',rolename:'员工'}", "{userid:'3',username:'李四'}"), Node(4, "End", "end"))
            + "],lines:[" + string.Join(",", Line(5, 1, 2), Line(6, 2, 3), Line(7, 3, 4), Line(8, 3, 2, "Backward", "退回")) + "],areas:[]}";

        // The process designed through AddFlow1 as the page posts it (info, then save-flow); its XML, as
        // the site saved it, is given to the engine of the tests.
        class Design
        {
            /// <summary>
            /// Name is unique per run and serves as both the process name and the XML file name.
            /// Process holds the value the "info" post returns, which later calls pass as the
            /// ProcessGUID.
            /// </summary>
            public readonly string Name = "Page" + Guid.NewGuid().ToString("N"), Process;
            /// <summary>
            /// Maps activity name to the id attribute in the saved XML. ToDictionary throws on a
            /// repeated name, so the node names in Flow must stay distinct.
            /// </summary>
            public readonly Dictionary<string, string> A;

            public Design()
            {
                // The order matters: "info" creates the process and returns its GUID, and
                // "save-flow" with isadd 0 stores the nodes and lines under that GUID.
                Process = Site.Post(Designer, "AjaxType", "info", "ProcessGUID", "", "ProcessName", Name, "XmlFileName", Name, "XmlFilePath", "Design", "ProcessDescription", "页面");
                Site.Post(Designer, "AjaxType", "save-flow", "ProcessGUID", Process, "isadd", "0", "result", Flow);
                // The leading U+FEFF is removed because XmlDocument.LoadXml rejects a string that
                // starts with it.
                string xml = Site.Get("../WorkflowFiles/Design/" + Name + ".xml").TrimStart('\uFEFF');
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Design"));
                // The copy goes to Data/Design/<Name>.xml, matching the XmlFilePath "Design" and
                // XmlFileName given in the "info" post.
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Design", Name + ".xml"), xml);
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                A = doc.SelectNodes("//Activity").Cast<XmlElement>().ToDictionary(a => a.GetAttribute("name"), a => a.GetAttribute("id"));
            }

            // Starts the process for a new record as 张三; gives its process instance.
            public int Start()
            {
                string record = Guid.NewGuid().ToString();
                Login.As(2);
                // A null Message means the start succeeded. User 2 is the user that Flow assigns
                // to Apply.
                Assert.Null(new DeveloperPackage().DeveloperStartProcess(record, Process, null, 2, "页面").Message);
                // The instance is found again by the record GUID it was started for.
                return new DeveloperPackage().DeveloperGetProcess(record, Process, null).PROCESSINSTANCEID;
            }

            // The tasks of an activity of the instance, latest last: "TaskID user".
            public string[] Tasks(int instance, string activity)
            {
                // || is PostgreSQL string concatenation, so each entry looks like "57 张三", and
                // ordering by TaskID puts the newest task last. An activity name missing from A
                // throws KeyNotFoundException.
                return RepositoryFactory.CreateRepository().Query<string>("select TaskID || ' ' || AssignedToUserName from vwWfActivityInstanceTasks where ProcessInstanceID=@p and ActivityGUID=@a order by TaskID",
                    new { p = instance, a = Guid.Parse(A[activity]) }).ToArray();
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the design once, even when tests run on several
        /// threads.
        /// </summary>
        static readonly Lazy<Design> Designed = new Lazy<Design>(() => new Design());

        [Theory]
        [InlineData("WFDesign/Design/AddFlow.aspx", "<option value=\"Countersign\">")]
        [InlineData("WFDesign/Design/ViewFlow.aspx", "id=\"NOWActivityName\"")]
        [InlineData("Common/NextStep/SelectNextStepZTree.aspx?TaskID=1", "NextStepZTreeJson.ashx")]
        [InlineData("Common/NextStep/SelectAllUsersZtree.aspx", "NextStepZTreeJson.ashx")]
        [InlineData("WFProcessBar/index.aspx?OrderID=none", "<iframe name=\"result\"")]
        [InlineData("WFProcessBar/Result.aspx?orderid=none&pid=", "GetProcess.ashx")]
        public void EachPageOpensWithItsKeyContent(string page, string content)
        {
            // TaskID=1 and OrderID=none need no matching rows; each page only has to render its
            // fixed markup.
            Assert.Contains(content, Site.Get(page));
        }

        [Fact]
        public void AddFlowDesignsAProcessThatShowsAgainStartsAndRuns()
        {
            var d = Designed.Value;
            string page = Site.Get("WFDesign/Design/AddFlow.aspx?ProcessGUID=" + d.Process);
            Assert.Contains("value=\"" + d.Name + "\"", page);
            // The page must rebuild its node map keyed by the saved activity ids, and the backward
            // line must keep its direction and name.
            Assert.Contains("'" + d.A["Check"] + "':{name:'Check'", page);
            Assert.Contains("to:'" + d.A["Apply"] + "',TransitionType:'Backward',name:'退回'", page);
            // Opening the page with CopyProcessGUID must load the same nodes.
            Assert.Contains("name:'Check'", Site.Get("WFDesign/Design/AddFlow.aspx?CopyProcessGUID=" + d.Process));

            int instance = d.Start();
            string apply = d.Tasks(instance, "Apply").Single();
            Assert.EndsWith(" 张三", apply);
            // Running Apply as user 2 moves the instance to Check. Check is expected to go to 李四,
            // its named user, rather than to the role's other member 王五.
            Assert.Null(new DeveloperPackage().DeveloperRunProcess("", "", instance, 2).Message);
            Assert.EndsWith(" 李四", d.Tasks(instance, "Check").Single());
        }

        [Fact]
        public void AddFlowShowsAQuotedNameAndConditionAsSavedAndKeepsThePreviousFileInBackUp()
        {
            DateTime from = DateTime.Now;
            // The name "Bob's step" and the condition text both contain single quotes, so they are
            // written inside double quotes, which Node and Line cannot do.
            var d = new HandlerTests.Design("{initNum:3,title:'Web',nodes:[{id:'#0',name:'Start',type:'start round',Buttons:[],Roles:[],Users:[]},{id:'#1',name:\"Bob's step\",type:'task',Buttons:[],Roles:[],Users:[]}],"
                + "lines:[{id:'#2',from:'#0',to:'#1',conditiontype:'Expression',conditiontext:\"status == 'ok'\"}],areas:[]}");
            string page = Site.Get("WFDesign/Design/AddFlow.aspx?ProcessGUID=" + d.Process);
            Assert.Contains("{name:'Bob\\u0027s step',id:'" + d.A[1] + "'", page);
            Assert.Contains("conditiontext:'status == \\u0027ok\\u0027'", page);
            // The save after "info" moved the file "info" made to BackUp, named by the time of the move.
            var backups = Enumerable.Range(0, (int)(DateTime.Now - from).TotalSeconds + 2).Select(i => from.AddSeconds(i).ToString("yyyy-MM-dd-HH-mm-ss-") + d.Name + ".xml");
            Assert.Contains(backups, name => Site.Send("../WorkflowFiles/BackUp/" + name).StatusCode == System.Net.HttpStatusCode.OK);
        }

        [Fact]
        public void TheNextStepPickerListsTheNextUsersAndItsChoiceRunsTheTask()
        {
            var d = Designed.Value;
            int instance = d.Start();
            // The first field of a "TaskID user" entry is the task id.
            string task = d.Tasks(instance, "Apply").Single().Split(' ')[0];
            Assert.Contains("TaskID=", Site.Get("Common/NextStep/SelectNextStepZTree.aspx?TaskID=" + task));
            var tree = JArray.Parse(Site.Post("Common/NextStep/NextStepZTreeJson.ashx", "TaskID", task));
            // Nodes whose pId is Check's activity id are the users who can take Check. They are
            // its named user 李四 and 王五, who comes in through the role 员工.
            Assert.Equal(new[] { "李四", "王五" }, tree.Where(n => (string)n["pId"] == d.A["Check"]).Select(n => (string)n["name"]).OrderBy(u => u));

            // The page's choice of 王五: "step*userId*userName", joined by '+' within a step and ',' between steps.
            string performers = string.Join(",", tree.Where(n => (string)n["name"] == "王五").GroupBy(n => (string)n["pId"]).Select(g => string.Join("+", g.Select(n => g.Key + "*" + n["id"] + "*" + n["name"]))));
            Assert.Null(new DeveloperPackage().DeveloperRunProcess("", "", instance, 2, null, performers).Message);
            // The chosen performer overrides the default 李四.
            Assert.Equal("王五", d.Tasks(instance, "Check").Single().Split(' ')[1]);
        }

        [Fact]
        public void ViewFlowShowsTheCurrentActivityAndTheLinesTheInstancePassed()
        {
            var d = Designed.Value;
            int instance = d.Start();
            Assert.Null(new DeveloperPackage().DeveloperRunProcess("", "", instance, 2).Message);
            // Login.As(3) acts as 李四, the performer of Check, who sends the instance back to
            // Apply.
            Login.As(3);
            Assert.Null(new DeveloperPackage().DeveloperSendBackProcess("", "", instance, 3).Message);

            // The send-back creates a second Apply task, and Last takes it because Tasks orders by
            // TaskID.
            string task = d.Tasks(instance, "Apply").Last().Split(' ')[0];
            string page = Site.Get("WFDesign/Design/ViewFlow.aspx?ProcessInstanceID=" + instance + "&TaskID=" + task);
            Assert.Contains("<span id=\"NOWActivityName\">Apply#</span>", page);
            Assert.Contains("value=\"" + d.A["Apply"] + "#\"", page);
            Assert.Contains("from:'" + d.A["Apply"] + "',to:'" + d.A["Check"] + "',TransitionType:'Forward',name:'已提交\\u003c-\\u003e被退回'", page);
            Assert.Matches("to:'" + d.A["Apply"] + "',TransitionType:'Forward',name:'已提交'[^}]*marked:true", page);
            // The test expects the backward line 退回 to stay unmarked even though the instance was
            // sent back.
            Assert.Matches("name:'退回',[^}]*marked:false", page);
        }

        [Fact]
        public void IndexShowsTheOrdersTitleAndACardPerProductBesideTheSparePartsCard()
        {
            // The order id is a fresh GUID. Its two detail rows get P_IDs "<order>-1" and
            // "<order>-2", which are the pid values checked below.
            string order = Guid.NewGuid().ToString();
            // No commit is called here; the rows are expected to be committed when the session is
            // disposed.
            using (var session = SessionFactory.CreateSession())
                RepositoryFactory.CreateRepository().Execute(session.Connection,
                    "insert into MKM_ORDER (ORDER_ID, BATCH_CODE, CUSTOMER, PROJECT_NAME, CREATE_DATE) values (@o, 'B7', '东方公司', '一号工程', @d);"
                    + "insert into MKM_ORDER_DETAIL (P_ID, ORDER_ID, MATERIAL_NAME, MATERIAL_NUM, CREATE_DATE) values (@o || '-1', @o, '电机', 2, @d), (@o || '-2', @o, '水泵', 1, @d);"
                    + "insert into MKM_ORDER_ACCESSORY (ORDER_ID, MATERIAL_NAME, MATERIAL_NUM, STATUS) values (@o, '螺栓', 8, 0)",
                    new { o = order, d = DateTime.Now }, session.Transaction);
            string page = Site.Get("WFProcessBar/index.aspx?OrderID=" + order);
            Assert.Contains("订单编号:" + order + ",生产批号:B7", page);
            Assert.Contains("东方公司", page);
            // Each product gets a card carrying its P_ID, and the spare-parts card for 螺栓 carries
            // an empty pid.
            foreach (string card in new[] { "电机</div>", "水泵</div>", "<b>名称:</b>螺栓", "pid='" + order + "-1'", "pid='" + order + "-2'", "pid=''>查看" })
                Assert.Contains(card, page);
        }
    }
}
