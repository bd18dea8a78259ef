/*
 * A server the user can pick: its location, key-request URL, two DNS addresses and ping target.
 */
namespace BrinoLia.UI.Models
{
    public class Server
    {
        public string Location { get; set; }
        public string Url { get; set; }
        public string Dns { get; set; }
        public string SecondaryDns { get; set; }
        public string PingIP { get; set; }
    }
}
