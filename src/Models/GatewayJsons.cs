/*
 * Data classes that deserialized gateway replies fill. They hold only strings, lists and numbers
 * and have no behaviour of their own.
 */
using System.Collections.Generic;

namespace BrinoLia.UI.Models
{
    // Shapes of gateway responses; property names match the JSON keys as sent.

    public class ServerKillSwitch
    {
        public ServerKillSwitchResult result { get; set; }
    }

    public class ServerKillSwitchResult
    {
        public string type { get; set; }
    }

    public class ServerSocials
    {
        public List<ServerSocial> result { get; set; }
    }

    public class ServerSocial
    {
        public string name { get; set; }
        public string link { get; set; }
    }

    public class ServerNotification
    {
        public string StatusCode { get; set; }
        public ServerNotificationResult result { get; set; }
    }

    public class ServerNotificationResult
    {
        public List<ServerMessage> messages { get; set; }
        /// <summary>
        /// The state to send on the next request. It is the highest message id returned, or the
        /// state that was sent when no messages came back, so later calls get only newer messages.
        /// </summary>
        public int newState { get; set; }
    }

    public class ServerMessage
    {
        public string date { get; set; }
        public string title { get; set; }
        public string message { get; set; }
    }
}
