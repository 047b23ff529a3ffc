namespace QuavoTra.Engine.Common
{
    /// <summary>
    /// State of a process instance (WfProcessInstance.ProcessState).
    /// </summary>
    public enum ProcessStateEnum
    {
        Ready = 1,
        Running = 2,
        Completed = 4,
        Suspended = 5,
        Canceled = 6,
        Discarded = 7
    }
}
