/*
 * Package expiry payload naming the package, its location and the purchase, with purchase and
 * expiry dates. NotificationType is left for the caller to set.
 */
using TelleLio.Models.Models;
using System;

namespace TelleLio.NotificationModels.FormattedNotification.Models
{
    public class PackageExpiryModel: BaseNotificationModel
    {
        public long PackageId { get; set; }
        public long LocationId { get; set; }
        public string PackageName { get; set; }
        public long PackagePurchaseId { get; set; }
        public DateTime PackagePurchaseDate { get; set; }
        public DateTime PackageExpiryDate { get; set; }
    }
}
