/*
 * Reads workflow rows inside a caller's session. Every query runs on session.Connection within
 * session.Transaction, so it sees the session's own uncommitted writes and shares its commit or
 * rollback. The caller owns and disposes the session; these methods never open or close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Utility;

namespace QuavoTra.Engine.Business.Manager
{
    /// <summary>
    /// Look-ups of process instances, activity instances, tasks and transition instances, each
    /// read through the given session.
    /// </summary>
    public class ProcessInstanceRelated
    {
        /// <summary>
        /// Created per instance; the session, not this repository, supplies the connection.
        /// </summary>
        private readonly Repository repository = RepositoryFactory.CreateRepository();

        private List<T> Query<T>(IDbSession session, string sql, object param)
        {
            return repository.Query<T>(session.Connection, sql.Replace("@", ConfigHelper.ParameterPrefix), session.Transaction, param, true).ToList();
        }

        public ProcessInstanceEntity GetProcessInstanceByProcessInstanceID(int processInstanceID, IDbSession session)
        {
            // Reads by the [IsKey] column ProcessInstanceID inside the session's transaction.
            return repository.GetById<ProcessInstanceEntity>(session.Connection, processInstanceID, session.Transaction);
        }

        /// <summary>
        /// The instances of a process for one business record, the latest first.
        /// </summary>
        public IEnumerable<ProcessInstanceEntity> GetProcessInstanceByAppInstanceIDAndProcessGUID(int appInstanceID, Guid processGUID, IDbSession session)
        {
            return Query<ProcessInstanceEntity>(session, "select * from WfProcessInstance where AppInstanceID=@AppInstanceID and ProcessGUID=@ProcessGUID order by ProcessInstanceID desc",
                new { AppInstanceID = appInstanceID, ProcessGUID = processGUID });
        }

        public IList<ActivityInstanceEntity> GetActivityInstances(int processInstanceID, IDbSession session)
        {
            // Returned in ascending ID order, as are the task and transition-instance lists below.
            return Query<ActivityInstanceEntity>(session, "select * from WfActivityInstance where ProcessInstanceID=@ProcessInstanceID order by ActivityInstanceID",
                new { ProcessInstanceID = processInstanceID });
        }

        /// <summary>
        /// The tasks of a process for one business record (rows of vwWfActivityInstanceTasks), the latest first.
        /// </summary>
        public List<TaskViewEntity> GetTaskViewEntityList(int appInstanceID, Guid processGUID, IDbSession session)
        {
            // One row per task, so a process instance repeats once for each of its tasks.
            return Query<TaskViewEntity>(session, "select * from vwWfActivityInstanceTasks where AppInstanceID=@AppInstanceID and ProcessGUID=@ProcessGUID order by TaskID desc",
                new { AppInstanceID = appInstanceID, ProcessGUID = processGUID });
        }

        public List<TaskEntity> GetTasksByActivityInstanceID(int activityInstanceID, IDbSession session)
        {
            return Query<TaskEntity>(session, "select * from WfTasks where ActivityInstanceID=@ActivityInstanceID order by TaskID",
                new { ActivityInstanceID = activityInstanceID });
        }

        public List<TransitionInstanceEntity> GetTransitionInstanceList(int processInstanceID, IDbSession session)
        {
            return Query<TransitionInstanceEntity>(session, "select * from WfTransitionInstance where ProcessInstanceID=@ProcessInstanceID order by TransitionInstanceID",
                new { ProcessInstanceID = processInstanceID });
        }
    }
}
