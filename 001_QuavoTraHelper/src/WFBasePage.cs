/*
 * Base page for workflow form pages. During Init it reads the instance and task IDs from the query
 * string and loads the current task; on a POST it runs whichever workflow button was posted. Each
 * action asks FlowHelper to do the work and, on success, records it through DeveloperHelper. Every
 * action ends in ResponseMsg, which stores the ViewFlow address in RedirectUrl. The ID fields,
 * PerformersJSON, NextActivityPerformers and IsRunProcess are per-request state: the query-string
 * read must come before button handling, and the next-step checks only mean something after an
 * action ran in the same request.
 */
using System;
using System.Collections.Generic;
using QuavoTra.Engine.Utility;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Helper;
using QuavoTra.Helper.Interface;
using QuavoTra.Helper.Product;
using static QuavoTra.Helper.FormHelper;
using System.Data.Common;
using QuavoTra.Helper.DBHelper;
using QuavoTra.Helper.Entity;
using QuavoTra.Engine;
using System.Web.UI;
using System.Web.Security;

namespace QuavoTra.Helper
{
    public class WFBasePage : System.Web.UI.Page
    {
        /// <summary>
        /// mesflow performs every engine call on this page; flow is used only to call
        /// UpdateRecordProcess after an action succeeds.
        /// </summary>
        FlowHelper mesflow = new FlowHelper();
        DeveloperHelper flow = new DeveloperHelper();

        /// <summary>
        /// These four come from the query string in GetSomeNeedDataForSubPage and stay 0 when
        /// absent.
        /// </summary>
        public int AppInstanceID;
        public int ProcessInstanceID;
        public int TaskID;
        public int TasksType;
        /// <summary>
        /// Set from the posted PerformersJSON field only when it is non-empty; Base_RunProcess and
        /// Base_EntrustProcess pass it on.
        /// </summary>
        private string PerformersJSON;

        //附值下一步审批人,如果为Null，则无下一步
        public IDictionary<Guid, PerformerList> NextActivityPerformers = null;
        /// <summary>
        /// Becomes true only after a successful Base_RunProcess or Base_RunProcessStratight in this
        /// request; until then CanDoActionByNextActivityGuid returns false.
        /// </summary>
        private bool IsRunProcess = false;//是否执行了发起或提交动作,WfSelectPerformerControl.ascx使用

        /// <summary>
        /// Written by ResponseMsg after each action. It stays empty when no action ran, or when a
        /// posted button's permission flag was not 1.
        /// </summary>
        public string RedirectUrl = ""; //跳转返回的URL
        /// <summary>
        /// Loaded once during Init when TaskID is non-zero; GetTaskViewEntity reloads the task
        /// instead of reusing this copy.
        /// </summary>
        public TaskViewEntity thisTask;

        /// <summary>
        /// Copied from thisTask during Init; they keep their defaults when there is no task.
        /// </summary>
        public string ActivityGUID;
        public int ActivityInstanceID;
        public string ActivityName;
        public int ActivityState;
        public int ProcessState;

        /// <summary>
        /// The fields are filled before base.OnInit raises Init, so Init handlers in derived pages
        /// see them. Button handling then runs during Init, before Load.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            GetSomeNeedDataForSubPage();
            base.OnInit(e);

            if (Request.ServerVariables["REQUEST_METHOD"] == "POST")
            {
                WFButtonClick();
            }
        }

