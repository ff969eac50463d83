/*
 * Local store of BINotification records. NewService awaits Init before returning the instance.
 */
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class BINotificationService : Data<BINotification>
    {
        public BINotificationService() : base()
        {
        }

        public async static Task<BINotificationService> NewService()
        {
            var service = new BINotificationService();
            await service.Init();
            return service;
        }

        #region Public Methods
        public async Task<List<BINotification>> GetUnreadNotifications()
        {
            List<BINotification> rvalue = null;
            if (Initialized)
            {
                // Unread means IsRead is false, and ReceivedDate and false are passed as Get's key
                // and flag. If the service is not initialized, the method returns null rather than
                // an empty list.
                rvalue = await Get(x => x.IsRead == false, x => x.ReceivedDate, false);
            }
            return rvalue;
        }
        #endregion
    }
}
