/*
 * Plain data written and read as one whole. The lists start empty, so a new AppSettings has no
 * null lists, and NotificationsState starts at zero.
 */
using System.Collections.Generic;

namespace BrinoLia.UI.Models
{
    /// <summary>
    /// What ISettingsService keeps between runs.
    /// </summary>
    public class AppSettings
    {
        public List<DnsConfig> DnsConfigs { get; set; } = new List<DnsConfig>();
        public List<NotificationModel> Notifications { get; set; } = new List<NotificationModel>();
        public int NotificationsState { get; set; }
    }
}
