using System;
using System.Collections.Generic;
using QuavoTra.Engine.Common;

namespace QuavoTra.Engine.Core.Result
{
    public enum WfExecutedStatus
    {
        Success,
        Error,
        Exception,
        NotFound
    }

    /// <summary>
    /// Outcome of a workflow action: an empty Message means success.
    /// </summary>
    public class WfExecutedResult
    {
        public WfExecutedStatus Status { get; set; }
        public string Message { get; set; }
        /// <summary>The activities the action opened, each with its performers; null when none.</summary>
        public IDictionary<Guid, PerformerList> NextActivityPerformers { get; set; }

        public static WfExecutedResult Success()
        {
            return new WfExecutedResult { Status = WfExecutedStatus.Success };
        }

        public static WfExecutedResult Failed(string message)
        {
            return new WfExecutedResult { Status = WfExecutedStatus.Error, Message = message };
        }
    }

    public class WfStartedResult : WfExecutedResult
    {
        public int ProcessInstanceID { get; set; }
        /// <summary>Set by the caller: the business record id it started the process for.</summary>
        public int TempAppInstanceID { get; set; }
    }

    public class WfRunAppResult : WfExecutedResult { }

    public class WfWithdrawResult : WfExecutedResult { }

    public class WfSentBackResult : WfExecutedResult { }

    public class WfReversedResult : WfExecutedResult { }
}
