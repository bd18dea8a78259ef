/*
 * One stored notification, with a typed date and an open-message flag.
 */
using System;

namespace BrinoLia.UI.Models
{
    public class NotificationModel
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime Date { get; set; }
        public bool IsMessageOpen { get; set; }
    }
}
