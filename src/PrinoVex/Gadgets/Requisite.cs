namespace PrinoVex.Gadgets
{
    /// <summary>
    /// What Util.CheckPrerequisite has to check.
    /// </summary>
    public class Requisite
    {
        public bool AccessToFileSystem { get; set; }
        public bool Redemption { get; set; }
        public bool Outlook { get; set; }
        public bool OutlookConfigured { get; set; }
    }
}
