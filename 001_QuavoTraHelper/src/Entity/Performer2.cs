namespace QuavoTra.Helper.Entity
{
    /// <summary>
    /// A performer of a node as the designer posts it (JSON), under lowercase names.
    /// </summary>
    public class Performer2
    {
        public string userid { get; set; }
        public string username { get; set; }
    }
}
