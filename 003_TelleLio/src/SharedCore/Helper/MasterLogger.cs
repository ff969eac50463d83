using System;
using SharedCore.DataServices.Implementation;

namespace SharedCore.Helper
{
    /// <summary>
    /// Writes log entries to the console and to the LogItem table through LoggingService. Never
    /// throws, since it is called from catch blocks.
    /// </summary>
    public static class MasterLogger
    {
        public static void LogMsg(string pMessage, Exception pException)
        {
            SyncLogMsg(pMessage, pException?.ToString());
        }

        public static void LogMsg(Exception pException)
        {
            LogMsg(pException?.Message, pException);
        }

        public static int SyncLogMsg(string pMessage, string pStack)
        {
            Console.WriteLine(pMessage + (string.IsNullOrEmpty(pStack) ? "" : ": " + pStack));
            try
            {
                return LoggingService.SynchronousLogMessage(pMessage, pStack);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 0;
            }
        }
    }
}
