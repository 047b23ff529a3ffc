/*
 * Wraps the workflow engine's start, run, withdraw, send-back and reverse operations for callers
 * that name a process by AppInstanceID and ProcessGUID instead of by task. Each task-based
 * operation first finds a task through DeveloperGetRunningTask or DeveloperGetCompleteTask. It
 * derives transition conditions from that task when none are passed and hands the task to
 * FlowHelper. When the result has an empty Message, it refreshes the WFREFER row through
 * UpdateRecordProcess. An empty Message is read as success throughout, and each lookup opens its
 * own database session.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Service;
using QuavoTra.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuavoTra.Helper
{
    public partial class DeveloperHelper
    {
        /// <summary>
        /// These three helpers are created once per DeveloperHelper and used by every call on that
        /// instance.
        /// </summary>
        WorkflowService service = new WorkflowService();
        FlowHelper flow = new FlowHelper();
        ProcessInstanceRelated Related = new ProcessInstanceRelated();

        #region 获取流水AppInstanceId
        /// <summary>
        /// (先获取一个AppInstanceId)减少重复性
        /// </summary>
        /// <returns></returns>
        public int DeveloperGetAppInstanceID()
        {
            // Draws the next value of the WFAPP_SQ sequence. DeveloperStartProcess takes this
            // value as the new instance's AppInstanceID before the engine starts, so the ID is
            // known even when the start reports an error.
            return ConfigHelper.GetSQ(RepositoryFactory.CreateRepository(), "WFAPP_SQ");
        }
        #endregion

        #region 获取流程实例信息
        /// <summary>
        /// 通过ProcessInstanceID获取最新一个流程实例
        /// </summary>
        /// <param name="ProcessInstanceID"></param>
        /// <returns></returns>
        public ProcessInstanceEntity DeveloperGetProcessInstanceByProcessInstanceID(int ProcessInstanceID)
        {
            // The session is disposed as soon as the lookup returns, so the entity is used outside
            // it.
            using (IDbSession session = SessionFactory.CreateSession())
            {
                return Related.GetProcessInstanceByProcessInstanceID(ProcessInstanceID, session);
            }
        }
        /// <summary>
        /// 通过AppInstanceId和ProcessGUID获取流程实例
        /// </summary>
        /// <param name="AppInstanceID"></param>
        /// <param name="ProcessGUID"></param>
        /// <returns></returns>
        public ProcessInstanceEntity DeveloperGetProcessInstanceByAppInstanceIDAndProcessGUID(int AppInstanceID, Guid ProcessGUID)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                // When several instances share AppInstanceID and ProcessGUID, the first in the
                // order the query returns is used.
                return Related.GetProcessInstanceByAppInstanceIDAndProcessGUID(AppInstanceID, ProcessGUID, session).FirstOrDefault();
            }
        }
        #endregion

        #region 获取节点信息
        /// <summary>
        /// 通过AppInstanceId和ProcessGUID获取运行中的节点
        /// </summary>
        /// <param name="AppInstanceID"></param>
        /// <param name="ProcessGUID"></param>
        /// <param name="isNeedProcessRunning">加流程为运行状态</param>
        /// <returns></returns>
        public List<ActivityInstanceEntity> DeveloperGetRunningNodeList(int AppInstanceID, string ProcessGUID, bool isNeedProcessRunning)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                ProcessInstanceEntity CurrentProcess = null;
                // Guid.Parse throws FormatException when ProcessGUID is not GUID text. With
                // isNeedProcessRunning, the first instance whose state is Running is taken;
                // otherwise the first instance of any state.
                if (isNeedProcessRunning)
                    CurrentProcess = Related.GetProcessInstanceByAppInstanceIDAndProcessGUID(AppInstanceID, Guid.Parse(ProcessGUID), session).Where(x => x.ProcessState == (short)ProcessStateEnum.Running).FirstOrDefault();
                else
                    CurrentProcess = Related.GetProcessInstanceByAppInstanceIDAndProcessGUID(AppInstanceID, Guid.Parse(ProcessGUID), session).FirstOrDefault();
                // No such process (or none running when one is needed): no nodes.
                if (CurrentProcess == null)
                    return new List<ActivityInstanceEntity>();

                //节点ActivityGUID可能更换了,一个流程里可能有多个相同的节点名称，故用此方法获取运行中的节点
                List<ActivityInstanceEntity> All = Related.GetActivityInstances(CurrentProcess.ProcessInstanceID, session).ToList();
                // An activity counts as current when it is not completed and its state is Open or
                // Running. Several can match when branches run in parallel.
                List<ActivityInstanceEntity> lst = All.Where(x => x.IsActivityCompleted == 0 && (x.ActivityState == (short)ActivityStateEnum.Open || x.ActivityState == (short)ActivityStateEnum.Running)).ToList();

                //未实例化无法获取节点,结束节点无法获取节点信息 故此做下处理
                if (lst.Count > 0)
                {
                    return lst;
                }
                else
                {
                    // When nothing is current, as after the process has ended, a one-element list
                    // holding the end-node instance is returned. FirstOrDefault puts null in that
                    // element when there is no end node.
                    List<ActivityInstanceEntity> lstl = new List<ActivityInstanceEntity>();
                    lstl.Add(All.Where(x => x.ActivityType == (short)ActivityTypeEnum.EndNode).FirstOrDefault());
                    return lstl;
                }

            }
        }

        #endregion

        #region 获取任务
        /// <summary>
        /// 获取待办任务
        /// </summary>
        /// <param name="ProcessGUID"></param>
        /// <param name="ActivityGUID"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public TaskViewEntity DeveloperGetRunningTask(int AppInstanceID, string ProcessGUID, string ActivityGUID, int? UserID)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                TaskViewEntity entity = null;

                // An empty ProcessGUID maps to Guid.Empty instead of going to Guid.Parse, which
                // would throw on it.
                List<TaskViewEntity> lstTask = Related.GetTaskViewEntityList(AppInstanceID, ProcessGUID == "" ? Guid.Empty : Guid.Parse(ProcessGUID), session);
                // A task is pending only when its process is Running, its activity is uncompleted
                // and Open or Running, its TaskState is 1 or 2, and its TaskType is 1, 2 or 128.
                // The codes are matched exactly as written.
                IEnumerable<TaskViewEntity> ie = lstTask.Where(x => x.ProcessState == (short)ProcessStateEnum.Running && x.IsActivityCompleted == 0 && (x.ActivityState == (short)ActivityStateEnum.Open || x.ActivityState == (short)ActivityStateEnum.Running) && (x.TaskState == 1 || x.TaskState == 2) && (x.TaskType == 1 || x.TaskType == 2 || x.TaskType == 128));
                //用于判断并行任务有多个相同节点名称情况
                if (!string.IsNullOrEmpty(ActivityGUID))
                    ie = ie.Where(x => x.ActivityGUID == Guid.Parse(ActivityGUID));
                //并行情况下要用UserID判断
                if (UserID != null)
                    entity = ie.Where(x => x.AssignedToUserID == UserID.Value).FirstOrDefault();
                else
                    entity = ie.FirstOrDefault();

                // With a UserID, only that user's task is taken. Without one, the first matching
                // task of any assignee is taken, which in parallel branches depends on list order.
                // Null means no match, and DeveloperRunProcess and DeveloperSendBack turn that
                // into NotFound with NoTask.
                return entity;
            }
        }
        /// <summary>
        /// 获取已办任务
        /// </summary>
        /// <param name="ProcessGUID"></param>
        /// <param name="ActivityGUID"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public TaskViewEntity DeveloperGetCompleteTask(int AppInstanceID, string ProcessGUID, string ActivityGUID, int? UserID)
        {
            using (IDbSession session = SessionFactory.CreateSession())
            {
                TaskViewEntity entity = null;

                List<TaskViewEntity> lstTask = Related.GetTaskViewEntityList(AppInstanceID, ProcessGUID == "" ? Guid.Empty : Guid.Parse(ProcessGUID), session);
                // Completed tasks are selected only by IsActivityCompleted == 1, with no check on
                // process, activity or task state.
                IEnumerable<TaskViewEntity> ie = lstTask.Where(x => x.IsActivityCompleted == 1);
                //用于判断并行任务有多个相同节点名称情况
                if (!string.IsNullOrEmpty(ActivityGUID))
                    ie = ie.Where(x => x.ActivityGUID == Guid.Parse(ActivityGUID));
                //并行情况下要用UserID判断
                if (UserID != null)
                    entity = ie.Where(x => x.AssignedToUserID == UserID.Value).FirstOrDefault();
                else
                    entity = ie.FirstOrDefault();

                // DeveloperWithdraw uses this to find the task the user already finished; null
                // leads to its NotFound result.
                return entity;
            }
        }
        #endregion

        #region 获取下步执行人
        /// <summary>
        /// 获取下步执行人
        /// </summary>
        /// <param name="AppInstanceID"></param>
        /// <param name="ProcessGUID"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public IDictionary<Guid, PerformerList> DeveloperGetRunningNodeNext(int AppInstanceID, string ProcessGUID, int? UserID, IDictionary<string, string> TransCondition = null, string ActivityGUID = null)
        {
            // Uses the same task lookup as DeveloperRunProcess, and null here means no pending
            // task was found.
            TaskViewEntity entity = DeveloperGetRunningTask(AppInstanceID, ProcessGUID, ActivityGUID, UserID);
            if (entity == null)
                return null;
            // Conditions are derived from the task only when the argument is null, so an empty
            // dictionary is passed on as it is.
            if (TransCondition == null)
                TransCondition = TreeHelper.GetConditionByTask(entity);
            // The runner supplies the current user, who is used only when the next step is the end
            // node.
            WfAppRunner runner = flow.GetWfAppRunnerByTaskID(entity, true);

            //获取下一个节点
            IList<NodeView> list = service.GetNextActivityTreeByTask(entity, TransCondition);

            //返回参数 key为节点ID，value为节点人的列表信息
            IDictionary<Guid, PerformerList> PerformersDictionary = new Dictionary<Guid, PerformerList>();

            //线条直转则直接获取节点经办人id并附值
            if (list.Count == 1 && list[0].ActivityType == ActivityTypeEnum.EndNode)
            {
                // A single next node that is the end node gets the current user as its only
                // performer. For example, a last step going straight to the end returns one entry,
                // the end node's ID mapped to the current user.
                PerformerList performers = new PerformerList();
                performers.Add(new Performer(runner.UserID, runner.UserName));
                PerformersDictionary.Add(list[0].ID, performers);
            }
            else
            {
                foreach (NodeView n in list)
                {
                    // Any next node without users makes the whole method return null, even if
                    // earlier nodes had users.
                    if (n.Users.Count == 0)
                    {
                        WfRunAppResult runResult = new WfRunAppResult();
                        runResult.Status = WfExecutedStatus.Error;
                        runResult.Message = "运行失败，无法获取下步执行人员信息！";
                        return null;
                    }
                    // Dictionary.Add throws ArgumentException if two next nodes share an ID.
                    PerformersDictionary.Add(n.ID, n.Users);
                }
            }

            return PerformersDictionary;
        }
        #endregion

        #region 流转相关
        /// <summary>
        /// Message for the NotFound results of run, withdraw and send-back.
        /// </summary>
        private const string NoTask = "对不起，没有找到可办理的任务！";
        /// <summary>
        /// 开始流程流转
        /// </summary>
        /// <param name="RECORDGUID"></param>
        /// <param name="ProcessGUID"></param>
        /// <param name="PARENT_PROCESSINSTANCEID"></param>
        /// <param name="AppName"></param>
        /// <param name="TransCondition"></param>
        /// <param name="NSE"></param>
        /// <returns></returns>
        public WfStartedResult DeveloperStartProcess(string RECORDGUID, string ProcessGUID, int? PARENT_PROCESSINSTANCEID, string AppName = null, IDictionary<string, string> TransCondition = null,NextStepEnum NSE = NextStepEnum.ButtonStraightTypeFirstUser)
        {
            //先获取一个appInstanceId
            int AppInstanceID = DeveloperGetAppInstanceID();
            // AppName falls back to the ProcessGUID text, and NSE together with TransCondition go
            // to FlowStartProcess unchanged.
            WfStartedResult result = flow.FlowStartProcess(ProcessGUID, AppName == null ? ProcessGUID : AppName, AppInstanceID, null,NSE, TransCondition);

            //临时appInstanceIdl,为了方便获取该条数据所关联的所有信息
            result.TempAppInstanceID = AppInstanceID;
            // A WFREFER row is written only when the start's Message is null or empty. GetWFREFER
            // then reads back the nodes that this start just created under the new AppInstanceID.
            if (string.IsNullOrEmpty(result.Message))
            {
                WFREFERMethod RefMethod = new WFREFERMethod();
                // The returned count is not checked.
                RefMethod.InsertProcess(GetWFREFER(AppInstanceID, ProcessGUID, RECORDGUID, PARENT_PROCESSINSTANCEID));
            }
            return result;
        }
        /// <summary>
        /// 流转中
        /// </summary>
        /// <param name="AppInstanceID"></param>
        /// <param name="ProcessGUID"></param>
        /// <param name="UserID"></param>
        /// <param name="TransCondition"></param>
        /// <param name="PerformersJSON"></param>
        /// <param name="ActivityGUID"></param>
        /// <returns></returns>
        public WfRunAppResult DeveloperRunProcess(int AppInstanceID, string ProcessGUID, int? UserID, IDictionary<string, string> TransCondition = null, string PerformersJSON = null, string ActivityGUID = null)
        {
            // The task is found by the same filters as DeveloperGetRunningTask, so ActivityGUID
            // and UserID choose among parallel tasks.
            TaskViewEntity entity = DeveloperGetRunningTask(AppInstanceID, ProcessGUID, ActivityGUID, UserID);
            if (entity == null)
                return new WfRunAppResult { Status = WfExecutedStatus.NotFound, Message = NoTask };
            if (TransCondition == null)
                TransCondition = TreeHelper.GetConditionByTask(entity);
            WfRunAppResult result;
            // A non-empty PerformersJSON runs with those performers. Otherwise
            // FlowRunProcessGOStraight is used, and an empty string counts as absent.
            if (!string.IsNullOrEmpty(PerformersJSON))
                result = flow.FlowRunProcess(PerformersJSON, entity, true, TransCondition);
            else
                result = flow.FlowRunProcessGOStraight(entity, true, TransCondition);

            // The row is refreshed from the task's own IDs instead of the arguments, so it is
            // found even when the ProcessGUID argument was empty.
            if (string.IsNullOrEmpty(result.Message))
                UpdateRecordProcess(entity.ProcessInstanceID, entity.AppInstanceID, entity.ProcessGUID.ToString());
            return result;
        }
        /// <summary>
        /// 流程撤回
        /// </summary>
        /// <param name="AppInstanceID"></param>
        /// <param name="ProcessGUID"></param>
        /// <param name="UserID"></param>
        /// <param name="ActivityGUID"></param>
        /// <returns></returns>
        public WfWithdrawResult DeveloperWithdraw(int AppInstanceID, string ProcessGUID, int? UserID, string ActivityGUID = null)
        {
            // Withdrawal starts from a completed task, not a pending one.
            TaskViewEntity entity = DeveloperGetCompleteTask(AppInstanceID, ProcessGUID, ActivityGUID, UserID);
            if (entity == null)
                return new WfWithdrawResult { Status = WfExecutedStatus.NotFound, Message = NoTask };
            WfWithdrawResult result = flow.FlowWithdraw(entity, true);
            if (string.IsNullOrEmpty(result.Message))
                UpdateRecordProcess(entity.ProcessInstanceID, entity.AppInstanceID, entity.ProcessGUID.ToString());
            return result;
        }
        /// <summary>
        /// 发起阅件，退回(无法确定哪个节点退回也用其中一个节点发起退回)
        /// </summary>
        /// <param name="AppInstanceID"></param>
        /// <param name="ProcessGUID"></param>
        /// <param name="UserID"></param>
        /// <param name="ActivityGUID"></param>
        /// <returns></returns>
        public WfSentBackResult DeveloperSendBack(int AppInstanceID, string ProcessGUID, int? UserID, string ActivityGUID = null)
        {
            // Send-back starts from the pending task, picked by the same filters as a run.
            TaskViewEntity entity = DeveloperGetRunningTask(AppInstanceID, ProcessGUID, ActivityGUID, UserID);
            if (entity == null)
                return new WfSentBackResult { Status = WfExecutedStatus.NotFound, Message = NoTask };
            WfSentBackResult result = flow.FlowSendBack(entity, true);
            if (string.IsNullOrEmpty(result.Message))
                UpdateRecordProcess(entity.ProcessInstanceID, entity.AppInstanceID, entity.ProcessGUID.ToString());
            return result;
        }
        /// <summary>
        /// 流程结束
        /// </summary>
        /// <param name="ProcessInstanceID"></param>
        /// <returns></returns>
        public WfReversedResult DeveloperReverse(int ProcessInstanceID)
        {
            // Reversal goes by ProcessInstanceID alone, and the refresh takes AppInstanceID and
            // ProcessGUID from the loaded instance.
            ProcessInstanceEntity process = DeveloperGetProcessInstanceByProcessInstanceID(ProcessInstanceID);
            WfReversedResult result = flow.FlowReverse(process, true);
            if (string.IsNullOrEmpty(result.Message))
                UpdateRecordProcess(process.ProcessInstanceID, process.AppInstanceID, process.ProcessGUID.ToString());
            return result;
        }
        #endregion
    }
}
