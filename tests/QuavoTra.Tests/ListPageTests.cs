/*
 * Drives the web pages over HTTP the way a browser would. Pages are fetched, and each form is
 * re-posted with its hidden fields so that page state carries from one click to the next. `Row`
 * finds a grid row's JSON checkbox value to post as a selection, and `Direct` calls a page's
 * direct method. Every assertion then checks the returned HTML or script, or the database behind
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using Newtonsoft.Json.Linq;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Data;
using QuavoTra.Helper;
using QuavoTra.Helper.Entity;
using QuavoTra.Message;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The home, the task lists, the grid and test pages of the Ext.NET stand-in, the statistics and the
    /// reminders, over HTTP as user 2 (张三), on processes designed through AddFlow1 (HandlerTests.Design).
    /// </summary>
    public class ListPageTests
    {
        // The fields a browser posts with a page's form: its hidden fields, then the given ones.
        static string Submit(string path, string page, params object[] fields)
        {
            // The pattern expects the attributes in the order name, id, value, and captures the
            // name and the value. Values are HTML-decoded, so an encoded `&quot;` is posted back
            // as a plain quote. Each match is flattened into a name followed by its value.
            var hidden = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .SelectMany(m => new object[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) });
            return Site.Post(path, hidden.Concat(fields).ToArray());
        }

        // The value of the grid row's checkbox (the row as JSON) whose field has the value; null where none.
        static string Row(string page, string field, object value)
        {
            // Each checkbox value is one grid row serialized as JSON. The row's field is compared
            // with `value.ToString()`, so an int TaskID and a Guid ProcessGUID both match through
            // their text. `FirstOrDefault` returns null when no row has that value.
            return Regex.Matches(page, "name=\"GridDevice\\$sel\" value=\"([^\"]*)\"").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value))
                .FirstOrDefault(r => (string)JObject.Parse(r)[field] == value.ToString());
        }

        // A call of a [DirectMethod] as the stand-in's App.direct posts it; its {result, script}.
        static JObject Direct(string path, string method, string arg)
        {
            // The page is fetched first so that its hidden state is posted along with the method
            // name and argument. The response body is the JSON object that holds `result` and
            // `script`.
            return JObject.Parse(Submit(path, Site.Get(path), "__ExtMethod", method, "__ExtArg", arg));
        }

        [Theory]
        [InlineData("Layout/ListTemplate.aspx?TasksType=4", "var type = \"4\"")]
        [InlineData("TaskList/AllTaskList.aspx", "id=\"RunProcessStratight_Batch\"")]
        [InlineData("TaskList/FormList.aspx", "App.direct.Delete = function")]
        [InlineData("TaskList/ProcessList.aspx", "App.direct.RefreshTree = function")]
        [InlineData("TempFile/TestProcess.aspx", "<option value=\"2\">流程实例ID</option>")]
        [InlineData("TempFile/ShowTasks.aspx", "name=\"inputDayFrom\"")]
        [InlineData("Remind/UserMessage.aspx", "<th>内容</th>")]
        [InlineData("FormDesignDrag/BarCode.aspx", "id=\"form1\"")]
        public void EachPageOpens(string path, string content)
        {
            // Each page is judged open when its marker text appears, which is a field, a script
            // function or a fixed label particular to that page.
            Assert.Contains(content, Site.Get(path));
        }

        [Fact]
        public void LayoutLinksEveryTaskListAndTheScreens()
        {
            string page = Site.Get("Layout/Layout.aspx");
            // `TasksType.Other` is the only task type that has no list link. For example, a type
            // whose value is 4 must appear as `href="ListTemplate.aspx?TasksType=4"`.
            foreach (int type in Enum.GetValues(typeof(TasksType)))
                if (type != (int)TasksType.Other) Assert.Contains("href=\"ListTemplate.aspx?TasksType=" + type + "\"", page);
            foreach (string screen in new[] { "TaskList/AllTaskList", "TaskList/ProcessList", "TaskList/FormList", "WFDesign/Design/AddFlow", "FormDesignDrag/DragLayout2",
                "TempFile/ShowTasks", "TempFile/TestProcess", "StartProcess", "Remind/UserMessage" })
                Assert.Contains("href=\"../" + screen + ".aspx\"", page);
        }

        [Fact]
        public void AllTaskListsBatchButtonsActOnTheSelectedTasks()
        {
            var d = new HandlerTests.Design();
            // Two separate instances are started, so the task marked as read and the task that is
            // run cannot affect each other.
            int read = d.Start(), run = d.Start();
            string path = "TaskList/AllTaskList.aspx?PROCESSGUID=" + d.Process, page = Site.Get(path);
            // Posting a batch button with no row selected returns a warning instead of acting.
            Assert.Contains("请至少选择一条需要保存的数据", Submit(path, page, "SendBack_Batch", "1"));

            // Each click reads the grid again: a task read or run leaves the list of pending tasks.
            page = Submit(path, page, "SetRead_Batch", "1", "GridDevice$sel", Row(page, "TaskID", d.Task(read, 1)));
            // A task that has been set as read is stored with TaskState 2.
            Assert.Equal(2, RepositoryFactory.CreateRepository().Query<int>("select TaskState from WfTasks where TaskID=@t", new { t = d.Task(read, 1) }).Single());
            Assert.Null(Row(page, "TaskID", d.Task(read, 1)));
            // `Row` reads the page returned by the previous click. This means the selection comes
            // from the refreshed grid, just as a browser would post it.
            page = Submit(path, page, "RunProcessStratight_Batch", "1", "GridDevice$sel", Row(page, "TaskID", d.Task(run, 1)));
            Assert.Contains("共批量完成1条任务", page);
            // Running the first step creates the task of the second step, so `d.Task(run, 2)`
            // becomes a positive id.
            Assert.True(d.Task(run, 2) > 0);
            Assert.Null(Row(page, "TaskID", d.Task(run, 1)));
        }

        [Fact]
        public void FormListDeletesTheSelectedForms()
        {
            // A unique name means the later absence checks can only concern this form.
            string name = "Del" + Guid.NewGuid().ToString("N");
            string id = Site.Post("FormDesignDrag/saveLayout.ashx", "FORM_NAME", name, "FORM_DESC", "", "LAYOUT", "", "LAYOUTHTML", "<input id='T'/>",
                "LAYOUTHTMLElement", "{count:'1',list:[{id:'T',name:'T',type:'text'}]}");
            string row = Row(Site.Get("TaskList/FormList.aspx"), "FORM_ID", id);
            // The direct method takes a JSON array of the selected rows, here an array holding a
            // single row.
            var answer = Direct("TaskList/FormList.aspx", "Delete", "[" + row + "]");
            Assert.Contains("删除成功", (string)answer["script"]);
            // The script returned after deleting must no longer mention the form's name.
            Assert.DoesNotContain(name, (string)answer["script"]);
            Assert.DoesNotContain(new FormHelper.WfFormLayout().GetFormList(), f => f.FORM_ID.ToString() == id);
        }

        [Fact]
        public void ProcessListDeletesTheSelectedProcessesAndGivesTheCategoryTree()
        {
            var d = new HandlerTests.Design();
            string row = Row(Site.Get("TaskList/ProcessList.aspx"), "ProcessGUID", d.Process);
            Assert.Contains("删除成功", (string)Direct("TaskList/ProcessList.aspx", "Delete", "[" + row + "]")["script"]);
            Assert.Null(new ProcessManager().GetById(d.Process));

            string sort = "Sort" + Guid.NewGuid().ToString("N");
            new SortHelper().Add(new SortHelper.WFSORT { SORT_NAME = sort, SORT_TYPE = "1" });
            // `RefreshTree` returns the category tree as a JSON string. Its single root node holds
            // every category as a child, including the one just added.
            var root = JArray.Parse((string)Direct("TaskList/ProcessList.aspx", "RefreshTree", "1")["result"]).Single();
            Assert.Equal("所有分类 False", root["text"] + " " + root["checked"]);
            Assert.Contains(root["children"], n => (string)n["text"] == sort);
        }

        [Fact]
        public void TestProcessButtonsStartGetTheNextStepRunAndWithdrawARecord()
        {
            var d = new HandlerTests.Design();
            string record = Guid.NewGuid().ToString(), path = "TempFile/TestProcess.aspx", page = Site.Get(path), performers = "";
            // Each click posts the same fields plus the chosen button, and stores the response in
            // `page`, so the next click sends that response's hidden state. `performers` is
            // captured by the lambda, which means the value assigned after `Button1` is the one
            // posted by later clicks.
            Func<string, string> click = button => page = Submit(path, page, "PROCESSGUID_SELECT", d.Process, "IDType", "1", "Text_RECORDGUID", record,
                "TextField1", performers, "TextField2", "", button, "1");
            // Reads the activity the record currently stands at, through the developer API instead
            // of the page.
            Func<Guid> at = () => Guid.Parse(new DeveloperPackage().DeveloperGetProcess(record, d.Process.ToString(), null).ACTIVITYGUID);
            Assert.Contains("<option value=\"" + d.Process + "\">" + d.Name + "</option>", page);

            click("Btn_StartProcess");
            Assert.Equal(d.A[1], at());
            // `Button1` fills `TextField1` with the next step's performers in the form
            // `activityGUID*userID*userName`. That text is posted back as-is when the step is run.
            click("Button1");
            performers = WebUtility.HtmlDecode(Regex.Match(page, "name=\"TextField1\" value=\"([^\"]*)\"").Groups[1].Value);
            Assert.Equal(d.A[2] + "*3*李四", performers);
            click("Btn_RunProcess");
            Assert.Equal(d.A[2], at());
            click("Btn_Withdraw");
            Assert.Equal(d.A[1], at());
            // The view button answers with a script that calls `View` with the record's process
            // instance id.
            Assert.Contains("View(" + new DeveloperPackage().DeveloperGetProcess(record, d.Process.ToString(), null).PROCESSINSTANCEID + ")", click("Btn_ViewProcess"));
        }

        [Fact]
        public void TestProcessRunsAStepWithTwoNextStepsForThePeopleItGot()
        {
            // Apply (张三) leads to Check (李四) and to Pay (王五) at once.
            var d = new HandlerTests.Design("{initNum:4,title:'Web',nodes:[{id:'#0',name:'Start',type:'start round',Buttons:[],Roles:[],Users:[]},"
                + "{id:'#1',name:'Apply',type:'task',Buttons:[],Roles:[],Users:[{userid:'2',username:'张三'}]},{id:'#2',name:'Check',type:'task',Buttons:[],Roles:[],Users:[{userid:'3',username:'李四'}]},"
                + "{id:'#3',name:'Pay',type:'task',Buttons:[],Roles:[],Users:[{userid:'4',username:'王五'}]}],lines:[{id:'#4',from:'#0',to:'#1'},{id:'#5',from:'#1',to:'#2'},{id:'#6',from:'#1',to:'#3'}],areas:[]}");
            // The flow is designed in the same way as the previous test, but the Apply node has
            // two outgoing lines and no gateway.
            string record = Guid.NewGuid().ToString(), path = "TempFile/TestProcess.aspx", page = Site.Get(path), performers = "";
            Action<string> click = button => page = Submit(path, page, "PROCESSGUID_SELECT", d.Process, "IDType", "1", "Text_RECORDGUID", record, "TextField1", performers, "TextField2", "", button, "1");
            click("Btn_StartProcess");
            click("Button1");
            performers = WebUtility.HtmlDecode(Regex.Match(page, "name=\"TextField1\" value=\"([^\"]*)\"").Groups[1].Value);
            click("Btn_RunProcess");
            int instance = new DeveloperPackage().DeveloperGetProcess(record, d.Process.ToString(), null).PROCESSINSTANCEID;
            // Both next steps must be pending at once. Ordering by user id gives Check for user 3
            // first, then Pay for user 4.
            Assert.Equal(new[] { d.A[2] + " 3", d.A[3] + " 4" }, RepositoryFactory.CreateRepository().Query<string>(
                "select ActivityGUID || ' ' || AssignedToUserID from vwWfActivityInstanceTasks where ProcessInstanceID=@instance and TaskState=1 order by AssignedToUserID", new { instance }));
        }

        [Fact]
        public void ShowTasksCountsTheUsersTasksOfTheDayAndOfEveryUser()
        {
            var d = new HandlerTests.Design();
            int instance = d.Start();
            // The month view is asked for the current month, so the instance just started falls
            // inside it.
            string page = Site.Get("TempFile/ShowTasks.aspx?Month=" + DateTime.Now.ToString("yyyy-MM"));
            // The pending-task row must show a count of at least 1, along with the instance's
            // number, title and performer.
            Assert.Matches("<tr><td>待处理任务</td><td>[1-9][0-9]*</td><td>[^<]*流程号:" + instance + " 标题:Web 任务人:张三", page);
            Assert.Matches("<tr><td>" + DateTime.Now.Day + "号</td><td>[1-9][0-9]*</td><td>[1-9][0-9]*</td><td>[^<]*流程号:" + instance + " ", page);
            Assert.Matches("<tr><td>张三</td><td><a href='\\?UserID=2'>[1-9][0-9]*</a></td>", Site.Get("TempFile/ShowTasks.aspx?IsMain=1"));
            // A range's last day counts its tasks too.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // When DayFrom equals DayTo, the range holds exactly one day, and that day must still
            // be counted.
            Assert.Matches("<tr><td>" + today + "</td><td>[1-9][0-9]*</td>", Site.Get("TempFile/ShowTasks.aspx?DayFrom=" + today + "&DayTo=" + today));
            // A day's first row counts the tasks of the hour from 8 too.
            string day = new DateTime(2001, 1, 1).AddDays(new Random().Next(365)).ToString("yyyy-MM-dd");
            using (var session = SessionFactory.CreateSession())
                RepositoryFactory.CreateRepository().Execute(session.Connection, "update WfTasks set CreatedDateTime=@t where TaskID=@id",
                    new { t = DateTime.Parse(day + " 08:30:00"), id = d.Task(d.Start(), 1) }, session.Transaction);
            Assert.Contains("<tr><td>&lt;=8点</td><td>1</td><td>1</td>", Site.Get("TempFile/ShowTasks.aspx?Day=" + day));
        }

        [Fact]
        public void UserMessageListsTheLoginUsersRemindersOnly()
        {
            string mine = Guid.NewGuid().ToString(), theirs = Guid.NewGuid().ToString();
            // Only user 2 is the logged-in user of these pages. Their reminder carries a link,
            // while the reminder for user 3 must not be shown at all.
            MessageAlert.RemindUserMessageNotify(new List<int> { 2 }, mine, "审批", "../Layout/Layout.aspx");
            MessageAlert.RemindUserMessageNotify(new List<int> { 3 }, theirs, "审批", "");
            string page = Site.Get("Remind/UserMessage.aspx");
            Assert.Contains("<a href=\"../Layout/Layout.aspx\">" + mine + "</a>", page);
            Assert.DoesNotContain(theirs, page);
        }
    }
}
