/*
 * Lists workflow tasks for the logged-in user in an Ext.Net grid and runs batch actions on
 * selected rows. The task category comes from the TasksType query value, which GetTasksTypesInt
 * parses and every handler reads again, so every request must carry it; PROCESSGUID can narrow the
 * list. Page_Load redirects users who are not logged in, sets which controls show, and fills the
 * grid once; InitGridDevice refills it whenever the store reloads. The three batch handlers share
 * one pattern: handle each selected TaskID on its own, collect the failures, reload the grid, then
 * report either the total or the failed IDs.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Helper;
using QuavoTra.Helper.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace QuavoTra.Web.TaskList
{
    public partial class AllTaskList : System.Web.UI.Page
    {
        /// <summary>
        /// Shows a non-modal Ext.Net notification; every batch handler reports through it.
        /// </summary>
        public void ShowMessage(string title, string message)
        {
            Ext.Net.X.Msg.Notify(title, message).Show();
        }
            
        /// <summary>
        /// Defaults to MyTaskReadyToDo when TasksType is absent or empty, and drops anything after
        /// a '?' found past the first character. Example: "2?x=1" gives 2. A value that starts with
        /// '?' or is not numeric makes int.Parse throw.
        /// </summary>
        public int GetTasksTypesInt()
        {
            string TasksTypeStr = string.IsNullOrEmpty(Request.QueryString["TasksType"]) ? ((int)TasksType.MyTaskReadyToDo).ToString() : Request.QueryString["TasksType"];
            string TaskType = "";
            if (TasksTypeStr.IndexOf("?") > 0)
                TaskType = TasksTypeStr.Split('?')[0];
            else
                TaskType = TasksTypeStr;
            return int.Parse(TaskType);
        }

        
        protected void Page_Load(object sender, EventArgs e)
        {
            if ((QuavoTra.Helper.GetUserAndTaskMethod.GetUserMethod.GetCurrentLoginUser() == null))
            {
                // Response.Redirect with one argument ends the response, so nothing below runs for
                // a request with no logged-in user.
                Response.Redirect("../../Frame/Login.aspx");
            }

            if (!IsPostBack)
            {

                // Toolbar visibility, column hiding and the first binding happen only on the
                // initial request; postbacks and direct events skip them.
                InitButtonBatch();
                string ProcessGUID = Request.QueryString["PROCESSGUID"];
                TasksType TasksType = (TasksType)GetTasksTypesInt();
                
                // Columns C6 to C10 are hidden only for the ready-to-do list.
                if (TasksType == TasksType.MyTaskReadyToDo)
                {
                    C6.Hide();
                    C7.Hide();
                    C8.Hide();
                    C9.Hide();
                    C10.Hide();
                }
                int recordCount = 0;
                // Passes 0 and 0 for the paging arguments, as InitGridDevice does; recordCount is
                // filled by ref but not used.
                List<TaskViewEntity> list = QuavoTra.Helper.GetUserAndTaskMethod.GetTaskMethod.GetvwWfActivityInstanceTasksByPage(TasksType, 0, 0, ref recordCount, ProcessGUID);
                GridDevice.GetStore().DataSource = list;
             
            }
        }
        /// <summary>
        /// Shows the query form and the batch-read button only for the ready-to-do list and hides
        /// both otherwise; it reads TasksType itself, so it needs nothing from Page_Load.
        /// </summary>
        public void InitButtonBatch()
        {
            TasksType TasksType = (TasksType)GetTasksTypesInt();
            if (TasksType == TasksType.MyTaskReadyToDo)
            {
                QueryForm.Hidden = false;
                SetRead_Batch.Hidden = false;
            }
            else
            {
                QueryForm.Hidden = true;
                SetRead_Batch.Hidden = true;
            }
        }
        /// <summary>
        /// Store read handler that rebuilds the whole list with the same query as Page_Load and
        /// binds it, so each Reload from a batch handler shows the current state.
        /// </summary>
        protected void InitGridDevice(object sender, Ext.Net.StoreReadDataEventArgs e)
        {
            string ProcessGUID = Request.QueryString["PROCESSGUID"];
            TasksType TasksType = (TasksType)GetTasksTypesInt();
            int recordCount = 0;
            IList<TaskViewEntity> list = QuavoTra.Helper.GetUserAndTaskMethod.GetTaskMethod.GetvwWfActivityInstanceTasksByPage(TasksType, 0, 0, ref recordCount, ProcessGUID);
            GridDevice.GetStore().DataSource = list;
            GridDevice.GetStore().DataBind();
        }

        

        //应用批量-已阅
        protected void SetRead_Batch_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            // Values is a JSON array of row objects; each must carry a TaskID that parses as an
            // int, or the loop throws partway and tasks already handled stay changed.
            string ids = e.ExtraParams["Values"];
            Dictionary<string, string>[] dics = Ext.Net.JSON.Deserialize<Dictionary<string, string>[]>(ids);
            if (dics.Count() == 0)
            {
                ShowMessage("提示", "请至少选择一条需要保存的数据");
                return;
            }

            int total = dics.Length;
            int Mistakes = 0;
            StringBuilder MistakesName = new StringBuilder();
            MistakesName.Append("执行失败的任务ID有：");
            foreach (Dictionary<string, string> d in dics)
            {

                FlowHelper flow = new FlowHelper();
                TaskViewEntity WfActivityInstanceTask = flow.GetTaskViewEntity(int.Parse(d["TaskID"]));
                //设置已阅
                bool result = flow.FlowSetTaskRead(WfActivityInstanceTask, false);
                // Only the boolean result counts here; failed IDs are appended with a trailing
                // comma, giving for example a list ending in "12,15,".
                if (!result)
                {
                    MistakesName.Append(d["TaskID"]+",");
                    Mistakes++;
                }
            }
            // Reload fires InitGridDevice, so tasks that left this category drop out of the grid.
            GridDevice.GetStore().Reload();
            if (Mistakes == 0)
            {
                ShowMessage("提示", "所有任务执行成功,共批量完成" + total+"条任务！");
            }
            else
            {
                ShowMessage("提示", MistakesName.ToString());
            }
        }


        //应用批量-按当前意见执行当前任务
        protected void RunProcessStratight_Batch_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            string ids = e.ExtraParams["Values"];
            Dictionary<string, string>[] dics = Ext.Net.JSON.Deserialize<Dictionary<string, string>[]>(ids);
            if (dics.Count() == 0)
            {
                ShowMessage("提示", "请至少选择一条需要保存的数据");
                return;
            }
            int total = dics.Length;
            int Mistakes = 0;
            StringBuilder MistakesName = new StringBuilder();
            MistakesName.Append("执行失败的任务ID有：");
            foreach (Dictionary<string, string> d in dics)
            {
                FlowHelper flow = new FlowHelper();
                TaskViewEntity viewEntity = flow.GetTaskViewEntity(int.Parse(d["TaskID"]));
                WfRunAppResult r = flow.FlowRunProcessGOStraight(viewEntity, false, TreeHelper.GetConditionByTask(viewEntity));
                // A task counts as done only when the status is Success and no message came back;
                // a Success that carries a message is reported as a failure and the record update
                // is skipped.
                if (string.IsNullOrEmpty(r.Message) && r.Status == Engine.Core.Result.WfExecutedStatus.Success)
                {
                    DeveloperHelper developer = new DeveloperHelper();
                    // Runs only after a successful step, passing the process instance ID, app
                    // instance ID and process GUID of that task.
                    developer.UpdateRecordProcess(viewEntity.ProcessInstanceID, viewEntity.AppInstanceID, viewEntity.ProcessGUID.ToString());
                }
                else
                {
                    MistakesName.Append(d["TaskID"]+",");
                    Mistakes++;
                }
            }
            GridDevice.GetStore().Reload();
            if (Mistakes == 0)
            {
                ShowMessage("提示", "所有任务执行成功,共批量完成" + total+"条任务！");
            }
            else
            {
                ShowMessage("提示", MistakesName.ToString());
            }
        }
        //载回批量-退回至上一个人工任务节点
        protected void SendBack_Batch_Event(object sender, Ext.Net.DirectEventArgs e)
        {
            string ids = e.ExtraParams["Values"];
            Dictionary<string, string>[] dics = Ext.Net.JSON.Deserialize<Dictionary<string, string>[]>(ids);
            if (dics.Count() == 0)
            {
                ShowMessage("提示", "请至少选择一条需要保存的数据");
                return;
            }
            int total = dics.Length;
            int Mistakes = 0;
            StringBuilder MistakesName = new StringBuilder();
            MistakesName.Append("执行失败的任务ID有：");
            foreach (Dictionary<string, string> d in dics)
            {
                FlowHelper flow = new FlowHelper();
                TaskViewEntity viewEntity = flow.GetTaskViewEntity(int.Parse(d["TaskID"]));
                // Uses the same success test and record update as the run handler above.
                WfSentBackResult r = flow.FlowSendBack(viewEntity, false);
                if (string.IsNullOrEmpty(r.Message) && r.Status == Engine.Core.Result.WfExecutedStatus.Success)
                {
                    DeveloperHelper developer = new DeveloperHelper();
                    developer.UpdateRecordProcess(viewEntity.ProcessInstanceID, viewEntity.AppInstanceID, viewEntity.ProcessGUID.ToString());
                }
                else
                {
                    MistakesName.Append(d["TaskID"]+",");
                    Mistakes++;
                }
            }
            GridDevice.GetStore().Reload();
            if (Mistakes == 0)
            {
                ShowMessage("提示","所有任务执行成功,共批量完成" + total+"条任务！");
                    
            }
            else
            {
                ShowMessage("提示", MistakesName.ToString());
            }
        }
        
    }
}
