/*
 * Holds one notification type for a user with flags for immediate sending and for inclusion in a
 * summary.
 */
namespace TelleLio.Models.Models
{
using System;

    public class BIUserNotificationSetting
    {
        public BIUserNotificationSetting()
        {
        }

        public string NotificationType { get; set; }
        public Boolean SendAdHoc { get; set; }
        public Boolean SendSummary { get; set; }
    }
}
