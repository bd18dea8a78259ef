/*
 * Builds the web addresses the client uses to reach its routing backend and fetches server lists,
 * social links, notifications, update info and per-session disconnect and keep-alive calls over a
 * shared HTTP client. Every address is derived from the static WRoute host, so all instances share
 * it. The constructor seeds WRoute with the first route, and FindWorkingDomain can later switch it
 * to the first host that answers. Fetch methods read JSON responses and map them onto the nested
 * data classes in WireguardJsons.
 */
using Newtonsoft.Json;
using BrinoLia.Tools;
using BrinoLia.UI.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using static BrinoLia.UI.Tools.WireguardJsons;

namespace BrinoLia.UI.Tools
{
    public class RadarRouting
    {
        #region Properties

        /// <summary>
        /// Each address property below follows the same rule: while WRoute is empty it yields a
        /// fixed CDN address, otherwise the same path on the WRoute host. The constructor sets
        /// WRoute, so the fallback applies only before any instance exists or after WRoute is
        /// cleared.
        /// </summary>
        internal string SettingsJson
        {
            get
            {
                if (WRoute == string.Empty)
                {
                    return "https://cdn.vpnservice.example/app/radar.json";
                }
                return "https://{0}/app/radar.json".FormatString(WRoute);

            }
        }
        internal string RadarSites
        {
            get
            {
                if (WRoute == string.Empty)
                {
                    return "https://cdn.vpnservice.example/app/links.json";
                }
                return "https://{0}/app/links.json".FormatString(WRoute);

            }
        }
        internal string ServersStatus
        {
            get
            {
                if (WRoute == string.Empty)
                {
                    return "https://cdn.vpnservice.example/app/vpn/servers_state.json";
                }
                return "https://{0}/app/vpn/servers_state.json".FormatString(WRoute);

            }
        }
        internal string ServerSettings
        {
            get
            {
                if (WRoute == string.Empty)
                {
                    return "https://cdn.vpnservice.example/getSettings";
                }
                return $"https://{WRoute}/getSettings";

            }
        }
        internal string ServerStatusCode
        {
            get
            {
                if (WRoute == string.Empty)
                {
                    return "https://cdn.vpnservice.example/killswitch";
                }
                return $"https://{WRoute}/killswitch";

            }
        }
        /// <summary>
        /// Static, so it can be read without an instance; it still follows the shared WRoute.
        /// </summary>
        internal static string ServerListLink
        {
            get
            {
                if (WRoute == string.Empty)
                {
                    return "https://cdn.vpnservice.example/list";
                }
                return "https://{0}/list".FormatString(WRoute);

            }
        }
        internal static string UpdateLink
        {
            get
            {
                if (WRoute == string.Empty)
                {
                    return "https://cdn.vpnservice.example/update";
                }
                return "https://{0}/update".FormatString(WRoute);

            }
        }
        /// <summary>
        /// These three addresses are fixed per instance and, unlike the properties above, ignore
        /// WRoute.
        /// </summary>
        internal readonly string HardwareID = "http://10.202.7.211:8080/newConnection/hardwareID/PC";
        internal readonly string AddUserToServerObserver = "http://10.202.7.211:7979/plus";
        internal readonly string RemoveUserToServerObserver = "http://10.202.7.211:7979/minus";
        public static string Status = "Checking";
        /// <summary>
        /// Shared by all instances; the address properties, the templates below and
        /// FindWorkingDomain all read or write it.
        /// </summary>
        public static string WRoute = string.Empty;

        /// <summary>
        /// Candidate hosts in priority order: the constructor takes the first, and
        /// FindWorkingDomain tries them in this order.
        /// </summary>
        private static List<string> routeList = new List<string>() { "Gw.vpnservice.example" , "Gw.backuproute.example" };
        private static List<Server> ServerList = new List<Server>();
        private static readonly string ConfigKeepAlive = "https://{0}/keepalive/{1}/{2}";
        private static readonly string ConfigDisconnect = "https://{0}/disconnect/{1}/{2}";
        private static readonly string ConfigKeepAliveHttp = "{0}/keepalive/{1}/{2}";
        private static readonly string ConfigDisconnectHttp = "{0}/disconnect/{1}/{2}";
        private static readonly string ServerNotfications = "https://{0}/notifications/w?state={1}";
        private static readonly string ServerSocials = "https://{0}/socials";
        #endregion

