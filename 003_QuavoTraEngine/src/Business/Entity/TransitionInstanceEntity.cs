using System;
using DapperExtensions;

namespace QuavoTra.Engine.Business.Entity
{
    /// <summary>
    /// One move of a process instance from one activity instance to another: one row of WfTransitionInstance.
    /// </summary>
    [Table("WfTransitionInstance")]
    public class TransitionInstanceEntity
    {
        [IsKey]
        public int TransitionInstanceID { get; set; }
        /// <summary>The definition's transition; Guid.Empty for a backward move.</summary>
        public Guid TransitionGUID { get; set; }
        public int ProcessInstanceID { get; set; }
        public int FromActivityInstanceID { get; set; }
        public Guid FromActivityGUID { get; set; }
        public int ToActivityInstanceID { get; set; }
        public Guid ToActivityGUID { get; set; }
        /// <summary>TransitionTypeEnum value: forward, or backward for withdraw, send back and reverse.</summary>
        public byte TransitionType { get; set; }
        /// <summary>0: a move along the definition (no jump).</summary>
        public byte FlyingType { get; set; }
        public int CreatedByUserID { get; set; }
        public string CreatedByUserName { get; set; }
        public DateTime CreatedDateTime { get; set; }
    }
}
