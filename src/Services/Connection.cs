/*
 * Fetches a WireGuard key and the server settings over HTTP, turns them into a WireGuard config
 * text, and writes it to a file in a temporary directory. It also keeps the session alive on a
 * timer, polls a server status code, and measures ping latency. GetConfig stores the chosen server
 * and fills a static user with the uid and wgid from the key response. KeepAlive and both
 * disconnect methods read that server and those ids, so GetConfig needs to run before Start or a
 * disconnect. StatusCode changes are raised through INotifyPropertyChanged.
 */
using NLog;
using Newtonsoft.Json;
using BrinoLia.UI.Models;
using BrinoLia.UI.Tools;
using static BrinoLia.UI.Tools.WireguardJsons;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BrinoLia.UI.Services
{
    public class Connection : INotifyPropertyChanged
    {
        /// <summary>
        /// The directory is static, so every instance writes its config to the same file path.
        /// </summary>
        private static readonly string userDirectory = DirectoryHelperFunctions.GetTemporaryDirectory();


        /// <summary>
        /// Static and shared by all instances; getConfigInfo fills its ids, and the keep-alive and
        /// disconnect calls send them.
        /// </summary>
        private static User? user = new User();


        public readonly string configFile = Path.Combine(userDirectory, "RadarPlus.conf");


        /// <summary>
        /// A non-null timer means keep-alive is running; Start checks this so it never makes a
        /// second timer.
        /// </summary>
        private Timer? timer;

        private static Timer? notificationTimer;

        public readonly RadarRouting RadarRouting;

        public Server? SelectedServer;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Holds 2 until the first successful status poll replaces it with the parsed server value.
        /// </summary>
        private int _statusCode = 2;

        public int StatusCode
        {
            get => _statusCode;
            set
            {
                // Notifies only on a real change, so repeated polls that return the same code
                // raise no event.
                if (_statusCode != value)
                {
                    _statusCode = value;
                    OnPropertyChanged(nameof(StatusCode));
                }
            }
        }

        public Connection(RadarRouting? radar = null)
        {
            if (radar == null)
            {
                RadarRouting = new();
            }
            else
            {
                RadarRouting = radar;
                // Status polling starts only when a RadarRouting is passed in. It polls at once
                // and then every 10 seconds on a thread-pool thread, so PropertyChanged fires off
                // the UI thread. The timer is shared, so a new one replaces and stops the last.
                notificationTimer?.Dispose();
                notificationTimer = new(new TimerCallback(this.CheckServerStatus), null, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10));
            }
        }

        public async Task GetConfig(Server server)
        {
            SelectedServer = server;
            // The key request comes first because it also stores the uid and wgid that later
            // disconnect and keep-alive calls need.
            WireguardKey wireguardConfigDetail = await this.getConfigInfo();
            WireguardSettings wireguardSettings = await this.getSettings();
            await generateConfig(wireguardConfigDetail, wireguardSettings);
        }

        public async Task DisconnectUser()
        {
            try
            {
                Uri myUri = new Uri(SelectedServer.Url);
                string newUrl = $"{myUri.Scheme}://{myUri.Host}:{myUri.Port}";
                try
                {
                    await RadarRouting.DisconnectUser(user.Uuid, user.Wgid, newUrl);
                }
                catch
                {
                    //Just leave it
                }
            }
            catch
            {
                // Reached when the server URL is null or does not parse as a URI; the call then
                // goes out with an empty URL, and unlike the inner call its errors reach the
                // caller.
                await RadarRouting.DisconnectUser(user.Uuid, user.Wgid, "");
            }

        }


        /// <summary>
        /// Unlike DisconnectUser, the URI is parsed outside the try, so a bad URL throws to the
        /// caller; only a failure inside the routing call yields "".
        /// </summary>
        public string DisconnectUserString()
        {
            Uri myUri = new Uri(SelectedServer.Url);
            string newUrl = $"{myUri.Scheme}://{myUri.Host}:{myUri.Port}";
            try
            {
                return RadarRouting.DisconnectUserString(user.Uuid, user.Wgid, newUrl);
            }
            catch
            {
                //Just leave it
            }
            return "";
        }



        /// <summary>
        /// Runs as the keep-alive timer callback, and any failure of the request itself is
        /// swallowed.
        /// </summary>
        public async void KeepAlive(object? state)
        {
            Uri myUri = new Uri(SelectedServer.Url);
            string newUrl = $"{myUri.Scheme}://{myUri.Host}:{myUri.Port}";
            try
            {
                await RadarRouting.KeepAliveUser(user.Uuid, user.Wgid, newUrl);
            }
            catch
            {
            }
        }

        public CancellationTokenSource tokenSource = new CancellationTokenSource();

        public async void CheckServerStatus(object? state)
        {
            string resultString = string.Empty;
            try
            {
                // If the request fails, the method returns quietly and StatusCode keeps its last
                // value.
                resultString = await RadarHttpClient.GetInstance().Client.GetStringAsync(RadarRouting.ServerStatusCode);
            }
            catch
            {
                //Just leave it
                    
                    
                return;
            }
            if (String.IsNullOrEmpty(resultString))
            {
                RadarLogger.GetInstance().Logger.Info("Server Returned Nothing!");
                return;
            }
            try
            {
                ServerKillSwitch? response = JsonConvert.DeserializeObject<ServerKillSwitch>(resultString);
                if (response == null)
                {
                    return;
                }
                // The status arrives as text. For example, "0" becomes 0; a non-numeric value is
                // logged and leaves StatusCode unchanged.
                bool isParsable = int.TryParse(response.result.type , out int serverStatus);
                if (!isParsable)
                {
                    RadarLogger.GetInstance().Logger.Info("Status Code Have UnExcepted Value");
                    return;
                }
                StatusCode = serverStatus;
                
            }
            catch (Exception ex)
            {
                RadarLogger.GetInstance().Logger.Error(ex);
            }
        }

        /// <summary>
        /// Tries up to four pings with a 2000 ms timeout each and returns the first successful
        /// round-trip time. If all four fail without throwing, the result stays 0; an exception
        /// gives 999.
        /// </summary>
        public async Task<int> PingTheUrlAsync(Server selected)
        {
            long latency = 0;
            Ping pinger = null;
            try
            {
                int i = 0;
                while (i < 4)
                {
                    // Each attempt gets a fresh Ping and disposes the previous one; the finally
                    // block disposes the last.
                    pinger?.Dispose();
                    pinger = new Ping();
                    PingReply reply = await pinger.SendPingAsync(selected.PingIP, 2000);
                    if (reply.Status == IPStatus.Success)
                    {
                        latency = reply.RoundtripTime;
                        break;
                        
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                RadarLogger.GetInstance().Logger.Error(ex);
                latency =  999;
                
            }
            finally
            {
                if (pinger != null)
                {
                    pinger.Dispose();
                }
            }
            return (int)latency;
        }

        public Task Start()
        {
            if (this.timer is not null)
            {
                return Task.CompletedTask;
            }

            // The first keep-alive goes out 1 second after Start, then every 15 seconds.
            this.timer = new(new TimerCallback(this.KeepAlive), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(15));

            return Task.CompletedTask;
        }

        public Task Stop()
        {
            this.timer?.Dispose();
            // Clearing the field lets a later Start create a new timer.
            this.timer = null;
            return Task.CompletedTask;
        }

        private async Task<WireguardKey> getConfigInfo()
        {
            var configDetail = await RadarHttpClient.GetInstance().Client.GetStringAsync(RadarRouting.VpnRegionPrivateInfo(SelectedServer.Url));
            WireguardKey wireguardKey;
            try
            {
                wireguardKey = JsonConvert.DeserializeObject<WireguardKey>(configDetail);
            }
            catch
            {
                // Any deserialization error is replaced by this generic exception, so the JSON
                // parser's detail is lost.
                throw new Exception("Some Problem With Config String");
            }
            user.Uuid = wireguardKey.result.uid;
            user.Wgid = wireguardKey.result.wgid;
            return wireguardKey;
        }

        private async Task<WireguardSettings> getSettings()
        {
            return JsonConvert.DeserializeObject<WireguardSettings>(await RadarHttpClient.GetInstance().Client.GetStringAsync(RadarRouting.ServerSetting("")));
        }

        private async Task generateConfig(WireguardKey wireguardKey, WireguardSettings wireguardSettings)
        {
            // Builds the WireGuard text: [Interface] takes the private key and address from the
            // key response plus the server DNS; [Peer] takes the public key, preshared key and
            // endpoint; AllowedIPs comes from the settings routes.
            string result = "[Interface]\n" +
                $"PrivateKey = {wireguardKey.result.private_key}\n" +
                $"Address = {wireguardKey.result.ip}\n" +
                $"DNS = {SelectedServer!.Dns}\n\n" +
                $"[Peer]\n" +
                $"PublicKey = {wireguardKey.result.settings.public_key}\n" +
                $"PresharedKey =  {wireguardKey.result.psk}\n" +
                $"Endpoint = {wireguardKey.result.settings.endpoint}\n" +
                $"AllowedIPs = {wireguardSettings.result.routes}";

            // Create empties an old config, so the new one is never appended to it.
            using FileStream configurationFile = File.Open(configFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            // Encoding.UTF8.GetBytes writes no byte-order mark, so the file starts directly with
            // "[Interface]".
            byte[] configBytes = Encoding.UTF8.GetBytes(result);
            await configurationFile.WriteAsync(configBytes, 0, configBytes.Length);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Runs on whichever thread sets StatusCode, which for status polls is a thread-pool
            // thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
