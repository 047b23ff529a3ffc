/*
 * Holds the columns of WfProcessInstance. ProcessInstanceID carries [IsKey], so it is the column
 * the attribute-built SQL filters on when a single instance is read, updated or deleted.
 */
using System;
using DapperExtensions;

namespace QuavoTra.Engine.Business.Entity
{
    /// <summary>
    /// A running (or ended) process: one row of WfProcessInstance.
    /// </summary>
    [Table("WfProcessInstance")]
    public class ProcessInstanceEntity
    {
        [IsKey]
        public int ProcessInstanceID { get; set; }
        /// <summary>
        /// Together with AppInstanceID, selects the instances of one process for one business
        /// record in GetProcessInstanceByAppInstanceIDAndProcessGUID.
        /// </summary>
        public Guid ProcessGUID { get; set; }
        public string ProcessName { get; set; }
        public string AppName { get; set; }
        public int AppInstanceID { get; set; }
        /// <summary>ProcessStateEnum: 1 ready, 2 running, 4 completed, 5 suspended, 6 canceled, 7 discarded.</summary>
        public short ProcessState { get; set; }
        public int CreatedByUserID { get; set; }
        public string CreatedByUserName { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public int? LastUpdatedByUserID { get; set; }
        public string LastUpdatedByUserName { get; set; }
        public DateTime? LastUpdatedDateTime { get; set; }
        public int? EndedByUserID { get; set; }
        public string EndedByUserName { get; set; }
        public DateTime? EndedDateTime { get; set; }
    }
}
