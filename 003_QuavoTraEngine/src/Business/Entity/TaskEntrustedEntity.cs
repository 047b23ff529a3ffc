namespace QuavoTra.Engine.Business.Entity
{
    /// <summary>
    /// A task handed by its performer (the runner) to another user.
    /// </summary>
    public class TaskEntrustedEntity
    {
        public int TaskID { get; set; }
        public int RunnerID { get; set; }
        public string RunnerName { get; set; }
        public int EntrustToUserID { get; set; }
        public string EntrustToUserName { get; set; }
        public string WebUrl { get; set; }
    }
}
