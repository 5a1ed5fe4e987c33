namespace red.teltavex.ar.Models
{
    /// <summary>
    /// What the app keeps in its data file between starts.
    /// </summary>
    public class LocalAppDataInfo
    {
        public string AgreePrivacyPolicy { get; set; }
    }
}
