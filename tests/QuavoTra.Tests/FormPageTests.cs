/*
 * Drives the form pages over HTTP against a real database and checks the outcome in the workflow
 * tables. A form, its data set, a four-step process on it and a read-only rule are built once
 * through the designer handlers (Design), and the tests share them through Designed. Tests then
 * start instances, post runs, withdrawals and send-backs as the pages' scripts post them, and
 * compare compact strings built by Tasks and Stored. Submit replays a page's hidden state fields
 * so that server-form postbacks are accepted; Page and Site.Send take fields as alternating names
 * and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using QuavoTra.Engine.Data;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The form pages over HTTP (signed in as 张三, user 2): the form designers, the start and run
    /// pages of a form's process and the teaching pages, posting what their scripts post.
    /// </summary>
    public class FormPageTests
    {
        // Start -> Apply (张三; run, withdraw) -> Check (李四; run, send back) -> End, each on form F.
        const string Json = "{initNum:4,title:'Form',nodes:[{id:'#0',name:'Start',type:'start round',open:'F',Buttons:[],Roles:[],Users:[]},"
            + "{id:'#1',name:'Apply',type:'task',open:'F',Buttons:[{Run:'1',RunStratight:'0',Withdraw:'1',SentBack:'0',Reverse:'0',Entrust:'0'}],Roles:[],Users:[{userid:'2',username:'张三'}]},"
            + "{id:'#2',name:'Check',type:'task',open:'F',Buttons:[{Run:'1',RunStratight:'0',Withdraw:'0',SentBack:'1',Reverse:'0',Entrust:'0'}],Roles:[],Users:[{userid:'3',username:'李四'}]},"
            + "{id:'#3',name:'End',type:'end',open:'F'}],lines:[{id:'#4',from:'#0',to:'#1'},{id:'#5',from:'#1',to:'#2'},{id:'#6',from:'#2',to:'#3'}],areas:[]}";

        // The form's HTML, its values table (FORM_DESC) and its element list as the designer's script makes it.
        const string Html = "<input type='text' id='Title' title='标题'/><input type='checkbox' id='Agree' title='同意'/>"
            + "<select id='Who' data-ds='users'></select><input type='button' id='Btn_CisSaveForm' value='保存'/>";
        /// <summary>
        /// The values table must exist before the form names it as its FORM_DESC; "if not exists"
        /// lets the shared database keep it between runs.
        /// </summary>
        const string Table = "create table if not exists FormPageValues (Title varchar(200), Agree varchar(10), Who varchar(100), "
            + "PROCESSINSTANCEID int, FORM_ID int, APPINSTANCEID int, PROCESSGUID varchar(100), UPDATETIME timestamp, CREATETIME timestamp)";

        /// <summary>
        /// Seven GUIDs stand for the placeholders #0 to #6 of Json (four nodes, three lines);
        /// Design puts them in and Tasks maps them back to their indexes.
        /// </summary>
        static readonly Guid[] A = Enumerable.Range(0, 7).Select(i => Guid.NewGuid()).ToArray();
        /// <summary>
        /// Lazy makes Design run at most once per test run; Item1 is the form ID and Item2 the
        /// process GUID, shared by every test here.
        /// </summary>
        static readonly Lazy<Tuple<int, Guid>> Designed = new Lazy<Tuple<int, Guid>>(Design);

        // The form is saved as DragLayout's script saves it, with a data set and Title read-only at Check;
        // the process is designed through AddFlow1 with the form on its activities.
        static Tuple<int, Guid> Design()
        {
            // The table is created in its own session before any page is posted.
            using (var session = SessionFactory.CreateSession())
                RepositoryFactory.CreateRepository().Execute(session.Connection, Table, null, session.Transaction);
            // saveLayout answers with the new form's ID; an empty FORM_ID makes it a new form.
            int form = int.Parse(Page("FormDesignDrag/saveLayout.ashx", "FORM_ID", "", "FORM_NAME", "Apply", "FORM_DESC", "FormPageValues", "LAYOUT", Html, "LAYOUTHTML", Html,
                "LAYOUTHTMLElement", Values("", "false", "", true)));
            // The data set named users is the one DragLayout2 later offers in its lists.
            Assert.Equal("1", Page("FormDesignDrag/saveDB.ashx", "DataSetOrPara", "DataSet_Save", "FORM_ID", form, "DS_NAME", "users", "DS_SQL", "select uBID, uName from Wf_Demo_User"));
            string name = "Form" + Guid.NewGuid().ToString("N");
            // The info call creates the process and answers with its GUID; a fresh name keeps runs
            // from clashing.
            var process = Guid.Parse(Page("WFDesign/Design/AddFlow1.ashx", "AjaxType", "info", "ProcessName", name, "XmlFileName", name, "XmlFilePath", "Web"));
            // Each open:'F' becomes the new form ID and each #i becomes A[i].
            string json = Enumerable.Range(0, 7).Aggregate(Json.Replace("open:'F'", "open:'" + form + "'"), (t, i) => t.Replace("#" + i, A[i].ToString()));
            Page("WFDesign/Design/AddFlow1.ashx", "AjaxType", "save-flow", "ProcessGUID", process, "isadd", "0", "result", json);
            // The rule is set on A[2], the Check activity, for the Title control only.
            Assert.Equal("1", Page("WFDesign/GooFlow0.7/GetAddFormRole.ashx", "GetAdd", "Add", "FORM_ID", form, "PROCESSGUID", process, "ACTIVITYGUID", A[2],
                "ISREADONLY", "true", "ISHIDE", "false", "REGULAREX", "", "CONTROLID", "Title"));
            return Tuple.Create(form, process);
        }

        static IEnumerable<T> Query<T>(string sql, int p) { return RepositoryFactory.CreateRepository().Query<T>(sql, new { p }); }

        // The process's tasks (activity, state, user) and links (from-to:type), in order, activities by number.
        static string Tasks(int instance)
        {
            // String concatenation with || yields rows such as "A[1] 1 2" and "A[0]-A[1]:1",
            // joined by commas and split by " | ".
            string s = string.Join(",", Query<string>("select ActivityGUID || ' ' || TaskState || ' ' || AssignedToUserID from vwWfActivityInstanceTasks where ProcessInstanceID=@p order by TaskID", instance))
                + " | " + string.Join(",", Query<string>("select FromActivityGUID || '-' || ToActivityGUID || ':' || TransitionType from WfTransitionInstance where ProcessInstanceID=@p order by TransitionInstanceID", instance));
            // For example "A[1] 1 2" becomes "1 1 2".
            return Enumerable.Range(0, 7).Aggregate(s, (t, i) => t.Replace(A[i].ToString(), i.ToString()));
        }

        /// <summary>
        /// Single fails the test unless exactly one task of the instance has TaskState 1, the state
        /// of the task waiting to run.
        /// </summary>
        static int OpenTask(int instance) { return Query<int>("select TaskID from vwWfActivityInstanceTasks where ProcessInstanceID=@p and TaskState=1", instance).Single(); }

        // 张三 chosen at Check.
        static readonly string Performers = A[2] + "*2*张三";

        static string Page(string path, params object[] fields) { return Site.Body(Site.Send(path, fields)); }

        // Posts a page's server form as a browser does: with the hidden state fields of its GET.
        static HttpResponseMessage Submit(string path, params object[] fields)
        {
            // Picks every hidden field whose name starts with two underscores from the GET and
            // puts them before the given fields.
            var state = Regex.Matches(Page(path), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
                .SelectMany(m => new object[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) });
            return Site.Send(path, state.Concat(fields).ToArray());
        }

        // The process instance that a post's redirect to ViewFlow names.
        static int Redirected(HttpResponseMessage response)
        {
            // The response is disposed once the redirect has been read.
            using (response)
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                // Fails unless the post answers 302 with a ViewFlow location carrying the instance
                // number.
                return int.Parse(Regex.Match(response.Headers.Location.ToString(), "ViewFlow.aspx\\?ProcessInstanceID=(\\d+)").Groups[1].Value);
            }
        }

        // The form's values as the pages' script posts them in txt_flowhtml (the designer's element list with the button).
        static string Values(string title, string agree, string who, bool button = false)
        {
            // Values("Hello", "true", "3") gives count 3 and a list with Title "Hello", Agree
            // checked "true" and Who "3"; with button, a fourth entry and count 4.
            return ("{'count':'" + (button ? 4 : 3) + "','list':[{'id':'Title','name':'标题','type':'text','value':'" + title + "'},{'id':'Agree','name':'同意','type':'checkbox','value':'on','checked':'" + agree
                + "'},{'id':'Who','name':'Who','type':'select-one','value':'" + who + "'}" + (button ? ",{'id':'Btn_CisSaveForm','name':'Btn_CisSaveForm','type':'button','value':'保存'}" : "") + "]}").Replace('\'', '"');
        }

        // The workflow buttons that BehaviorHtml renders.
        static string Buttons(string page) { return string.Join(" ", Regex.Matches(page, "name=\"Btn_(\\w+)Process\"").Cast<Match>().Select(m => m.Groups[1].Value)); }

        static string Stored(int instance)
        {
            // Single expects exactly one values row per instance.
            return Query<string>("select Title || ' ' || Agree || ' ' || Who from FormPageValues where PROCESSINSTANCEID=@p", instance).Single();
        }

        [Fact]
        public void TheDesignersAndTheTeachingStartPageOpen()
        {
            Assert.Contains("saveLayout.ashx", Page("FormDesignDrag/DragLayout.aspx"));
            // DragLayout2 lists the form's data sets after a blank entry, for text boxes and drop-downs.
            string page = Page("FormDesignDrag/DragLayout2.aspx?INI_FORM_ID=" + Designed.Value.Item1);
            Assert.Equal(2, Regex.Matches(page, "<option value=\"\"></option>\\s*<option value=\"users\">users</option>").Count);
            Assert.Contains("id=\"DsField\"", page);
            // The teaching start page lists this process GUID as a choice.
            Assert.Contains("value=\"06ae1d18-8bdb-4610-8a07-a41a0130de4b\"", Page("StartProcess.aspx"));
        }

        [Fact]
        public void AFormsProcessStartsThroughProcessStartAndItsTasksRunWithdrawAndSendBackThroughProcessRun()
        {
            string start = Page("FormDesignDrag/ProcessStart.aspx?ProcessGUID=" + Designed.Value.Item2);
            Assert.Contains(Html, start);
            Assert.Contains("张三", start);
            Assert.Contains("FlowTitle_server", start);
            // The start posts the title, the values and the save button's name, which selects the
            // start action.
            int instance = Redirected(Submit("FormDesignDrag/ProcessStart.aspx?ProcessGUID=" + Designed.Value.Item2,
                "FlowTitle_server", "Mine", "txt_flowhtml", Values("Hello", "true", "3"), "Btn_CisSaveForm_server", "发起"));
            // Only Apply (1) is open (state 1) for user 2, reached from Start by a link of type 1.
            Assert.Equal("1 1 2 | 0-1:1", Tasks(instance));
            Assert.Equal("Hello true 3", Stored(instance));
            // The stored AppName ends with the posted title after a closing bracket.
            Assert.EndsWith("]Mine", Query<string>("select AppName from WfProcessInstance where ProcessInstanceID=@p", instance).Single());

            int app = Query<int>("select AppInstanceID from WfProcessInstance where ProcessInstanceID=@p", instance).Single();
            Func<int, string> run = task => "FormDesignDrag/ProcessRun.aspx?AppInstanceID=" + app + "&ProcessInstanceID=" + instance + "&TaskID=" + task + "&TasksType=3";
            int apply = OpenTask(instance);
            string page = Page(run(apply));
            Assert.Contains(Html, page);
            // The saved values are embedded in the page as an escaped JSON string.
            Assert.Contains("\\\"value\\\":\\\"Hello\\\"", page);
            Assert.Contains("SelectNextStepZTree.aspx?TaskID=" + apply, page);
            // Withdraw shows because Apply's buttons set Withdraw to 1 and SentBack to 0.
            Assert.Equal("Run Withdraw Resume Suspended Canceled Discarded", Buttons(page));
            // A task that doesn't exist opens no form.
            Assert.DoesNotContain(Html, Page(run(int.MaxValue)));

            Redirected(Site.Send(run(apply), "txt_flowhtml", Values("World", "false", "2"), "PerformersJSON", Performers, "Btn_RunProcess", "提交"));
            // Apply moves to state 4 and a Check task opens in state 1 for user 2, the chosen
            // performer.
            Assert.Equal("1 4 2,2 1 2 | 0-1:1,1-2:1", Tasks(instance));
            Assert.Equal("World false 2", Stored(instance));
            // Withdrawing from Apply posts empty values and no performers.
            Redirected(Site.Send(run(apply), "txt_flowhtml", "", "PerformersJSON", "", "Btn_WithdrawProcess", "撤回"));
            // The Check task goes to state 8, a new Apply task opens, and the backward link 2-1
            // has type 2.
            Assert.Equal("1 4 2,2 8 2,1 1 2 | 0-1:1,1-2:1,2-1:2", Tasks(instance));

            Redirected(Site.Send(run(OpenTask(instance)), "txt_flowhtml", Values("Again", "true", "2"), "PerformersJSON", Performers, "Btn_RunProcess", "提交"));
            int check = OpenTask(instance);
            page = Page(run(check));
            // The read-only rule for Title is embedded in the Check page.
            Assert.Contains("\\\"CONTROLID\\\":\\\"Title\\\"", page);
            Assert.Equal("Run SentBack Resume Suspended Canceled Discarded", Buttons(page));
            // Title is read-only at Check: its posted value is not kept.
            Redirected(Site.Send(run(check), "txt_flowhtml", Values("Lost", "false", "1"), "PerformersJSON", "", "Btn_SentBackProcess", "送回"));
            // The second forward run adds 1-2:1; send-back leaves Check in state 16 and reopens
            // Apply through 2-1:2.
            Assert.Equal("1 4 2,2 8 2,1 4 2,2 16 2,1 1 2 | 0-1:1,1-2:1,2-1:2,1-2:1,2-1:2", Tasks(instance));
            // Title keeps "Again" from the earlier run, while Agree and Who take the posted
            // "false" and "1".
            Assert.Equal("Again false 1", Stored(instance));
        }

        [Fact]
        public void StartProcessStartsAndRecordsADemoRowThatRunProcessTeachShowsRunsAndSendsBack()
        {
            // The process's page is form F with the teaching page, which ProcessRun shows in its frame.
            var d = new HandlerTests.Design(Json.Replace("open:'F'", "open:'0'"));
            // The form value joins the form ID and the teaching page's path with a hash.
            Page("WFDesign/Design/AddFlow1.ashx", "AjaxType", "save-form", "ProcessGUID", d.Process, "FORM_ID", Designed.Value.Item1 + "#../RunProcessTeach.aspx");
            string title = "Teach" + Guid.NewGuid().ToString("N");
            Assert.Contains("流程启动成功", Site.Body(Submit("StartProcess.aspx", "ProcessGUID", d.Process, "TB_Title", title, "TB_InstrumentName", "天平", "TB_Price", "12.50", "TB_Detail", "称重", "Btn_StartProcess", "启动流程")));
            // row[0] is the process GUID, row[1] the price and row[2] the ID used below as
            // AppInstanceID.
            var row = RepositoryFactory.CreateRepository().Query<string>("select ProcessGUID || ' ' || Price || ' ' || ID from WF_DEMO_TEST where Title=@t", new { t = title }).Single().Split(' ');
            Assert.Equal(d.Process + " 12.50", row[0] + " " + row[1]);
            // A price that is no number starts no process.
            Assert.Contains("流程启动失败", Site.Body(Submit("StartProcess.aspx", "ProcessGUID", d.Process, "TB_Title", title, "TB_InstrumentName", "天平", "TB_Price", "12元", "TB_Detail", "称重", "Btn_StartProcess", "启动流程")));
            // The failed start added no instance, so the first start's instance is the only one.
            Assert.Equal(1, RepositoryFactory.CreateRepository().Query<int>("select count(*) from WfProcessInstance where ProcessGUID=@g", new { g = d.Process }).Single());
            int instance = Query<int>("select ProcessInstanceID from WfProcessInstance where AppInstanceID=@p", int.Parse(row[2])).Single();
            // The frame's source is read again each time, since it depends on the open task.
            Func<string> teach = () => Regex.Match(Page("FormDesignDrag/ProcessRun.aspx?AppInstanceID=" + row[2] + "&ProcessInstanceID=" + instance + "&TaskID=" + OpenTask(instance) + "&TasksType=3"),
                "<iframe id=\"OutFrame\" src=\"\\.\\./([^\"]+)\"").Groups[1].Value;

            string page = Page(teach());
            Assert.True(page.Contains(title) && page.Contains("天平") && page.Contains("12.50") && page.Contains("称重") && page.Contains("非退回但运行到该步骤"));
            Assert.Equal("Run Withdraw Resume Suspended Canceled Discarded", Buttons(page));
            // The page posts an empty value list (it has no designed form).
            Page(teach(), "txt_flowhtml", "{\"count\":\"0\",\"list\":[]}", "PerformersJSON", d.A[2] + "*2*张三", "Btn_RunProcess", "提交");
            Assert.Equal(d.Task(instance, 2), OpenTask(instance));
            Page(teach(), "txt_flowhtml", "{\"count\":\"0\",\"list\":[]}", "PerformersJSON", "", "Btn_SentBackProcess", "送回");
            // After the send-back the teaching page shows its IsSendBack text.
            Assert.Contains("是否被退回就是使用IsSendBack", Page(teach()));
        }
    }
}
