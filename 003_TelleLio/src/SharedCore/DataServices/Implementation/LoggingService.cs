/*
 * Local store of LogItem records. SynchronousLogMessage uses SyncInit and SyncInsert to write one
 * message and stack pair without awaiting, and returns the int that SyncInsert gives back.
 */
using SharedCore.Helper;

namespace SharedCore.DataServices.Implementation
{
    public class LoggingService : Data<LogItem>
    {
        public LoggingService() : base()
        {
        }

        public async static Task<LoggingService> NewService()
        {
            var service = new LoggingService();
            await service.Init();
            return service;
        }

        public static int SynchronousLogMessage(string message, string stack)
        {
            var service = new LoggingService();
            service.SyncInit();
            return service.SyncInsert(new LogItem(message, stack));
        }
    }
}
