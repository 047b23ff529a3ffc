using System;
using DapperExtensions;

namespace QuavoTra.Engine.Business.Entity
{
    /// <summary>
    /// A task of one performer in an activity instance. Rows of WfTasks (see TaskEntity) are moved
    /// here, unchanged, once their process is finished with.
    /// </summary>
    [Table("WfTasks_History")]
    public class TaskEntityHistory
    {
        [IsKey]
        public int TaskID { get; set; }
        public int ActivityInstanceID { get; set; }
        public int ProcessInstanceID { get; set; }
        /// <summary>1 manual, 2 automatic, 128 handed over from another user, 256 handed over to another user.</summary>
        public short TaskType { get; set; }
        /// <summary>1 waiting, 2 read, 4 completed, 8 withdrawn, 16 sent back, 32 closed.</summary>
        public short TaskState { get; set; }
        public int AssignedToUserID { get; set; }
        public string AssignedToUserName { get; set; }
        /// <summary>1 while the process is suspended, canceled or discarded.</summary>
        public byte RecordStatusInvalid { get; set; }
        public string WebURL { get; set; }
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