        /// <summary>
        /// Resets the shared WRoute to the primary host on every construction, overriding any host
        /// FindWorkingDomain had chosen earlier.
        /// </summary>
        public RadarRouting()
        {
            WRoute = routeList[0];
        }


        /// <summary>
        /// Fetches the list through GetRadarDns and maps each entry to a Server. It returns the
        /// static ServerList itself, so a later call clears and refills the list a caller already
        /// holds.
        /// </summary>
        public async Task<List<Server>> GetServerList()
        {
            var serverList = await GetRadarDns();
            ServerList.Clear();
            foreach (var item in serverList.result)
            {
                var server = new Server();
                server.Location = item.loc.FirstCharToUpper();
                server.Url = item.domain;
                // The first DNS entry is required. With ["a","b"] Dns is "a" and SecondaryDns is
                // "b"; with ["a"] both are "a".
                server.Dns = item.dns[0];
                server.SecondaryDns = item.dns.Length > 1 ? item.dns[1] : item.dns[0];
                server.PingIP = item.ping_ip;
                ServerList.Add(server);
            }
            return ServerList;
        }

        /// <summary>
        /// Probes each route's root over HTTPS in order and keeps the first that returns a success
        /// status. Hosts that throw or fail are skipped; if none succeed, WRoute keeps its current
        /// value.
        /// </summary>
        public async Task FindWorkingDomain()
        {
            for (int i = 0; i < routeList.Count; i++)
            {
                var item = routeList[i];
                HttpResponseMessage response;
                try
                {
                    response = await RadarHttpClient.GetInstance().Client.GetAsync("https://" + item + @"/");
                }
                catch
                {
                    continue;
                }
                if (response.IsSuccessStatusCode)
                {
                    WRoute = item;
                    break;
                }
            }
        }

        public async Task<ServerSocials> GetAllSocialMedia()
        {
            var response = await RadarHttpClient.GetInstance().Client.GetStringAsync(ServerSocials.FormatString(WRoute));
            return JsonConvert.DeserializeObject<ServerSocials>(response);
        }
        /// <summary>
        /// Returns null if the JSON cannot be parsed and the default site if no entry matches or
        /// the matching entry has no link. The match lowercases each entry name but not socialName,
        /// so callers must pass it in lowercase, e.g. "tel" matches "Telegram".
        /// </summary>
        public async Task<string> GetSelectedSocialMedia(string socialName)
        {
            var response = await RadarHttpClient.GetInstance().Client.GetStringAsync(ServerSocials.FormatString(WRoute));
            ServerSocials socials;
            try
            {
                socials = JsonConvert.DeserializeObject<ServerSocials>(response);
            }
            catch
            {
                return null;
            }
            var social = socials.result.FirstOrDefault(x => x.name.ToLower().Contains(socialName));
            if (social != null && social.link != null)
            {
                return social.link;
            }
            return "www.vpnservice.example";
        }

        /// <summary>
        /// With no region it builds the key address on WRoute; a given region is returned
        /// unchanged, so it must already be a full address.
        /// </summary>
        public string VpnRegionPrivateInfo(string region = "")
        {
            if (string.IsNullOrEmpty(region))
            {
                return "https://" + WRoute + "/getWGKey";
            }
            return region;
        }
        /// <summary>
        /// Unlike VpnRegionPrivateInfo, a given region gets "/getSettings" appended, so it should
        /// be a base address with a scheme.
        /// </summary>
        public string ServerSetting(string region = "")
        {
            if (string.IsNullOrEmpty(region))
            {
                return "https://" + WRoute + "/getSettings";
            }
            else
            {
                return region + "/getSettings";
            }
        }