        //草稿、启动处理
        protected void WFButtonClick()
        {
            #region 保存表单

            // The IsSave field saves the form as a draft (false), independently of the buttons
            // below.
            if (Request.Form["IsSave"] != null)
            {
                WFSaveForm(false);
            }

            #endregion

            if (Request.Form["Btn_RunProcess"] != null
                || Request.Form["Btn_RunProcessStratight"] != null
                || Request.Form["Btn_WithdrawProcess"] != null
                || Request.Form["Btn_SentBackProcess"] != null
                || Request.Form["Btn_EntrustProcess"] != null
                || false)
            {

                #region 提交、直接送出、撤回、送回、委托

                // One task lookup serves every button in this group, and GetButtonControl returns
                // the flags that gate each action.
                var task = mesflow.GetTaskViewEntity(this.TaskID);
                var DoCon = mesflow.GetButtonControl(task);

                // An action runs only when its flag is 1. For example, a posted Btn_RunProcess
                // with DoCon.Run 0 does nothing, so RedirectUrl stays empty. Submit-type actions
                // save the form as submitted before changing the flow.
                if (Request.Form["Btn_RunProcess"] != null && DoCon.Run == 1)
                {
                    WFSaveForm(true);
                    Base_RunProcess(task);
                }
                if (Request.Form["Btn_RunProcessStratight"] != null && DoCon.RunStratight == 1)
                {
                    WFSaveForm(true);
                    Base_RunProcessStratight(task);
                }
                if (Request.Form["Btn_WithdrawProcess"] != null && DoCon.Withdraw == 1)
                {
                    // Withdraw is the only action in this group that does not save the form first.
                    Base_WithdrawProcess(task);
                }
                if (Request.Form["Btn_SentBackProcess"] != null && DoCon.SentBack == 1)
                {
                    WFSaveForm(true);
                    Base_SentBackProcess(task);
                }
                if (Request.Form["Btn_EntrustProcess"] != null && DoCon.Entrust == 1)
                {
                    WFSaveForm(true);
                    Base_EntrustProcess(task);
                }
                #endregion

            }
            else if (Request.Form["Btn_ResumeProcess"] != null
                || Request.Form["Btn_SuspendedProcess"] != null
                || Request.Form["Btn_CanceledProcess"] != null
                || Request.Form["Btn_DiscardedProcess"] != null
                || Request.Form["Btn_ReverseProcess"] != null
                || false)
            {
                #region 恢复、挂起、取消、废弃、反办
                // These actions work on the process instance rather than the task, and no button
                // flags gate them.
                var task = mesflow.GetProcessInstance(this.ProcessInstanceID);

                if (Request.Form["Btn_ResumeProcess"] != null)
                {
                    // Resume passes 0 as RecordStatusInvalid; suspend, cancel and discard below
                    // pass 1.
                    Base_FlowUpdateProcess(this.ProcessInstanceID, task, ProcessStateEnum.Running, 0);
                }
                if (Request.Form["Btn_SuspendedProcess"] != null)
                {
                    Base_FlowUpdateProcess(this.ProcessInstanceID, task, ProcessStateEnum.Suspended, 1);
                }
                if (Request.Form["Btn_CanceledProcess"] != null)
                {
                    Base_FlowUpdateProcess(this.ProcessInstanceID, task, ProcessStateEnum.Canceled, 1);
                }
                if (Request.Form["Btn_DiscardedProcess"] != null)
                {
                    Base_FlowUpdateProcess(this.ProcessInstanceID, task, ProcessStateEnum.Discarded, 1);
                }
                if (Request.Form["Btn_ReverseProcess"] != null)
                {
                    Base_ReverseProcess(task);
                }
                #endregion
            }
        }

