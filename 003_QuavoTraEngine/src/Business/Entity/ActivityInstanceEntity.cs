using System;
using DapperExtensions;

namespace QuavoTra.Engine.Business.Entity
{
    /// <summary>
    /// One visit of a process instance to an activity: one row of WfActivityInstance.
    /// </summary>
    [Table("WfActivityInstance")]
    public class ActivityInstanceEntity
    {
        [IsKey]
        public int ActivityInstanceID { get; set; }
        public int ProcessInstanceID { get; set; }
        public int AppInstanceID { get; set; }
        public Guid ProcessGUID { get; set; }
        public Guid ActivityGUID { get; set; }
        public string ActivityName { get; set; }
        /// <summary>ActivityTypeEnum value of the activity.</summary>
        public short ActivityType { get; set; }
        /// <summary>ActivityStateEnum: 1 ready, 2 running, 4 completed, 5 suspended, 6 withdrawn, 7 sent back.</summary>
        public short ActivityState { get; set; }
        /// <summary>1 once the activity is done with (completed, withdrawn or sent back).</summary>
        public byte IsActivityCompleted { get; set; }
        /// <summary>The performers given to the activity, in order: user ids and names, comma separated.</summary>
        public string AssignedToUserIDs { get; set; }
        public string AssignedToUsers { get; set; }
        /// <summary>How the activity was opened again: 0 forward, 1 withdrawn, 2 sent back, 3 reversed.</summary>
        public short BackwardType { get; set; }
        /// <summary>The activity instance the backward move came from.</summary>
        public int BackSrcActivityInstanceID { get; set; }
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