        /// <summary>
        /// With no domain it uses the HTTPS template on WRoute; otherwise it uses the scheme-less
        /// template with the caller's domain. Request errors are not caught here.
        /// </summary>
        public async Task<string> DisconnectUser(string uuid, int wgid, string domain = "")
        {
            if (string.IsNullOrEmpty(domain))
            {
                return await RadarHttpClient.GetInstance().Client.GetStringAsync(ConfigDisconnect.FormatString(WRoute, uuid, wgid));
            }
            else
            {
                return await RadarHttpClient.GetInstance().Client.GetStringAsync(ConfigDisconnectHttp.FormatString(domain, uuid, wgid));
            }
        }

        /// <summary>
        /// Builds the same address DisconnectUser would request, without sending it.
        /// </summary>
        public string DisconnectUserString(string uuid, int wgid, string domain = "")
        {
            if (string.IsNullOrEmpty(domain))
            {
                return ConfigDisconnect.FormatString(WRoute, uuid, wgid);
            }
            else
            {
                return ConfigDisconnectHttp.FormatString(domain, uuid, wgid);
            }
        }
        public async Task<string> KeepAliveUser(string uuid, int wgid, string domain = "")
        {
            if (string.IsNullOrEmpty(domain))
            {
                return await RadarHttpClient.GetInstance().Client.GetStringAsync(ConfigKeepAlive.FormatString(WRoute, uuid, wgid));
            }
            else
            {
                return await RadarHttpClient.GetInstance().Client.GetStringAsync(ConfigKeepAliveHttp.FormatString(domain, uuid, wgid));
            }

        }

        /// <summary>
        /// Only a deserialization failure yields null; network or HTTP status errors from
        /// GetStringAsync still propagate to the caller.
        /// </summary>
        public async Task<ServerNotification> GetNotifications(int state)
        {
            var response = await RadarHttpClient.GetInstance().Client.GetStringAsync(ServerNotfications.FormatString(WRoute, state));

            try
            {
                return JsonConvert.DeserializeObject<ServerNotification>(response);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the static ServerListLink, so the host is whatever WRoute holds at call time.
        /// </summary>
        public async Task<ServerList> GetRadarDns()
        {
            var response = await RadarHttpClient.GetInstance().Client.GetStringAsync(ServerListLink);
            return JsonConvert.DeserializeObject<ServerList>(response);
        }
        public async Task<UpdateResponse> GetUpdateResponse()
        {
            var response = await RadarHttpClient.GetInstance().Client.GetStringAsync(GetUpdateLink());
            return JsonConvert.DeserializeObject<UpdateResponse>(response);
        }

        public string GetUpdateLink() {
            return UpdateLink.FormatString(WRoute);
        }
    }
    /// <summary>
    /// Containers for JSON payloads; property names mirror the response keys, and each response
    /// wraps its data in isSuccess, message and result.
    /// </summary>
    public class WireguardJsons
    {
        /// <summary>
        /// The attribute from System.Configuration marks these types to be stored as XML when kept
        /// in application settings.
        /// </summary>
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public class WireguardSettings
        {
            public bool isSuccess { get; set; }
            public string message { get; set; }
            public WireguardSettingsResult result { get; set; }
        }

        public class WireguardSettingsResult
        {
            public string routes { get; set; }
        }

        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public class WireguardKey
        {
            public bool isSuccess { get; set; }
            public string message { get; set; }
            public WireguardKeyResult result { get; set; }
        }

        /// <summary>
        /// Per-session key data; uid and wgid are presumably the values passed as uuid and wgid to
        /// the disconnect and keep-alive calls.
        /// </summary>
        public class WireguardKeyResult
        {
            public string ip { get; set; }
            public string private_key { get; set; }
            public string psk { get; set; }
            public WireguardKeySettings settings { get; set; }
            public string uid { get; set; }
            public int wgid { get; set; }
        }

        public class WireguardKeySettings
        {
            public string endpoint { get; set; }
            public string public_key { get; set; }
        }

        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public class ServerList
        {
            public bool isSuccess { get; set; }
            public string message { get; set; }
            public ServerListResult[] result { get; set; }
        }

        /// <summary>
        /// GetServerList reads dns[0] unconditionally, so each entry needs at least one DNS
        /// address.
        /// </summary>
        public class ServerListResult
        {
            public string[] dns { get; set; }
            public string domain { get; set; }
            public string loc { get; set; }
            public string ping_ip { get; set; }
        }
    }
}