        /// <summary>
        /// 判断当前待办是否可删除可撤回操作
        /// </summary>
        public bool CanDoActionByCurrentActivityGuid(string CurrentActivityGuid)
        {
            var task = mesflow.GetTaskViewEntity(this.TaskID);
            // A TaskID with no task makes the answer false.
            if (task == null) return false;
            // Guid.ToString() gives the lowercase hyphenated form, so the argument must be in that
            // form to match. The activity must also be Open and the process Running.
            if (CurrentActivityGuid == task.ActivityGUID.ToString() && task.ActivityState == (short)ActivityStateEnum.Open && task.ProcessState == (short)ProcessStateEnum.Running)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 判断下一节点是否可以修改
        /// </summary>
        /// <param name="NextActivityGuid"></param>
        /// <returns></returns>
        public bool CanDoActionByNextActivityGuid(string NextActivityGuid)
        {
            // Keys of NextActivityPerformers are compared in Guid.ToString() form, and nothing
            // matches before a successful run in this request.
            if (IsRunProcess == false) return false;
            if (NextActivityPerformers == null) return false;
            foreach (var item in NextActivityPerformers)
            {
                if (item.Key.ToString() == NextActivityGuid)
                    return true;
            }
            return false;
        }
        private bool IsNeedState(int needstate)
        {
            var task = mesflow.GetTaskViewEntity(this.TaskID);
            if (task == null) return false;
            // BackwardType must equal the requested value, and the activity must still be open in
            // a running process. IsWithdrawed passes 1, IsSendBack 2 and IsReversed 3.
            if (task.BackwardType == needstate && task.ActivityState == (short)ActivityStateEnum.Open && task.ProcessState == (short)ProcessStateEnum.Running)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 当前活动是否为撤回中
        /// </summary>
        public bool IsWithdrawed()
        {
            return IsNeedState(1);
        }
        /// <summary>
        /// 当前活动是否为送回中
        /// </summary>
        public bool IsSendBack()
        {
            return IsNeedState(2);
        }
        /// <summary>
        /// 当前活动是否为反签中
        /// </summary>
        public bool IsReversed()
        {
            return IsNeedState(3);
        }

        /// <summary>
        /// 获取TaskViewEntity
        /// </summary>
        /// <returns></returns>
        public TaskViewEntity GetTaskViewEntity()
        {
            return mesflow.GetTaskViewEntity(this.TaskID);
        }
        /// <summary>
        /// 获得ProcessInstanceEntity
        /// </summary>
        /// <returns></returns>
        public ProcessInstanceEntity GetProcessInstance()
        {
            // Reloads by this.ProcessInstanceID on every call.
            return mesflow.GetProcessInstance(this.ProcessInstanceID);
        }
        public WFREFER DeveloperGetProcess(int PROCESSINSTANCEID)
        {
            return new DeveloperPackage().DeveloperGetProcess("", "", PROCESSINSTANCEID);
        }

        class TEMPTASKID
        {
            public int TaskID { get; set; }
        }
        /// <summary>
        /// 在子表单中获取Task，注意：在启动时，不生成Task，一旦提交后，就生成Task。
        /// </summary>
        private void GetSomeNeedDataForSubPage()
        {
            // Convert.ToInt32 throws FormatException on non-numeric values, and absent keys leave
            // the fields at 0.
            if (Request.QueryString["AppInstanceID"] != null)
                AppInstanceID = Convert.ToInt32(Request.QueryString["AppInstanceID"]);
            if (Request.QueryString["ProcessInstanceID"] != null)
                ProcessInstanceID = Convert.ToInt32(Request.QueryString["ProcessInstanceID"]);
            if (Request.QueryString["TaskID"] != null)
                TaskID = Convert.ToInt32(Request.QueryString["TaskID"]);
            if (Request.QueryString["TasksType"] != null)
            {
                // The literal text "null" is skipped so it never reaches Convert.ToInt32;
                // TasksType then stays 0.
                if (Request.QueryString["TasksType"] != "null")
                    TasksType = Convert.ToInt32(Request.QueryString["TasksType"]);
            }

            //保存选取的人的JSON
            if (Request.Form["PerformersJSON"] != null)
            {
                if (!string.IsNullOrEmpty(Request.Form["PerformersJSON"]))
                    PerformersJSON = Request.Form["PerformersJSON"];
            }

            // No task is loaded when TaskID is 0. If the lookup finds nothing, thisTask stays null
            // and the activity fields below are not set.
            if (TaskID != 0)
                thisTask = mesflow.GetTaskViewEntity(TaskID);
            if (thisTask != null)
            {
                ActivityGUID = thisTask.ActivityGUID.ToString();
                ActivityInstanceID = thisTask.ActivityInstanceID;
                ActivityName = thisTask.ActivityName;
                ActivityState = thisTask.ActivityState;
                ProcessState = thisTask.ProcessState;

            }
        }

        /// <summary>
        /// 启动表单，Oracle环境下专用
        /// </summary>
        /// <param name="ProcessGUID">流程的唯一编码</param>
        /// <param name="AppName">流程的名称</param>
        /// <param name="WebURL">流程例子网址</param>
        /// <returns></returns>
        public int Base_OracleStartProcess(string ProcessGUID, string AppName, string WebURL = null, IDictionary<string, string> TransCondition = null)
        {
            //Oracle获得主键
            int appInstanceID = ConfigHelper.GetSQ(RepositoryFactory.CreateRepository(), "WFAPP_SQ");
            // Success is judged only by an empty Message. The sequence-generated ID is returned on
            // success and 0 otherwise, so 0 means the start failed.
            var _WfStartedResult = mesflow.FlowStartProcess(ProcessGUID, AppName, appInstanceID, WebURL, NextStepEnum.MixType, TransCondition);
            if (string.IsNullOrEmpty(_WfStartedResult.Message))
            {
                return appInstanceID;
            }
            else
                return 0;
        }
        public WfStartedResult Base_OracleStartProcessWithWfStartedResult(string ProcessGUID, string AppName, string WebURL = null, IDictionary<string, string> TransCondition = null)
        {
            //Oracle获得主键
            int appInstanceID = ConfigHelper.GetSQ(RepositoryFactory.CreateRepository(), "WFAPP_SQ");
            var _WfStartedResult = mesflow.FlowStartProcess(ProcessGUID, AppName, appInstanceID, WebURL, NextStepEnum.MixType, TransCondition);
            // The ID is attached whether or not the start succeeded, so callers check Message
            // themselves.
            _WfStartedResult.TempAppInstanceID = appInstanceID;
            return _WfStartedResult;
        }
        public void Base_StartProcess(string TB_ProcessGUID, string AppName, string InsertSql, string WebURL = null, IDictionary<string, string> TransCondition = null)
        {
            // ResponseMsg builds the redirect from this.ProcessInstanceID, the query-string value,
            // not from the newly started instance.
            var _WfStartedResult = mesflow.FlowStartProcess(TB_ProcessGUID, AppName, InsertSql, WebURL, NextStepEnum.MixType, TransCondition);
            ResponseMsg(_WfStartedResult);
        }

        /// <summary>
        /// 运行工作流
        /// </summary>
        /// <param name="task">可通过mesflow.GetTaskViewEntity(this.TaskID)获得</param>
        public void Base_RunProcess(TaskViewEntity task)
        {
            // Success needs both an empty Message and Success status; only then are next
            // performers stored, IsRunProcess set and the record updated. The redirect is set
            // either way, and a non-empty Message yields ShowMessage=0.
            var _WfRunAppResult = mesflow.FlowRunProcess(PerformersJSON, task, false, TreeHelper.GetConditionByTask(task));
            if (string.IsNullOrEmpty(_WfRunAppResult.Message) && _WfRunAppResult.Status == WfExecutedStatus.Success)
            {
                IsRunProcess = true;
                NextActivityPerformers = _WfRunAppResult.NextActivityPerformers;
                flow.UpdateRecordProcess(task.ProcessInstanceID, task.AppInstanceID, task.ProcessGUID.ToString());
            }
            ResponseMsg(_WfRunAppResult);
        }
        /// <summary>
        /// 直接送出
        /// </summary>
        /// <param name="task">可通过mesflow.GetTaskViewEntity(this.TaskID)获得</param>
        public void Base_RunProcessStratight(TaskViewEntity task)
        {
            // Follows the same steps as Base_RunProcess, but without PerformersJSON.
            var _WfRunAppResult = mesflow.FlowRunProcessGOStraight(task, false, TreeHelper.GetConditionByTask(task));
            if (string.IsNullOrEmpty(_WfRunAppResult.Message) && _WfRunAppResult.Status == WfExecutedStatus.Success)
            {
                IsRunProcess = true;
                NextActivityPerformers = _WfRunAppResult.NextActivityPerformers;
                flow.UpdateRecordProcess(task.ProcessInstanceID, task.AppInstanceID, task.ProcessGUID.ToString());
            }
            ResponseMsg(_WfRunAppResult);
        }
        /// <summary>
        /// 撤回流程
        /// </summary>
        /// <param name="task">可通过mesflow.GetTaskViewEntity(this.TaskID)获得</param>
        public void Base_WithdrawProcess(TaskViewEntity task)
        {
            // Unlike the run methods, withdraw, send-back and reverse leave IsRunProcess false, so
            // CanDoActionByNextActivityGuid still returns false after them.
            var _WfWithdrawResult = mesflow.FlowWithdraw(task, false);
            if (string.IsNullOrEmpty(_WfWithdrawResult.Message) && _WfWithdrawResult.Status == WfExecutedStatus.Success)
            {
                NextActivityPerformers = _WfWithdrawResult.NextActivityPerformers;
                flow.UpdateRecordProcess(task.ProcessInstanceID, task.AppInstanceID, task.ProcessGUID.ToString());
            }
            ResponseMsg(_WfWithdrawResult);
        }
        /// <summary>
        /// 送回流程
        /// </summary>
        /// <param name="task">可通过mesflow.GetTaskViewEntity(this.TaskID)获得</param>
        public void Base_SentBackProcess(TaskViewEntity task)
        {
            var _WfSentBackResult = mesflow.FlowSendBack(task, false);
            if (string.IsNullOrEmpty(_WfSentBackResult.Message) && _WfSentBackResult.Status == WfExecutedStatus.Success)
            {
                NextActivityPerformers = _WfSentBackResult.NextActivityPerformers;
                flow.UpdateRecordProcess(task.ProcessInstanceID, task.AppInstanceID, task.ProcessGUID.ToString());
            }
            ResponseMsg(_WfSentBackResult);
        }
        /// <summary>
        /// 反办（撤办）,正在执行中，下一节点还未办理的流程，可反办
        /// </summary>
        public void Base_ReverseProcess(ProcessInstanceEntity task)
        {
            // Takes the process instance rather than a task, so it can run from the instance-level
            // button group.
            var _WfReversedResult = mesflow.FlowReverse(task, false);
            if (string.IsNullOrEmpty(_WfReversedResult.Message) && _WfReversedResult.Status == WfExecutedStatus.Success)
            {
                NextActivityPerformers = _WfReversedResult.NextActivityPerformers;
                flow.UpdateRecordProcess(task.ProcessInstanceID, task.AppInstanceID, task.ProcessGUID.ToString());
            }
            ResponseMsg(_WfReversedResult);
        }
        /// <summary>
        /// 委托处理
        /// </summary>
        public void Base_EntrustProcess(TaskViewEntity task)
        {
            // No status is checked: Success() is reported whatever FlowEntrust returned, and
            // UpdateRecordProcess is not called.
            NextActivityPerformers = mesflow.FlowEntrust(task, PerformersJSON);
            ResponseMsg(WfExecutedResult.Success());
        }
        /// <summary>
        /// 流程状态修改（挂起改为撤销）：运行中，撤销，撤办，挂起，恢复，废弃 ProcessState的常用值为：2.运行中，5.暂停，6.撤消，7.废弃
        /// </summary>
        /// <param name="ProcessInstanceID">流程任务实例ID</param>
        /// <param name="task">流程任务</param>
        /// <param name="PSE">要修改流程状态：运行中，撤销，撤办，挂起，恢复，废弃 ProcessState的常用值为：2.运行中，5.暂停，6.撤消，7.废弃</param>
        /// <param name="RecordStatusInvalid">1:暂停、撤消、废弃，0:运行中</param>
        /// <returns></returns>
        public void Base_FlowUpdateProcess(int ProcessInstanceID, ProcessInstanceEntity task, ProcessStateEnum PSE, int RecordStatusInvalid)
        {
            // A false result is reported through WfExecutedResult.Failed with a message, which
            // ResponseMsg turns into the redirect.
            bool haveUpdated = mesflow.UpdateProcessState(ProcessInstanceID, task, PSE, RecordStatusInvalid);
            ResponseMsg(haveUpdated ? WfExecutedResult.Success() : WfExecutedResult.Failed("对不起，执行失败！"));
        }

        public void ResponseMsg(WfExecutedResult _WfExecutedResult)
        {
            // Only whether Message is empty reaches the URL; the message text itself is dropped.
            RedirectUrl = GetSucessURL(this.ProcessInstanceID, _WfExecutedResult.Message);
        }
        /// <summary>
        /// 获取回退网址
        /// </summary>
        /// <param name="ShowMessage">1-不显示 0-显示</param>
        /// <returns></returns>
        public string GetSucessURL(int TempProcessInstanceID, string ShowMessage)
        {
            if (string.IsNullOrEmpty(ShowMessage))
                ShowMessage = "1";
            else
                ShowMessage = "0";

            // For ProcessInstanceID 15 and an empty message this yields ApplicationPath +
            // "/QuavoTra.Web/WFDesign/Design/ViewFlow.aspx?ProcessInstanceID=15&TaskID=0&ShowMessage=1".
            // TaskID is always 0 in the address.
            return Request.ApplicationPath + "/QuavoTra.Web/WFDesign/Design/ViewFlow.aspx?ProcessInstanceID=" + TempProcessInstanceID.ToString() + "&TaskID=0&ShowMessage=" + ShowMessage;
        }

        /// <summary>
        /// 保存表单
        /// </summary>
        /// <param name="DonotJudge">true:表示提交，false:表示草稿</param>
        public void WFSaveForm(bool? DonotJudge)
        {
            string FormID = "";
            var _WfFormLayout = new WfFormLayout();
            if (this.TaskID != 0)
            {
                // With a task, the form is looked up from the task's own process and activity with
                // TasksType.Other. The result is not null-checked, so a TaskID with no task throws
                // on its first member access.
                var task = GetTaskViewEntity();
                ActivityEntity activity = _WfFormLayout.GetFormID(task.ProcessGUID, task.ActivityGUID, out FormID, QuavoTra.Helper.Entity.TasksType.Other);
                // The form HTML comes from the posted txt_flowhtml field, and DonotJudge is passed
                // through unchanged.
                _WfFormLayout.SaveFlowFormInstance(task.AppInstanceID, task.ProcessInstanceID, activity, Request.Form["txt_flowhtml"], DonotJudge);
            }
            else//起草或启动
            {
                // For a draft or start, the process instance is used instead of a task. GetFormID
                // receives a new random GUID for the activity, together with the page's TasksType
                // cast to the entity enum.
                var task = GetProcessInstance();
                ActivityEntity activity = _WfFormLayout.GetFormID(task.ProcessGUID, Guid.NewGuid(), out FormID, (QuavoTra.Helper.Entity.TasksType)this.TasksType);
                _WfFormLayout.SaveFlowFormInstance(task.AppInstanceID, task.ProcessInstanceID, activity, Request.Form["txt_flowhtml"], DonotJudge);
            }
        }
    }
}
