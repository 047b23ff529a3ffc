namespace QuavoTra.Engine.Common
{
    /// <summary>
    /// State of an activity instance (WfActivityInstance.ActivityState).
    /// </summary>
    public enum ActivityStateEnum
    {
        Open = 1,
        Running = 2,
        Completed = 4,
        Suspended = 5,
        Withdrawn = 6,
        SentBack = 7
    }
}
