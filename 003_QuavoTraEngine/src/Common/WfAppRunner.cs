using System;
using System.Collections.Generic;

namespace QuavoTra.Engine.Common
{
    /// <summary>
    /// Who runs a workflow action, on which business record and process, and what the next step needs.
    /// </summary>
    public class WfAppRunner
    {
        public string AppName { get; set; }
        public int AppInstanceID { get; set; }
        public Guid ProcessGUID { get; set; }
        public string WebURL { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        /// <summary>The task being run, withdrawn or sent back.</summary>
        public int TaskID { get; set; }
        /// <summary>Values the transition conditions are evaluated against (may be null).</summary>
        public IDictionary<string, string> Conditions { get; set; }
        /// <summary>The next activities to create, each with its performers.</summary>
        public IDictionary<Guid, PerformerList> NextActivityPerformers { get; set; }
    }
}
