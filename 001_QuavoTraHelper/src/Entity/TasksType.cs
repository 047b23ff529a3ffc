namespace QuavoTra.Helper.Entity
{
    /// <summary>
    /// 任务类型
    /// </summary>
    public enum TasksType
    {
        /// <summary>
        /// 自己指定的流程，实例化了的
        /// </summary>
        MyProcessStart = 1,
        /// <summary>
        /// 自己指定的流程，已办结的流程实例
        /// </summary>
        MyProcessEnd = 2,
        /// <summary>
        /// 待办理的任务
        /// </summary>
        MyTaskReadyToDo = 3,
        /// <summary>
        /// 已办的任务
        /// </summary>
        MyTaskHaveDone = 4,
        /// <summary>
        /// 委托的任务
        /// </summary>
        MyTaskEntrust = 5,
        /// <summary>
        /// 其他
        /// </summary>
        MyTaskOther = 6,
        /// <summary>
        /// 已阅
        /// </summary>
        HaveRead = 7,
        /// <summary>
        /// Other has no case in JudgeTasksType, so it falls to the default and gives an empty
        /// command.
        /// </summary>
        Other = 8
    }
}
