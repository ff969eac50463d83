/*
 * Loyalty expiry payload: the expiry date and whether points or tier are reset.
 */
using System;

namespace TelleLio.NotificationModels.FormattedNotification.Models
{
    public class LoyaltyExpiryModel : BaseNotificationModel
    {
        public DateTime ExpiryDate { get; set; }
        public bool PointsReset { get; set; }
        public bool TierReset { get; set; }
    }
}
