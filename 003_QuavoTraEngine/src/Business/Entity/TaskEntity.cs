namespace QuavoTra.Engine.Business.Entity
{
    /// <summary>
    /// A live task: one row of WfTasks.
    /// </summary>
    [Table("WfTasks")]
    public class TaskEntity : TaskEntityHistory
    {
    }
}
