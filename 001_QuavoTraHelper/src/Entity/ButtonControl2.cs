namespace QuavoTra.Helper.Entity
{
    /// <summary>
    /// The button flags of a node as the designer posts them (JSON); ButtonControl holds them as numbers.
    /// </summary>
    public class ButtonControl2
    {
        public string Run { get; set; }
        public string RunStratight { get; set; }
        public string Withdraw { get; set; }
        public string SentBack { get; set; }
        public string Reverse { get; set; }
        public string Entrust { get; set; }
    }
}
