using System;
using SharedCore.Helper;

namespace TelleLio.AndroidNS.Helpers
{
	/// Writes the app's trace lines to the device log and its errors to the shared logger.
	public static class AndroidLogHelper
	{
		public static void LogInfo(string pMessage)
		{
			Android.Util.Log.Debug("TelleLio", pMessage);
		}

		public static void LogError(string pTag, string pMessage, Exception pException)
		{
			MasterLogger.LogMsg(pTag + " " + pMessage, pException);
		}
	}

	public static class WebServiceUtils
	{
		/// The appointments as JSON, for trace lines.
		public static string GetAmArrayJsonString(System.Collections.Generic.List<SharedCore.Domain.APPAppointmentItem> pAppointments)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(pAppointments);
		}
	}
}
