using System.Net.Http;

namespace BrinoLia.UI.Tools
{
    /// <summary>
    /// The one HttpClient that every gateway and download call shares.
    /// </summary>
    public class RadarHttpClient
    {
        private static readonly RadarHttpClient instance = new RadarHttpClient();

        public HttpClient Client { get; } = new HttpClient();

        public static RadarHttpClient GetInstance()
        {
            return instance;
        }
    }
}
