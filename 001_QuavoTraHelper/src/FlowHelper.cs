/*
 * Wraps a workflow service so pages can start, run, withdraw, send back, reverse, entrust and mark
 * workflow tasks as read, and can read process, activity, task and transition records. Most
 * actions build a WfAppRunner from a task or process instance and pass it to the shared
 * WorkflowService field. The acting user comes from the current login user, or from the task's own
 * user when the isDeveloper flag is set. The query methods open a short-lived IDbSession each and
 * pass it to the shared ProcessInstanceRelated field. The render methods turn numeric state codes,
 * given as strings or ints, into display text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuavoTra.Engine.Service;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Data;
using System.Security.Principal;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Helper.DBHelper;
using System.Data.Common;
using static QuavoTra.Helper.GetUserAndTaskMethod;

namespace QuavoTra.Helper
{
    public class FlowHelper
    {
        /// <summary>
        /// Every workflow action and task lookup in this class goes through this one instance,
        /// which is created together with each FlowHelper.
        /// </summary>
        WorkflowService service = new WorkflowService();
        /// <summary>
        /// Used only by the query methods, always with a session that the calling method opens and
        /// disposes itself.
        /// </summary>
        ProcessInstanceRelated Related = new ProcessInstanceRelated();

        #region 获取按钮
        /// <summary>
        /// 获取所有按钮
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public ButtonControl GetButtonControl(TaskViewEntity task)
        {
            // Passes the task through unchanged, so the buttons offered depend only on what the
            // service decides for that task.
            return service.GetButtonControl(task);
        }
        #endregion

        #region 审核条件权限判断

        /// <summary>
        /// 审核权限判断
        /// </summary>
        /// <param name="TB_ProcessGUID"></param>
        /// <param name="NSE"></param>
        /// <returns></returns>
        public bool JudgeInRole(string TB_ProcessGUID, NextStepEnum NSE)
        {
            // Returns true for every process GUID and step kind, so both FlowStartProcess
            // overloads always go on to start the process.
            return true;

        }
        #endregion

        #region 包装后的工作流操作

        #region 工作流启动和运行
        /// <summary>
        /// 流程启动
        /// </summary>
        /// <param name="AppName">业务类型</param>
        /// <param name="AppInstanceID">业务ID</param>
        /// <param name="WebURL">发消息提醒的网站WEB地址</param>
        /// <returns></returns>
        public WfStartedResult StartProcess(string TB_ProcessGUID, string AppName, int AppInstanceID, string WebURL = null, IDictionary<string, string> TransCondition = null, NextStepEnum NSE = NextStepEnum.MixType)
        {
            // Unlike the run methods, the starting user is always the current login user and never
            // a user taken from a task. Guid.Parse throws FormatException when TB_ProcessGUID is
            // not a valid GUID string.
            WfAppRunner runner = new WfAppRunner();
            runner.AppName = AppName;
            runner.AppInstanceID = AppInstanceID;
            runner.ProcessGUID = Guid.Parse(TB_ProcessGUID);
            runner.WebURL = WebURL;
            Performer p = GetUserMethod.GetCurrentLoginUser();
            runner.UserID = p.UserID;
            runner.UserName = p.UserName;
            // Conditions stay null when the caller passes no transition conditions.
            runner.Conditions = TransCondition;
            WfStartedResult result = service.StartProcess(runner);
            return result;
        }
        /// <summary>
        /// 流程启动
        /// </summary>
        /// <param name="AppName">业务类型</param>
        /// <param name="InsertSql">启动业务数据（未保存安）</param>
        /// <param name="WebURL">发消息提醒的网站WEB地址</param>
        /// <returns></returns>
        public WfStartedResult FlowStartProcess(string TB_ProcessGUID, string AppName, string InsertSql, string WebURL = null, NextStepEnum NSE = NextStepEnum.MixType, IDictionary<string, string> TransCondition = null)
        {
            // A refusal is reported as a result with Exception status and a message, not as a
            // thrown exception, so callers must check Status.
            if (!JudgeInRole(TB_ProcessGUID, NSE))
            {
                WfStartedResult result = new WfStartedResult();
                result.Status = WfExecutedStatus.Exception;
                result.Message = "对不起，您没有权限进行此操作！";
                return result;
            }
            // Appends a query of @@IDENTITY so that the scalar result is the identity value
            // created by the insert. InsertSql must therefore be a complete insert into a table
            // that has an identity column, and it runs exactly as given, with no parameters.
            InsertSql += ";select @@IDENTITY;";

            DbUtility helper = DBFactory.CreateDBHelperInstance();
            // The identity value is converted to an int and becomes the business ID. For example,
            // an insert that creates row 42 yields 42, and the process is then started with
            // AppInstanceID 42.
            int AppInstanceID = Convert.ToInt32(helper.ExecuteScalar(InsertSql, null));
            // The business row is inserted before the workflow start is attempted, so the row
            // already exists when StartProcess runs.
            return StartProcess(TB_ProcessGUID, AppName, AppInstanceID, WebURL, TransCondition);
        }
        /// <summary>
        /// 流程启动
        /// </summary>
        /// <param name="AppName">业务类型</param>
        /// <param name="AppInstanceID">业务ID</param>
        /// <param name="WebURL">发消息提醒的网站WEB地址</param>
        /// <returns></returns>
        public WfStartedResult FlowStartProcess(string TB_ProcessGUID, string AppName, int AppInstanceID, string WebURL = null, NextStepEnum NSE = NextStepEnum.MixType, IDictionary<string, string> TransCondition = null)
        {
            if (!JudgeInRole(TB_ProcessGUID, NSE))
            {
                WfStartedResult result = new WfStartedResult();
                result.Status = WfExecutedStatus.Exception;
                result.Message = "对不起，您没有权限进行此操作！";
                return result;
            }
            // Use this overload when the business record already exists and only its ID is known.
            return StartProcess(TB_ProcessGUID, AppName, AppInstanceID, WebURL, TransCondition, NSE);
        }

        /// <summary>
        /// 流程运行
        /// </summary>
        /// <param name="NotJsonDataString">非json字符串</param>
        /// <param name="task"></param>
        /// <param name="isDeveloper">是否管理员</param>
        public WfRunAppResult FlowRunProcess(string NotJsonDataString, TaskViewEntity task, bool isDeveloper, IDictionary<string, string> TransCondition = null)
        {
            // Copies the application, process and task identity from the task. The acting user is
            // chosen by isDeveloper in GetWfAppRunnerByTaskID.
            WfAppRunner runner = GetWfAppRunnerByTaskID(task, isDeveloper);
            // Next-step performers come from the caller's own non-JSON string, decoded by
            // TreeHelper into a map from activity GUID to performer list.
            runner.NextActivityPerformers = TreeHelper.DSerializeNotJsonToNextActivityPerformers(NotJsonDataString);
            runner.Conditions = TransCondition;
            WfRunAppResult result = service.RunProcessApp(runner);
            return result;
        }

        /// <summary>
        /// 流程运行,无需选人
        /// </summary>
        /// <param name="task"></param>
        /// <param name="isDeveloper">是否管理员</param>
        public WfRunAppResult FlowRunProcessGOStraight(TaskViewEntity task, bool isDeveloper, IDictionary<string, string> TransCondition = null)
        {
            WfAppRunner runner = GetWfAppRunnerByTaskID(task, isDeveloper);
            // Instead of asking the user to pick people, takes the next activities and their users
            // from the service's tree for this task under the given conditions.
            var activitys = service.GetNextActivityTreeByTask(task, TransCondition, null);

            IDictionary<Guid, PerformerList> NextActivityPerformers = new Dictionary<Guid, PerformerList>();
            // When the only next step is an end node, the current runner becomes its performer.
            // This gives the end node a performer entry even though it has no users of its own.
            if (activitys.Count == 1 && activitys[0].ActivityType == ActivityTypeEnum.EndNode)
            {
                //终止节点
                PerformerList pl = new PerformerList();
                pl.Add(new Performer(runner.UserID, runner.UserName));
                NextActivityPerformers.Add(activitys[0].ID, pl);
            }
            else
            {
                foreach (var item in activitys)
                {
                    // Gateway nodes skip the user check but are still added below, even if their
                    // user list is empty.
                    if (item.ActivityType != ActivityTypeEnum.GatewayNode)
                    {
                        // Any non-gateway step with no users aborts the whole run before
                        // RunProcessApp is called. For example, if A has two users and B has none,
                        // A is already in the map when B triggers the return, and nothing is run.
                        if (item.Users.Count == 0)
                        {
                            WfRunAppResult result2 = new WfRunAppResult();
                            result2.Status = WfExecutedStatus.Exception;
                            result2.Message = "运行失败，无法获取下步执行人员信息！";
                            return result2;
                        }
                    }

                    // Dictionary.Add throws ArgumentException if the tree lists the same activity
                    // ID twice.
                    NextActivityPerformers.Add(item.ID, item.Users);
                }
            }
            runner.NextActivityPerformers = NextActivityPerformers;
            runner.Conditions = TransCondition;
            WfRunAppResult result = service.RunProcessApp(runner);
            return result;
        }

        /// <summary>
        /// 生成运行参数体
        /// </summary>
        /// <param name="task"></param>
        /// <param name="isDeveloper"></param>
        /// <returns></returns>
        public WfAppRunner GetWfAppRunnerByTaskID(TaskViewEntity task, bool isDeveloper)
        {
            // Fills only identity, task, user and web URL fields. Callers set Conditions and
            // NextActivityPerformers themselves when they need them. With isDeveloper the call
            // acts as the user the task is assigned to; otherwise it acts as the logged-in user.
            WfAppRunner runner = new WfAppRunner();
            runner.AppName = task.AppName;
            runner.AppInstanceID = task.AppInstanceID;
            runner.ProcessGUID = task.ProcessGUID;
            runner.TaskID = task.TaskID;
            if (isDeveloper)
            {
                runner.UserID = task.AssignedToUserID;
                runner.UserName = task.AssignedToUserName;
            }
            else
            {
                Performer p = GetUserMethod.GetCurrentLoginUser();
                runner.UserID = p.UserID;
                runner.UserName = p.UserName;
            }
            runner.WebURL = task.WebURL;
            return runner;
        }
        #endregion

        #region 工作流流程控制
        /// <summary>
        /// 撤回
        /// </summary>
        /// <param name="task"></param>
        /// <param name="isDeveloper"></param>
        /// <returns></returns>
        public WfWithdrawResult FlowWithdraw(TaskViewEntity task, bool isDeveloper)
        {
            WfAppRunner runner = GetWfAppRunnerByTaskID(task, isDeveloper);
            // isDeveloper both chooses the acting user and is passed on to WithdrawProcess.
            WfWithdrawResult result = service.WithdrawProcess(runner, isDeveloper);
            return result;
        }

        /// <summary>
        /// 退回
        /// </summary>
        /// <param name="task"></param>
        /// <param name="isDeveloper"></param>
        /// <returns></returns>
        public WfSentBackResult FlowSendBack(TaskViewEntity task, bool isDeveloper)
        {
            WfAppRunner runner = GetWfAppRunnerByTaskID(task, isDeveloper);
            // Here isDeveloper only chooses the acting user; SendBackProcess receives the runner
            // alone.
            WfSentBackResult result = service.SendBackProcess(runner);
            return result;
        }

        /// <summary>
        /// 返签
        /// </summary>
        /// <param name="task"></param>
        /// <param name="isDeveloper"></param>
        /// <returns></returns>
        public WfReversedResult FlowReverse(ProcessInstanceEntity task, bool isDeveloper)
        {
            // Built from a process instance rather than a task, so no TaskID or WebURL is set on
            // this runner.
            WfAppRunner runner = new WfAppRunner();
            runner.AppName = task.AppName;
            runner.AppInstanceID = task.AppInstanceID;
            runner.ProcessGUID = task.ProcessGUID;
            if (isDeveloper)
            {
                // With isDeveloper the call acts as the user who ended the instance.
                // EndedByUserID.Value throws InvalidOperationException when that ID is null.
                runner.UserID = task.EndedByUserID.Value;
                runner.UserName = task.EndedByUserName;
            }
            else
            {
                Performer p = GetUserMethod.GetCurrentLoginUser();
                runner.UserID = p.UserID;
                runner.UserName = p.UserName;
            }
            WfReversedResult result = service.ReverseProcess(runner);
            return result;

        }

        /// <summary>
        /// 设置任务已读
        /// </summary>
        /// <param name="task"></param>
        /// <param name="isDeveloper"></param>
        /// <returns></returns>
        public bool FlowSetTaskRead(TaskViewEntity task, bool isDeveloper)
        {
            // The session serves only the ownership lookup; SetTaskRead is called without it.
            using (IDbSession session = SessionFactory.CreateSession())
            {
                WfAppRunner runner = GetWfAppRunnerByTaskID(task, isDeveloper);
                // Looks up the task for the acting user. If the acting user does not hold it, the
                // method returns false and nothing is marked read.
                var taskitem = service.GetTaskOfMine(task.ActivityInstanceID, runner.UserID, runner.TaskID, session);
                if (taskitem != null)
                {
                    service.SetTaskRead(runner);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 委托任务
        /// </summary>
        /// <param name="task"></param>
        /// <param name="NotJsonDataString"></param>
        /// <returns></returns>
        public IDictionary<Guid, PerformerList> FlowEntrust(TaskViewEntity task, string NotJsonDataString)
        {
            TaskEntrustedEntity entrusted = new TaskEntrustedEntity();
            Performer p = GetUserMethod.GetCurrentLoginUser();

            entrusted.TaskID = task.TaskID;
            entrusted.RunnerID = p.UserID;
            entrusted.RunnerName = p.UserName;
            // The decoded map must hold an entry under CommonHelper.ZtreeTempGuid with at least
            // one performer. Only the first performer becomes the delegate, and a missing key
            // throws KeyNotFoundException.
            IDictionary<Guid, PerformerList> UserTmp = TreeHelper.DSerializeNotJsonToNextActivityPerformers(NotJsonDataString);
            entrusted.EntrustToUserID = UserTmp[CommonHelper.ZtreeTempGuid][0].UserID;
            entrusted.EntrustToUserName = UserTmp[CommonHelper.ZtreeTempGuid][0].UserName;
            entrusted.WebUrl = task.WebURL;
            service.EntrustTask(entrusted);
            // Returns the whole decoded map, not just the chosen delegate, so the caller can reuse
            // the selection.
            return UserTmp;
        }

        /// <summary>
        /// 更新流程状态
        /// </summary>
        /// <param name="ProcessInstanceID"></param>
        /// <param name="task"></param>
        /// <param name="PSE"></param>
        /// <param name="RecordStatusInvalid"></param>
        /// <returns></returns>
        public bool UpdateProcessState(int ProcessInstanceID, ProcessInstanceEntity task, ProcessStateEnum PSE, int RecordStatusInvalid)
        {
            // Only the process initiator may change the state. Any other logged-in user gets
            // false, and the service is not called.
            Performer p = GetUserMethod.GetCurrentLoginUser();
            //判断登录人是否为发起人
            if (service.GetProcessInitiator(ProcessInstanceID).UserID != p.UserID)
            {
                return false;
            }
            WfAppRunner runner = new WfAppRunner();
            runner.AppName = task.AppName;
            runner.AppInstanceID = task.AppInstanceID;
            runner.ProcessGUID = task.ProcessGUID;
            runner.UserID = p.UserID;
            runner.UserName = p.UserName;
            // The service receives the runner built from the instance together with the caller's
            // target state and RecordStatusInvalid value.
            return service.UpdateProcessState(ProcessInstanceID, runner, PSE, RecordStatusInvalid);
        }
        #endregion

        #endregion

        #region 工作流其他方法
        /// <summary>
        /// 根据taskid获取taskview对象
        /// </summary>
        /// <param name="taskID">taskid</param>
        /// <returns>taskview对象</returns>
        public TaskViewEntity GetTaskViewEntity(int taskID)
        {
            return service.GetTaskView(taskID);
        }

        /// <summary>
        /// 根据activityid和processid获取对应活动和任务的信息
        /// </summary>
        /// <param name="ActivityGUID"></param>
        /// <param name="ProcessInstanceID"></param>
        /// <returns></returns>
        public List<TaskViewEntity> GetTasksByActivityGUIDandProcessInstanceID(string ActivityGUID, int ProcessInstanceID)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                // Assumes the instance exists, because p is dereferenced on the next line without
                // a null check.
                ProcessInstanceEntity p = Related.GetProcessInstanceByProcessInstanceID(ProcessInstanceID, session);
                // Loads every task for the same business record and process definition, then
                // filters them in memory by activity.
                List<TaskViewEntity> tasklist = Related.GetTaskViewEntityList(p.AppInstanceID, p.ProcessGUID, session);

                // Keeps tasks of the given activity, earliest TAEndedDateTime first, with higher
                // TaskID first on ties. For example, tasks 5 and 7 with the same end time come out
                // as 7, then 5. Guid.Parse runs once per task and throws FormatException on a
                // malformed ActivityGUID.
                List<TaskViewEntity> result = tasklist.Where(x => x.ActivityGUID == Guid.Parse(ActivityGUID)).OrderBy(x => x.TAEndedDateTime).ThenByDescending(x => x.TaskID).ToList();
                return result;
            }

        }

        /// <summary>
        /// 根据ActivityInstanceID获取任务列表
        /// </summary>
        /// <param name="ActivityInstanceID"></param>
        /// <returns></returns>
        public List<TaskEntity> GetTasksByActivityInstanceID(int ActivityInstanceID)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                // The session is disposed as soon as the list is returned.
                return Related.GetTasksByActivityInstanceID(ActivityInstanceID, session);
            }
        }

        /// <summary>
        /// 获取转移状态列表
        /// </summary>
        /// <param name="ProcessInstanceID"></param>
        /// <returns></returns>
        public List<TransitionInstanceEntity> GetTransitionListByProcessInstanceID(int ProcessInstanceID)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                // Same pattern as above: one session per call, disposed after the lookup.
                return Related.GetTransitionInstanceList(ProcessInstanceID, session);

            }
        }

        /// <summary>
        /// 获取活动实例信息
        /// </summary>
        /// <param name="processInstanceID"></param>
        /// <returns></returns>
        public IList<ActivityInstanceEntity> GetActivityInstances(int processInstanceID)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                // Returns whatever the lookup loads for the instance, using a session that ends
                // with this call.
                return Related.GetActivityInstances(processInstanceID, session);

            }
        }

        /// <summary>
        /// 获取流程实例信息
        /// </summary>
        /// <param name="processInstanceID"></param>
        /// <returns></returns>
        public ProcessInstanceEntity GetProcessInstance(int processInstanceID)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                // Returns the entity as loaded; the session is gone by the time the caller uses
                // it.
                return Related.GetProcessInstanceByProcessInstanceID(processInstanceID, session);
            }

        }
        #endregion

        #region 工作流各种状态值解析

        /// <summary>
        /// 解析流程状态
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ProcessStateRender(string value)
        {
            // Compares the exact string, so 3, any unknown code, or a null value all give an empty
            // string. Code 6 reads as cancel here, while the activity renderer uses different text
            // for 6.
            if (value == "1") return "准备";
            else if (value == "2") return "运行";
            else if (value == "4") return "完成";
            else if (value == "5") return "挂起";
            else if (value == "6") return "取消";
            else if (value == "7") return "终止";
            else return "";
        }

        /// <summary>
        /// 解析活动实例状态
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ActivityStateRender(string value,int BackwardType)
        {
            // Each test is independent and appends text. The state word comes first and an
            // optional backward suffix follows. For example, value "4" with BackwardType 2 gives
            // "完成(被退回)", and an unknown value with BackwardType 1 gives only "(被撤销)".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (value == "1") sb.Append("准备");
            if (value == "2") sb.Append("运行");
            if (value == "4") sb.Append("完成");
            if (value == "5") sb.Append("挂起");
            if (value == "6") sb.Append("撤销");
            if (value == "7") sb.Append("退回");
            if (BackwardType == 1) sb.Append("(被撤销)");
            if (BackwardType == 2) sb.Append("(被退回)");
            if (BackwardType == 3) sb.Append("(被返签)");
            return sb.ToString();
        }

        /// <summary>
        /// 解析任务状态
        /// </summary>
        /// <param name="value"></param>
        /// <param name="TaskType"></param>
        /// <param name="ActivityStateValue"></param>
        /// <returns></returns>
        public string TaskStateRender(string value, int TaskType, int ActivityStateValue)
        {
            // Task states are single power-of-two codes from 1 to 32, matched as exact strings, so
            // a combined value such as "12" appends no state word.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (value == "1") sb.Append("等待办理");
            if (value == "2") sb.Append("办理状态");
            if (value == "4") sb.Append("正常完成");
            if (value == "8") sb.Append("撤销");
            if (value == "16") sb.Append("退回");
            if (value == "32") sb.Append("关闭");
            // Adds the completed mark whenever the activity state is at or above Completed,
            // whatever the task state is. For example, value "1" on a completed activity gives
            // "等待办理(完成)".
            if (ActivityStateValue >= (int)ActivityStateEnum.Completed) sb.Append("(完成)");
            // TaskType 128 and 256 are tested by equality, so at most one transfer note is added.
            if (TaskType == 128)
            {
                sb.Append("(由他人转交)");
            }
            if (TaskType == 256)
            {
                sb.Append("(已转交他人)");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 解析任务类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string TaskTypeRender(string value)
        {
            // Uses the same 128 and 256 transfer codes as TaskStateRender, but takes them as
            // strings and returns an empty string for anything else.
            if (value == "1") return "人工分配";
            else if (value == "2") return "自动分配";
            else if (value == "128") return "由他人转交";
            else if (value == "256") return "已转交至他人";
            else return "";
        }

        #endregion


    }
}
