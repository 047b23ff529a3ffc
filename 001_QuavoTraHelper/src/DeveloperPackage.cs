/*
 * Gives business code one entry point for driving workflow processes that are tied to business
 * records, and for reading their state. Most methods accept either a record key (RECORDGUID with
 * ProcessGUID) or a process instance ID, and the record key wins when both are given. A record key
 * is resolved to its WFREFER row and an instance ID to the engine's process instance entity. The
 * application instance ID, process GUID or instance ID found that way is then handed to one shared
 * DeveloperHelper. In most methods, a record key with no WFREFER row ends in a failed result,
 * null, zero or a message instead of a call into the helper. Two methods go to the database
 * directly: one walks the WFREFER parent-child tree and one rewrites the engine instance's process
 * state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Core;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Engine.Data;
using Dapper;

namespace QuavoTra.Helper
{
    /// <summary>
    /// 工作流开发包
    /// </summary>
    public class DeveloperPackage
    {
        /// <summary>
        /// Created with the package object and reused by each of its methods for lookups and engine
        /// actions; no method replaces it.
        /// </summary>
        private DeveloperHelper flow = new DeveloperHelper();

        /// <summary>
        /// Shared text for a record key that has no WFREFER row. It is used as the failure message
        /// of results, and DeveloperViewProcess returns it directly as its string.
        /// </summary>
        private const string NoProcess = "对不起，该记录没有关联的流程！";

        /// <summary>
        /// 得到一个流程实体
        /// </summary>
        /// <param name="ProcessInstanceID"></param>
        /// <returns></returns>
        public QuavoTra.Engine.Business.Entity.ProcessInstanceEntity GetProcessInstance(int ProcessInstanceID)
        {
            // Pass-through with no existence check here, so for an unknown ID the caller gets
            // whatever the helper returns.
            return flow.DeveloperGetProcessInstanceByProcessInstanceID(ProcessInstanceID);
        }

        /// <summary>
        /// 使用业务表状态，获取工作流下一节点对应的业务表状态
        /// 配合使用场景: 我现在有一个业务状态，比如已删除，我要得到“已删除”对应的MES的下一节点的工作流节点是什么
        /// 不包括发起节点
        /// 发起和发送以外的节点才会返回值
        /// </summary>
        /// <param name="processGUID">流程ID</param>
        /// <param name="StatusCode">业务表状态</param>
        /// <param name="TransCondition">流程参数条件</param>
        /// <returns></returns>
        public string GetNextStatusCode(Guid processGUID, string StatusCode, IDictionary<string, string> TransCondition = null)
        {
            // A new status mapper is made on each call, so no mapping rows are held by this object
            // between calls.
            WFACTIVITYSTATUSMethod wfsMth = new WFACTIVITYSTATUSMethod();
            return wfsMth.GetNextStatusCode(processGUID, StatusCode, TransCondition);
        }


        /// <summary>
        /// 得到一个流程,ProcessFormID=PROCESSINSTANCEID 或者 RECORDGUID不能同时为空
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="ProcessFormID">流程实例ID = 流程单ID</param>
        public WFREFER DeveloperGetProcess(string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID)
        {
            // RECORDGUID takes precedence. The instance ID is used only when RECORDGUID is null or
            // empty, and ProcessGUID plays no part on that path.
            if (!string.IsNullOrEmpty(RECORDGUID)){
                return flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
            }
            else if (PROCESSINSTANCEID != null){
                // Reads the WFREFER row by instance ID through WFREFERMethod rather than through
                // the helper; the result is null when no row matches.
                return new WFREFERMethod().GetProcessByPROCESSINSTANCEID(PROCESSINSTANCEID.Value);
            }
            // Neither key was given, so there is nothing to look up.
            return null;
        }
        /// <summary>
        /// 得到一个流程,ProcessFormID=PROCESSINSTANCEID 或者 RECORDGUID不能同时为空
        /// 其中返回的WFREFER 属性里面APPINSTANCEID是这个流程树的所有子子节点的流程
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="ProcessFormID">流程实例ID = 流程单ID</param>
        public List<WFREFER> DeveloperGetProcessWithParent(string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID)
        {
            WFREFER wfPROCESS = null;
            // Same key precedence as DeveloperGetProcess. With neither key the method returns
            // null, while a key with no matching row returns an empty list below.
            if (!string.IsNullOrEmpty(RECORDGUID)){
                wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
            }
            else if (PROCESSINSTANCEID != null)
            {
                wfPROCESS = new WFREFERMethod().GetProcessByPROCESSINSTANCEID(PROCESSINSTANCEID.Value);
            }
            else
            {
                return null;
            }
            // A key with no link row has no process tree.
            if (wfPROCESS == null)
                return new List<WFREFER>();
            List<WFREFER> ls = null;
            // The session is disposed at the end of the block, after ToList has already pulled
            // every row, so the list stays usable afterwards.
            using (var conn=SessionFactory.CreateSession())
            {
                // Oracle hierarchical query: START WITH selects the resolved instance's row, and
                // CONNECT BY PRIOR keeps adding rows whose PARENT_PROCESSINSTANCEID equals a
                // PROCESSINSTANCEID already found. The result is the instance itself plus its
                // descendants at every depth, never its parents. Example: instance 10 with child
                // 11 and grandchild 12 yields rows 10, 11 and 12.
                string sql = "select t.* from WFREFER t start with t.PROCESSINSTANCEID='" + wfPROCESS.PROCESSINSTANCEID + "' connect by prior t.PROCESSINSTANCEID = t.PARENT_PROCESSINSTANCEID";
                // Sorting by PROCESSINSTANCEID replaces the order the hierarchical query produced,
                // so a row's depth in the tree can no longer be read from its position.
                ls = conn.Connection.Query<WFREFER>(sql).OrderBy(x=>x.PROCESSINSTANCEID).ToList();

            }
                    
            return ls;
        }
        /// <summary>
        /// 启动一个工作流(流程开始、发起--创建一个新的流程)
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="PARENT_PROCESSINSTANCEID">父流程实例ID</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="AppName">流程单名称</param>
        /// <param name="TransCondition">流程参数</param>
        /// <returns></returns>
        public WfExecutedResult DeveloperStartProcess(string RECORDGUID, string ProcessGUID, int? PARENT_PROCESSINSTANCEID, int? UserID, string AppName = null, IDictionary<string, string> TransCondition = null)
        {
            // Checks for an existing WFREFER row for this record and process to decide between
            // advancing an existing instance and starting a new one.
            WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
            if (wfPROCESS != null)
            {
                QuavoTra.Engine.Service.WorkflowService wfs = new QuavoTra.Engine.Service.WorkflowService();
                // Guid.Parse throws FormatException when ProcessGUID is not a GUID. This path
                // therefore needs a well-formed value, while the new-start path below does not
                // parse it.
                var activityStart = wfs.GetFirstActivity(Guid.Parse(ProcessGUID));
                // Guid.ToString() yields the lowercase hyphenated form, and the comparison is
                // ordinal, so the stored ACTIVITYGUID must be in that same form to match. When the
                // record still sits at the first activity, a repeated start call advances the
                // existing instance instead of creating a second one.
                if (activityStart.ActivityGUID.ToString() == wfPROCESS.ACTIVITYGUID)
                {
                    return flow.DeveloperRunProcess(wfPROCESS.APPINSTANCEID, wfPROCESS.PROCESSGUID, UserID, TransCondition);
                }
                else
                {
                    // The record exists but has moved past the first activity; the failure carries
                    // Status NotFound in addition to its message.
                    var res1=WfExecutedResult.Failed("对不起，该记录已经存在！");
                    res1.Status = WfExecutedStatus.NotFound;
                    return res1;


                }
            }
            else
            {
                WfStartedResult executedResult=null;
                // UserID only selects which NextStepEnum mode is handed to the helper; the start
                // call itself does not receive it.
                if (UserID==null)
                {
                    executedResult = flow.DeveloperStartProcess(RECORDGUID, ProcessGUID, PARENT_PROCESSINSTANCEID, AppName, TransCondition, NextStepEnum.ButtonStraightTypeFirstUser);

                }
                else
                {
                    executedResult = flow.DeveloperStartProcess(RECORDGUID, ProcessGUID, PARENT_PROCESSINSTANCEID, AppName, TransCondition, NextStepEnum.MixType);
                }
                WfExecutedResult res2;
                // Success is judged only by an empty Message on the start result. A non-empty
                // message becomes the failure text, and no other data from the start result is
                // copied into the returned result.
                if (string.IsNullOrEmpty(executedResult.Message))
                {
                    res2 = WfExecutedResult.Success();
                }
                else
                {
                    res2 = WfExecutedResult.Failed(executedResult.Message);
                }
                  return res2;
            }
        }
        /// <summary>
        /// 启动一个工作流，再跳到它的下一个节点
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="PARENT_PROCESSINSTANCEID">父流程实例ID</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="AppName">流程单名称</param>
        /// <param name="PerformersJSON">流程下一节点的参与者</param>
        /// <param name="TransConditionStart">发起节点参数条件</param>
        /// <param name="TransConditionFirst">第一节点参数条件</param>
        /// <returns></returns>
        public WfExecutedResult DeveloperStartProcessJumpFirstStep(string RECORDGUID, string ProcessGUID, int? PARENT_PROCESSINSTANCEID, int? UserID, string AppName = null, string PerformersJSON = null, IDictionary<string, string> TransConditionStart = null, IDictionary<string, string> TransConditionFirst = null)
        {
            // Same existing-row check as DeveloperStartProcess. Here the advance uses
            // TransConditionFirst and PerformersJSON and passes the first activity's GUID as
            // ActivityGUID.
            WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
            if (wfPROCESS != null)
            {
                QuavoTra.Engine.Service.WorkflowService wfs = new QuavoTra.Engine.Service.WorkflowService();
                var activityStart = wfs.GetFirstActivity(Guid.Parse(ProcessGUID));
                if (activityStart.ActivityGUID.ToString() == wfPROCESS.ACTIVITYGUID)
                {
                    return flow.DeveloperRunProcess(wfPROCESS.APPINSTANCEID, wfPROCESS.PROCESSGUID, UserID, TransConditionFirst, PerformersJSON, activityStart.ActivityGUID.ToString());
                }
                else
                {
                    // The existing row is not at the first activity; this fails with Status
                    // NotFound and a different message than DeveloperStartProcess uses.
                    var res1 = WfExecutedResult.Failed("对不起，该记录不在开始节点！");
                    res1.Status = WfExecutedStatus.NotFound;
                    return res1;
                }
            }
            else
            {
                WfStartedResult executedResult = null;
                if (UserID == null)
                {
                    // TransConditionStart is used only to create the instance; TransConditionFirst
                    // is used for the step that follows.
                    executedResult = flow.DeveloperStartProcess(RECORDGUID, ProcessGUID, PARENT_PROCESSINSTANCEID, AppName, TransConditionStart, NextStepEnum.ButtonStraightTypeFirstUser);
                }
                else
                {
                    executedResult = flow.DeveloperStartProcess(RECORDGUID, ProcessGUID, PARENT_PROCESSINSTANCEID, AppName, TransConditionStart, NextStepEnum.MixType);
                }
                WfExecutedResult res2;
                if (string.IsNullOrEmpty(executedResult.Message))
                {
                    // Reads the WFREFER row again after the start, so the advance uses the new
                    // instance's APPINSTANCEID and PROCESSGUID. This depends on the start having
                    // written a row for the same RECORDGUID and ProcessGUID.
                    WFREFER wfPROCESS2 = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
                    // No ActivityGUID is passed on this path. If this step fails, the method does
                    // nothing to undo the start; only the run result is returned.
                    res2 = flow.DeveloperRunProcess(wfPROCESS2.APPINSTANCEID, wfPROCESS2.PROCESSGUID, UserID, TransConditionFirst, PerformersJSON);
                }
                else
                {
                    res2 = WfExecutedResult.Failed(executedResult.Message);
                }
                return res2;
            }
           
        }



        /// <summary>
        /// 运行工作流
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="ProcessFormID">流程实例ID = 流程单ID</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="TransCondition">流程参数</param>
        /// <param name="PerformersJSON">流程下一节点的参与者</param>
        /// <param name="ActivityGUID">流程下一节点的节点ID</param>
        public WfExecutedResult DeveloperRunProcess(string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID, int? UserID, IDictionary<string, string> TransCondition = null,string PerformersJSON=null,string ActivityGUID=null)
        {
            // Record-key path: resolves the WFREFER row and hands its APPINSTANCEID and
            // PROCESSGUID to the helper; a missing row fails with NoProcess.
            if (!string.IsNullOrEmpty(RECORDGUID))
            {
                WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
                if (wfPROCESS == null)
                    return WfExecutedResult.Failed(NoProcess);
                return flow.DeveloperRunProcess(wfPROCESS.APPINSTANCEID, wfPROCESS.PROCESSGUID, UserID, TransCondition, PerformersJSON, ActivityGUID);
            }
            else if (PROCESSINSTANCEID != null)
            {
                // Instance path: loads the engine's process instance and uses its AppInstanceID
                // and ProcessGUID, so the ProcessGUID argument is not used here.
                var pi= flow.DeveloperGetProcessInstanceByProcessInstanceID(PROCESSINSTANCEID.Value);
                return flow.DeveloperRunProcess(pi.AppInstanceID, pi.ProcessGUID.ToString(), UserID, TransCondition, PerformersJSON, ActivityGUID);
            }
            
            // Reached only when RECORDGUID is null or empty and PROCESSINSTANCEID is null.
            return WfExecutedResult.Failed("对不起，记录ID和流程ID不能同时为空！");
        }
         /// <summary>
        /// 获得下一步执行参与者
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="ProcessFormID">流程实例ID = 流程单ID</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="TransCondition">流程参数</param>
        public IDictionary<Guid, PerformerList> DeveloperGetProcessNext(string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID, int? UserID, IDictionary<string, string> TransCondition = null,string ActivityGUID=null)
        {
            // Same key resolution as DeveloperRunProcess, but failure is shown by null instead of
            // a result object: a missing WFREFER row and a call with no key both return null.
            if (!string.IsNullOrEmpty(RECORDGUID))
            {
                WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
                if (wfPROCESS == null)
                    return null;
                return flow.DeveloperGetRunningNodeNext(wfPROCESS.APPINSTANCEID, wfPROCESS.PROCESSGUID, UserID, TransCondition, ActivityGUID);
            }
            else if (PROCESSINSTANCEID != null)
            {
                var pi = flow.DeveloperGetProcessInstanceByProcessInstanceID(PROCESSINSTANCEID.Value);
                return flow.DeveloperGetRunningNodeNext(pi.AppInstanceID, pi.ProcessGUID.ToString(), UserID, TransCondition, ActivityGUID);
            }

            return null;
        }
         /// <summary>
        /// 撤回流程
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="ProcessFormID">流程实例ID = 流程单ID</param>
        /// <param name="UserID">用户ID</param>
        public WfExecutedResult DeveloperWithdrawProcess(string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID, int? UserID,string ActivityGUID = null)
        {
            // Follows the shared pattern: record key first, then instance ID, then a failure
            // message. ActivityGUID is passed through unchanged and may be null.
            if (!string.IsNullOrEmpty(RECORDGUID))
            {
                WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
                if (wfPROCESS == null)
                    return WfExecutedResult.Failed(NoProcess);
                return flow.DeveloperWithdraw(wfPROCESS.APPINSTANCEID, wfPROCESS.PROCESSGUID, UserID, ActivityGUID);
            }
            else if (PROCESSINSTANCEID != null)
            {
                var pi = flow.DeveloperGetProcessInstanceByProcessInstanceID(PROCESSINSTANCEID.Value);
                return flow.DeveloperWithdraw(pi.AppInstanceID, pi.ProcessGUID.ToString(), UserID, ActivityGUID);
            }

            return WfExecutedResult.Failed("对不起，记录ID和流程ID不能同时为空！");
        }
        /// <summary>
        /// 驳回流程到上一个节点
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="ProcessFormID">流程实例ID = 流程单ID</param>
        /// <param name="UserID">用户ID</param>
        public WfExecutedResult DeveloperSendBackProcess(string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID, int? UserID, string ActivityGUID = null)
        {
            // Resolves keys exactly as the withdraw method does; only the helper call differs.
            if (!string.IsNullOrEmpty(RECORDGUID))
            {
                WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
                if (wfPROCESS == null)
                    return WfExecutedResult.Failed(NoProcess);
                return flow.DeveloperSendBack(wfPROCESS.APPINSTANCEID, wfPROCESS.PROCESSGUID, UserID, ActivityGUID);
            }
            else if (PROCESSINSTANCEID != null)
            {
                var pi = flow.DeveloperGetProcessInstanceByProcessInstanceID(PROCESSINSTANCEID.Value);
                return flow.DeveloperSendBack(pi.AppInstanceID, pi.ProcessGUID.ToString(), UserID, ActivityGUID);
            }

            return WfExecutedResult.Failed("对不起，记录ID和流程ID不能同时为空！");
        }
        /// <summary>
        /// 撤销流程
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="ProcessFormID">流程实例ID = 流程单ID</param>
        public WfExecutedResult DeveloperReverseProcess(string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID)
        {
            if (!string.IsNullOrEmpty(RECORDGUID))
            {
                WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
                if (wfPROCESS == null)
                    return WfExecutedResult.Failed(NoProcess);
                // Reversal needs only the instance ID, so this path takes PROCESSINSTANCEID from
                // the WFREFER row and ignores its application instance and process GUID.
                return flow.DeveloperReverse(wfPROCESS.PROCESSINSTANCEID);
            }
            else if (PROCESSINSTANCEID != null)
            {
                var pi = flow.DeveloperGetProcessInstanceByProcessInstanceID(PROCESSINSTANCEID.Value);
                // The loaded instance is used only to read back its ProcessInstanceID.
                return flow.DeveloperReverse(pi.ProcessInstanceID);
            }

            return  WfExecutedResult.Failed("对不起，记录ID和流程ID不能同时为空！");
        }
        /// <summary>
        /// 保存工作流业务
        /// </summary>
        /// <param name="RECORDGUID">业务系统内存在的唯一记录值</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="ProcessFormID">流程实例ID = 流程单ID</param>
        /// <returns></returns>
        public WfExecutedResult DeveloperSaveProcess(string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID)
        {
            // Holds the affected-row count from whichever path runs; the no-key branch returns
            // before it is checked.
            int row = 0;
            if (!string.IsNullOrEmpty(RECORDGUID))
            {
                WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
                if (wfPROCESS == null)
                    return WfExecutedResult.Failed(NoProcess);
                row=flow.UpdateRecordProcess(wfPROCESS.PROCESSINSTANCEID, wfPROCESS.APPINSTANCEID, wfPROCESS.PROCESSGUID);
            }
            else if (PROCESSINSTANCEID != null)
            {
                var pi = flow.DeveloperGetProcessInstanceByProcessInstanceID(PROCESSINSTANCEID.Value);
                row= flow.UpdateRecordProcess(pi.ProcessInstanceID, pi.AppInstanceID, pi.ProcessGUID.ToString());
            }
            else
            {
                return WfExecutedResult.Failed("对不起，记录ID和流程ID不能同时为空！");
            }
            // Any positive count counts as success; 0 or a negative value becomes the generic
            // failure.
            if (row > 0)
            {
                return WfExecutedResult.Success();
            }
            else
            {
                return WfExecutedResult.Failed("对不起，执行失败！");
            }
        }
         /// <summary>
        /// 跳转流程 ---未实现
        /// </summary>
        public void DeveloperFlyProcess()
        {

        }
        /// <summary>
        /// 设置办理状态为阅读状态 ---未实现
        /// </summary>
        public void DeveloperSetTaskReadProcess()
        {

        }
        /// <summary>
        /// 工作流工作委托 ---未实现
        /// </summary>
        public void DeveloperEntrustProcess()
        {

        }
        /// <summary>
        /// 修改正在运行流程节点到当前节点的办理人 ---未实现
        /// </summary>
        public void DeveloperUpdateProcess()
        {

        }


        /// <summary>  查看流程信息
        /// 
        /// </summary>
        /// <param name="RECORDGUID"></param>
        /// <param name="ProcessGUID"></param>
        /// <param name="PROCESSINSTANCEID"></param>
        /// <returns></returns>
        public string DeveloperViewProcess(string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID)
        {
            if (!string.IsNullOrEmpty(RECORDGUID))
            {
                WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
                if (wfPROCESS == null)
                    return NoProcess;
                // Returns HTML for an iframe that shows the diagram page for the instance, with
                // TaskID fixed at 0. A missing row returns the plain NoProcess text instead, so
                // callers that render the result get either markup or text.
                return "<iframe src='/CIS.MES.Site/QuavoTra.Web/WFDesign/Design/ViewFlow.aspx?ProcessInstanceID=" + wfPROCESS.PROCESSINSTANCEID + "&TaskID=0' width='100%' height='100%' frameborder='0'></iframe>";
            }
            else if (PROCESSINSTANCEID != null)
            {
                // The instance ID goes straight into the URL without checking that such an
                // instance exists.
                return "<iframe src='/CIS.MES.Site/QuavoTra.Web/WFDesign/Design/ViewFlow.aspx?ProcessInstanceID=" + PROCESSINSTANCEID + "&TaskID=0' width='100%' height='100%' frameborder='0'></iframe>";
            }

            return "对不起，记录ID和流程ID不能同时为空";
        }


        /// <summary>
        /// 更新工作流程表状态，不是业务表状态，之前的业务和流程关联的那个表
        /// </summary>
        /// <param name="newProcessState">执行某个操作之后的新的流程状态</param>
        /// <param name="RECORDGUID">记录ID</param>
        /// <param name="ProcessGUID">流程定义ID</param>
        /// <param name="PROCESSINSTANCEID">流程实例ID</param>
        /// <returns></returns>
       public int UpdateProcessState(int newProcessState, string RECORDGUID, string ProcessGUID, int? PROCESSINSTANCEID)
        {
            // The session is opened before the key check and is disposed on every return,
            // including the early returns inside the block.
            using (IDbSession conn = SessionFactory.CreateSession())
            {
                if (!string.IsNullOrEmpty(RECORDGUID))
                {
                    WFREFER wfPROCESS = flow.DeveloperGetProcess(RECORDGUID, ProcessGUID);
                    if (wfPROCESS == null)
                        return 0;
                    // Writes processstate on WFPROCESSINSTANCE, the engine's instance table, not
                    // on WFREFER or a business table. The return value is the affected-row count,
                    // which is 0 when no instance has that ID.
                    return conn.Connection.Execute("update WFPROCESSINSTANCE t set t.processstate=" + newProcessState + " where t.processinstanceid=" + wfPROCESS.PROCESSINSTANCEID);
                }
                else if (PROCESSINSTANCEID != null)
                {

                    return conn.Connection.Execute("update WFPROCESSINSTANCE t set t.processstate=" + newProcessState + " where t.processinstanceid=" + PROCESSINSTANCEID);
                }
            }

            // Also reached when neither key is given, so 0 means either that no row was updated or
            // that there was nothing to update.
            return 0;
        }
    }
}
