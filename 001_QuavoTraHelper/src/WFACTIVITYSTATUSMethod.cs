/*
 * Maintains the WFACTIVITYSTATUS table, which pairs process nodes with business statuses, and
 * translates a business status into the status of the next node. Insert, delete and update hand
 * the entity to a repository that is created on first use and kept by the instance.
 * GetNextStatusCode loads the mapping rows for a process and finds the node mapped to the given
 * status. It then asks WorkflowService for the following activities under the given conditions and
 * maps the first one back to its status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Service;
using QuavoTra.Engine.Utility;


namespace QuavoTra.Helper
{
    /// <summary>
    /// 工作引擎状态与具体业务的状态关系对应表时间操作
    /// 其中存的是工作流引擎对应流程节点状态与具体业务的状态关系对应，不是具体单据的状态。
    /// </summary>
    public class WFACTIVITYSTATUSMethod
    {
         private Repository _wfactivityStatusRepository = null;

        /// <summary>
        /// Created on first access and reused for the life of this object.
        /// </summary>
        private Repository WFACTIVITYSTATUSRepository {
            get {
                if (_wfactivityStatusRepository == null) _wfactivityStatusRepository = RepositoryFactory.CreateRepository();
                return _wfactivityStatusRepository;
            }
        }
        /// <summary>
        /// Provider-specific parameter marker read from configuration and placed in front of each
        /// parameter name in the SQL text.
        /// </summary>
        private string ParameterPrefix = ConfigHelper.ParameterPrefix;

        /// <summary>
        /// 插入相关记录表
        /// </summary>
        /// <param name="activityStatus"></param>
        /// <returns></returns>
        public int InsertStatus(WFACTIVITYSTATUS activityStatus)
        {
            int rows = WFACTIVITYSTATUSRepository.LYInsert<WFACTIVITYSTATUS>(activityStatus, null);

            return rows;
        }
        /// <summary>
        /// 删除相关记录
        /// </summary>
        /// <param name="activityStatus"></param>
        /// <returns></returns>
        public int DeleteStatus(WFACTIVITYSTATUS activityStatus)
        {
            int rows = WFACTIVITYSTATUSRepository.LYDelete<WFACTIVITYSTATUS>(activityStatus, null);

            return rows;
        }
        /// <summary>
        /// 修改相关记录
        /// </summary>
        /// <param name="activityStatus"></param>
        /// <returns></returns>
        public int UpdateStatus(WFACTIVITYSTATUS activityStatus)
        {
            int rows = WFACTIVITYSTATUSRepository.LYUpdate<WFACTIVITYSTATUS>(activityStatus, null);

            return rows;
        }


        public List<WFACTIVITYSTATUS> GetStatusByProcessGUID(string ProcessGUID)
        {

            var entities = WFACTIVITYSTATUSRepository.Query<WFACTIVITYSTATUS>("SELECT * FROM WFACTIVITYSTATUS T WHERE T.ProcessGUID=" + ParameterPrefix + "ProcessGUID", new { ProcessGUID = ProcessGUID }, true).ToList();

            
            return entities;
        }


        /// <summary>
        /// 使用业务表状态，获取工作流下一节点对应的业务表状态
        /// 配合使用场景: 我现在有一个业务状态，比如已删除，我要得到“已删除”对应的MES的下一节点的工作流节点是什么
        /// 不包括发起节点
        /// 发起和发送以外的节点才会返回值
        /// 引擎自动通过配置的状态后台自动调整。
        /// </summary>
        /// <param name="processId">流程ID（定义的）</param>
        /// <param name="StatusCode">状态码（状态名（业务状态值），其中状态存的是工作流引擎对应流程节点状态与具体业务的状态关系对应，不是具体单据的状态。</param>
        /// <returns></returns>
        public string GetNextStatusCode(Guid processGUID, string StatusCode, IDictionary<string, string> TransCondition = null)
        {
            List<WFACTIVITYSTATUS> ls = GetStatusByProcessGUID(processGUID.ToString());
            // The first row whose STATUS equals StatusCode exactly (ordinal, case-sensitive) picks
            // the source node; if several nodes share a status, list order decides.
            WFACTIVITYSTATUS wfs = ls.Where(x => x.STATUS == StatusCode).FirstOrDefault();
            if (wfs != null)
            {
                WorkflowService workflowService = new WorkflowService();
                // Guid.Parse throws on a malformed stored ACTIVITYGUID. Only the first activity of
                // the returned tree is used, and any other candidates are ignored.
                var activity = workflowService.GetNextActivityTree(processGUID, Guid.Parse(wfs.ACTIVITYGUID)
                , TransCondition
                ).
                FirstOrDefault();
                if (activity!=null)
                {
                    // Example: with rows {node A: Draft, node B: Approved}, StatusCode Draft and
                    // next activity B, the result is Approved. If B had no row, B's GUID text
                    // would be returned instead, so callers may receive either a status or an ID.
                    WFACTIVITYSTATUS wfsreal = ls.Where(x => x.ACTIVITYGUID == activity.ID.ToString()).FirstOrDefault();
                    if (wfsreal != null)
                    {
                        return wfsreal.STATUS;
                    }
                    else
                    {
                        return activity.ID.ToString();
                    }
                }
                else
                {
                    return "";//没有下一节点
                }
                
            }

            // An empty string means either that there is no next activity or that no row carries
            // StatusCode; the caller cannot tell which.
            return "";
        }
    }
}
