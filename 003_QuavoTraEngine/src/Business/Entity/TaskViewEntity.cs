/*
 * Receives rows of vwWfActivityInstanceTasks by column name. The class has no [Table] or [IsKey],
 * so it serves reads only; the attribute-built update, delete and read by ID would throw in Where
 * for lack of a key.
 */
using System;

namespace QuavoTra.Engine.Business.Entity
{
    /// <summary>
    /// One row of the view vwWfActivityInstanceTasks: a task with its activity instance (AI*),
    /// its own audit (TA*), its process instance and the process's PageUrl.
    /// </summary>
    public class TaskViewEntity
    {
        public int TaskID { get; set; }
        /// <summary>
        /// DisplayHelper's lists test TaskType 1, 2, 128 and 256, and TaskState 1, 2, 4, 8, 16 and
        /// 32.
        /// </summary>
        public short TaskType { get; set; }
        public short TaskState { get; set; }
        /// <summary>
        /// GetTasks filters on this column, and DisplayHelper's assignee test compares against it.
        /// </summary>
        public int AssignedToUserID { get; set; }
        public string AssignedToUserName { get; set; }
        public byte RecordStatusInvalid { get; set; }
        public string WebURL { get; set; }
        public int TACreatedByUserID { get; set; }
        public string TACreatedByUserName { get; set; }
        public DateTime TACreatedDateTime { get; set; }
        public int TALastUpdatedByUserID { get; set; }
        public string TALastUpdatedByUserName { get; set; }
        public DateTime TALastUpdatedDateTime { get; set; }
        public int TAEndedByUserID { get; set; }
        public string TAEndedByUserName { get; set; }
        public DateTime TAEndedDateTime { get; set; }
        public Guid ActivityGUID { get; set; }
        public int ActivityInstanceID { get; set; }
        public string ActivityName { get; set; }
        /// <summary>
        /// DisplayHelper's ready, done and other lists keep only ActivityType 4 and 5. Its lists
        /// test ActivityState 1, or 4 through 7.
        /// </summary>
        public short ActivityType { get; set; }
        public short ActivityState { get; set; }
        public byte IsActivityCompleted { get; set; }
        public int AICreatedByUserID { get; set; }
        public string AICreatedByUserName { get; set; }
        public DateTime AICreatedDateTime { get; set; }
        public int AILastUpdatedByUserID { get; set; }
        public string AILastUpdatedByUserName { get; set; }
        public DateTime AILastUpdatedDateTime { get; set; }
        public int AIEndedByUserID { get; set; }
        public string AIEndedByUserName { get; set; }
        public DateTime AIEndedDateTime { get; set; }
        public int BackwardType { get; set; }
        public int BackSrcActivityInstanceID { get; set; }
        public string AppName { get; set; }
        public int AppInstanceID { get; set; }
        public int ProcessInstanceID { get; set; }
        /// <summary>
        /// The unprefixed audit columns from here on belong to the process instance. ProcessState
        /// uses the codes listed on ProcessInstanceEntity, where 2 means running.
        /// </summary>
        public short ProcessState { get; set; }
        public int CreatedByUserID { get; set; }
        public string CreatedByUserName { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public int LastUpdatedByUserID { get; set; }
        public string LastUpdatedByUserName { get; set; }
        public DateTime LastUpdatedDateTime { get; set; }
        public int EndedByUserID { get; set; }
        public string EndedByUserName { get; set; }
        public DateTime EndedDateTime { get; set; }
        public Guid ProcessGUID { get; set; }
        public string ProcessName { get; set; }
        /// <summary>
        /// Taken from the process (ProcessEntity.PageUrl).
        /// </summary>
        public string PageUrl { get; set; }
    }
}
