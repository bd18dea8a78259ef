namespace BrinoLia.UI.Tools
{
    /// <summary>
    /// The gateway's /update answer; property names match its JSON keys.
    /// </summary>
    public class UpdateResponse
    {
        public UpdateResult result { get; set; }
    }

    public class UpdateResult
    {
        public UpdatePlatform windows { get; set; }
    }

    public class UpdatePlatform
    {
        public string currentversion { get; set; }
        public string link { get; set; }
    }
}
