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
        static readonly string Root = Environment.GetEnvironmentVariable("QT_SITEURL");
        static readonly HttpClient Web = SignedIn();
        const string Empty = "{\"count\":\"0\",\"list\":[]}";

        // Start -> Apply (张三; run, withdraw) -> Check (李四; run, send back) -> End, each on form F.
        const string Json = "{initNum:4,title:'Form',nodes:[{id:'#0',name:'Start',type:'start round',open:'F',Buttons:[],Roles:[],Users:[]},"
            + "{id:'#1',name:'Apply',type:'task',open:'F',Buttons:[{Run:'1',RunStratight:'0',Withdraw:'1',SentBack:'0',Reverse:'0',Entrust:'0'}],Roles:[],Users:[{userid:'2',username:'张三'}]},"
            + "{id:'#2',name:'Check',type:'task',open:'F',Buttons:[{Run:'1',RunStratight:'0',Withdraw:'0',SentBack:'1',Reverse:'0',Entrust:'0'}],Roles:[],Users:[{userid:'3',username:'李四'}]},"
            + "{id:'#3',name:'End',type:'end',open:'F'}],lines:[{id:'#4',from:'#0',to:'#1'},{id:'#5',from:'#1',to:'#2'},{id:'#6',from:'#2',to:'#3'}],areas:[]}";

        // The form's HTML, its values table (FORM_DESC) and its element list as the designer's script makes it.
        const string Html = "<input type='text' id='Title' title='标题'/><input type='checkbox' id='Agree' title='同意'/>"
            + "<select id='Who' data-ds='users'></select><input type='button' id='Btn_CisSaveForm' value='保存'/>";
        const string Table = "create table if not exists FormPageValues (Title varchar(200), Agree varchar(10), Who varchar(100), "
            + "PROCESSINSTANCEID int, FORM_ID int, APPINSTANCEID int, PROCESSGUID varchar(100), UPDATETIME timestamp, CREATETIME timestamp)";

        class Design
        {
            public int Form;
            public Guid Process;
            public Guid[] A = Enumerable.Range(0, 7).Select(i => Guid.NewGuid()).ToArray();

            // The form is saved as DragLayout's script saves it, with a data set and Title read-only at
            // Check; the process is designed through AddFlow1 with the form on its activities.
            public Design()
            {
                using (var session = SessionFactory.CreateSession())
                    RepositoryFactory.CreateRepository().Execute(session.Connection, Table, null, session.Transaction);
                Form = int.Parse(Body(Send("FormDesignDrag/saveLayout.ashx", "FORM_ID", "", "FORM_NAME", "Apply", "FORM_DESC", "FormPageValues", "LAYOUT", Html, "LAYOUTHTML", Html,
                    "LAYOUTHTMLElement", Values("", "false", "", true))));
                Assert.Equal("1", Body(Send("FormDesignDrag/saveDB.ashx", "DataSetOrPara", "DataSet_Save", "FORM_ID", Form, "DS_NAME", "users", "DS_SQL", "select uBID, uName from Wf_Demo_User")));
                string name = "Form" + Guid.NewGuid().ToString("N");
                Process = Guid.Parse(Body(Send("WFDesign/Design/AddFlow1.ashx", "AjaxType", "info", "ProcessName", name, "XmlFileName", name, "XmlFilePath", "Web")));
                string json = Enumerable.Range(0, 7).Aggregate(Json.Replace("open:'F'", "open:'" + Form + "'"), (s, i) => s.Replace("#" + i, A[i].ToString()));
                Body(Send("WFDesign/Design/AddFlow1.ashx", "AjaxType", "save-flow", "ProcessGUID", Process, "isadd", "0", "result", json));
                Assert.Equal("1", Body(Send("WFDesign/GooFlow0/_7/GetAddFormRole.ashx", "GetAdd", "Add", "FORM_ID", Form, "PROCESSGUID", Process, "ACTIVITYGUID", A[2],
                    "ISREADONLY", "true", "ISHIDE", "false", "REGULAREX", "", "CONTROLID", "Title")));
            }

            // The process's tasks (activity, state, user) and links (from-to:type), in order, activities by number.
            public string Tasks(int instance)
            {
                var repository = RepositoryFactory.CreateRepository();
                string s = string.Join(",", repository.Query<string>("select ActivityGUID || ' ' || TaskState || ' ' || AssignedToUserID from vwWfActivityInstanceTasks where ProcessInstanceID=@p order by TaskID", new { p = instance }))
                    + " | " + string.Join(",", repository.Query<string>("select FromActivityGUID || '-' || ToActivityGUID || ':' || TransitionType from WfTransitionInstance where ProcessInstanceID=@p order by TransitionInstanceID", new { p = instance }));
                return Enumerable.Range(0, 7).Aggregate(s, (t, i) => t.Replace(A[i].ToString(), i.ToString()));
            }

            public int OpenTask(int instance)
            {
                return RepositoryFactory.CreateRepository().Query<int>("select TaskID from vwWfActivityInstanceTasks where ProcessInstanceID=@p and TaskState=1", new { p = instance }).Single();
            }

            // 张三 chosen at Check.
            public string Performers { get { return A[2] + "*2*张三"; } }
        }

        static readonly Lazy<Design> Designed = new Lazy<Design>(() => new Design());

        static HttpClient SignedIn()
        {
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
            client.GetAsync(Root + "/Frame/Login.aspx?UserID=2&ReturnUrl=%2F").Result.Dispose();
            return client;
        }

        // GETs a path under QuavoTra.Web, or POSTs the fields (name, value, …) to it.
        static HttpResponseMessage Send(string path, params object[] fields)
        {
            string url = Root + "/QuavoTra.Web/" + path;
            if (fields.Length == 0) return Web.GetAsync(url).Result;
            return Web.PostAsync(url, new FormUrlEncodedContent(Enumerable.Range(0, fields.Length / 2)
                .Select(i => new KeyValuePair<string, string>(fields[2 * i].ToString(), fields[2 * i + 1].ToString())))).Result;
        }

        static string Body(HttpResponseMessage response)
        {
            using (response)
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        // Posts a page's server form as a browser does: with the hidden state fields of its GET.
        static HttpResponseMessage Submit(string path, params object[] fields)
        {
            var state = Regex.Matches(Body(Send(path)), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
                .SelectMany(m => new object[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) });
            return Send(path, state.Concat(fields).ToArray());
        }

        // The process instance that a post's redirect to ViewFlow names.
        static int Redirected(HttpResponseMessage response)
        {
            using (response)
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                return int.Parse(Regex.Match(response.Headers.Location.ToString(), "ViewFlow.aspx\\?ProcessInstanceID=(\\d+)").Groups[1].Value);
            }
        }

        // The form's values as the pages' script posts them in txt_flowhtml (the designer's element list with the button).
        static string Values(string title, string agree, string who, bool button = false)
        {
            var list = new List<string> { "{\"id\":\"Title\",\"name\":\"标题\",\"type\":\"text\",\"value\":\"" + title + "\"}",
                "{\"id\":\"Agree\",\"name\":\"同意\",\"type\":\"checkbox\",\"value\":\"on\",\"checked\":\"" + agree + "\"}", "{\"id\":\"Who\",\"name\":\"Who\",\"type\":\"select-one\",\"value\":\"" + who + "\"}" };
            if (button) list.Add("{\"id\":\"Btn_CisSaveForm\",\"name\":\"Btn_CisSaveForm\",\"type\":\"button\",\"value\":\"保存\"}");
            return "{\"count\":\"" + list.Count + "\",\"list\":[" + string.Join(",", list) + "]}";
        }

        static string Stored(int instance)
        {
            return RepositoryFactory.CreateRepository().Query<string>("select Title || ' ' || Agree || ' ' || Who from FormPageValues where PROCESSINSTANCEID=@p", new { p = instance }).Single();
        }

        [Fact]
        public void TheDesignersAndTheTeachingStartPageOpen()
        {
            var d = Designed.Value;
            Assert.Contains("saveLayout.ashx", Body(Send("FormDesignDrag/DragLayout.aspx")));
            // DragLayout2 lists the form's data sets after a blank entry, for text boxes and drop-downs.
            string page = Body(Send("FormDesignDrag/DragLayout2.aspx?INI_FORM_ID=" + d.Form));
            Assert.Equal(2, Regex.Matches(page, "<option value=\"\"></option>\\s*<option value=\"users\">users</option>").Count);
            Assert.Contains("id=\"DsField\"", page);
            Assert.Contains("value=\"06ae1d18-8bdb-4610-8a07-a41a0130de4b\"", Body(Send("StartProcess.aspx")));
        }

        [Fact]
        public void AFormsProcessStartsThroughProcessStartAndItsTasksRunWithdrawAndSendBackThroughProcessRun()
        {
            var d = Designed.Value;
            string start = Body(Send("FormDesignDrag/ProcessStart.aspx?ProcessGUID=" + d.Process));
            Assert.Contains(Html, start);
            Assert.Contains("张三", start);
            Assert.Contains("FlowTitle_server", start);
            int instance = Redirected(Submit("FormDesignDrag/ProcessStart.aspx?ProcessGUID=" + d.Process,
                "FlowTitle_server", "Mine", "txt_flowhtml", Values("Hello", "true", "3"), "Btn_CisSaveForm_server", "发起"));
            Assert.Equal("1 1 2 | 0-1:1", d.Tasks(instance));
            Assert.Equal("Hello true 3", Stored(instance));
            Assert.EndsWith("]Mine", RepositoryFactory.CreateRepository().Query<string>("select AppName from WfProcessInstance where ProcessInstanceID=@p", new { p = instance }).Single());

            int app = RepositoryFactory.CreateRepository().Query<int>("select AppInstanceID from WfProcessInstance where ProcessInstanceID=@p", new { p = instance }).Single();
            Func<int, string> run = task => "FormDesignDrag/ProcessRun.aspx?AppInstanceID=" + app + "&ProcessInstanceID=" + instance + "&TaskID=" + task + "&TasksType=3";
            int apply = d.OpenTask(instance);
            string page = Body(Send(run(apply)));
            Assert.Contains(Html, page);
            Assert.Contains("\\\"value\\\":\\\"Hello\\\"", page);
            Assert.Contains("SelectNextStepZTree.aspx?TaskID=" + apply, page);
            Assert.True(page.Contains("name=\"Btn_RunProcess\"") && page.Contains("name=\"Btn_WithdrawProcess\"") && !page.Contains("name=\"Btn_SentBackProcess\""));

            Redirected(Send(run(apply), "txt_flowhtml", Values("World", "false", "2"), "PerformersJSON", d.Performers, "Btn_RunProcess", "提交"));
            Assert.Equal("1 4 2,2 1 2 | 0-1:1,1-2:1", d.Tasks(instance));
            Assert.Equal("World false 2", Stored(instance));
            Redirected(Send(run(apply), "txt_flowhtml", "", "PerformersJSON", "", "Btn_WithdrawProcess", "撤回"));
            Assert.Equal("1 4 2,2 8 2,1 1 2 | 0-1:1,1-2:1,2-1:2", d.Tasks(instance));

            Redirected(Send(run(d.OpenTask(instance)), "txt_flowhtml", Values("Again", "true", "2"), "PerformersJSON", d.Performers, "Btn_RunProcess", "提交"));
            int check = d.OpenTask(instance);
            page = Body(Send(run(check)));
            Assert.Contains("\\\"CONTROLID\\\":\\\"Title\\\"", page);
            Assert.True(page.Contains("name=\"Btn_SentBackProcess\"") && !page.Contains("name=\"Btn_WithdrawProcess\""));
            // Title is read-only at Check: its posted value is not kept.
            Redirected(Send(run(check), "txt_flowhtml", Values("Lost", "false", "1"), "PerformersJSON", "", "Btn_SentBackProcess", "送回"));
            Assert.Equal("1 4 2,2 8 2,1 4 2,2 16 2,1 1 2 | 0-1:1,1-2:1,2-1:2,1-2:1,2-1:2", d.Tasks(instance));
            Assert.Equal("Again false 1", Stored(instance));
        }

        [Fact]
        public void StartProcessStartsAndRecordsADemoRowThatRunProcessTeachShowsRunsAndSendsBack()
        {
            var d = Designed.Value;
            string title = "Teach" + Guid.NewGuid().ToString("N");
            Assert.Contains("流程启动成功", Body(Submit("StartProcess.aspx", "ProcessGUID", d.Process, "TB_Title", title, "TB_InstrumentName", "天平", "TB_Price", "12.50", "TB_Detail", "称重", "Btn_StartProcess", "启动流程")));
            var row = RepositoryFactory.CreateRepository().Query<string>("select ProcessGUID || ' ' || Price || ' ' || ID from WF_DEMO_TEST where Title=@t", new { t = title }).Single().Split(' ');
            Assert.Equal(d.Process + " 12.50", row[0] + " " + row[1]);
            int instance = RepositoryFactory.CreateRepository().Query<int>("select ProcessInstanceID from WfProcessInstance where AppInstanceID=@a", new { a = int.Parse(row[2]) }).Single();
            Func<string> teach = () => "RunProcessTeach.aspx?AppInstanceID=" + row[2] + "&ProcessInstanceID=" + instance + "&TaskID=" + d.OpenTask(instance);

            string page = Body(Send(teach()));
            Assert.True(page.Contains(title) && page.Contains("天平") && page.Contains("12.50") && page.Contains("称重") && page.Contains("非退回但运行到该步骤"));
            Assert.Contains("name=\"Btn_RunProcess\"", page);
            // The page posts an empty value list (it has no designed form).
            Body(Send(teach(), "txt_flowhtml", Empty, "PerformersJSON", d.Performers, "Btn_RunProcess", "提交"));
            Assert.Equal("1 4 2,2 1 2 | 0-1:1,1-2:1", d.Tasks(instance));
            Body(Send(teach(), "txt_flowhtml", Empty, "PerformersJSON", "", "Btn_SentBackProcess", "送回"));
            Assert.Contains("是否被退回就是使用IsSendBack", Body(Send(teach())));
        }
    }
}
