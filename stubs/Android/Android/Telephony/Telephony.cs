// Stand-in of Android's android.telephony (stubs/Android): SmsMessage and a TelephonyManager whose SIM state a test may set (no SIM by default).
#pragma warning disable CA2255
namespace Android.Telephony
{
	public enum SimState
	{
		Unknown = 0,
		Absent = 1,
		PinRequired = 2,
		PukRequired = 3,
		NetworkLocked = 4,
		Ready = 5,
	}

	public class SmsMessage : Java.Lang.Object
	{
		internal SmsMessage(string from, string body) { DisplayOriginatingAddress = from; DisplayMessageBody = body; }
		public string DisplayOriginatingAddress { get; }
		public string DisplayMessageBody { get; }
	}

	public class TelephonyManager : Java.Lang.Object
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register() => Android.Host.HostCore.ExtraServices[Android.Content.Context.TelephonyService] = c => new TelephonyManager();

		internal TelephonyManager() { }

		// Test hook (not Android API): the state of the SIM of this device.
		public static SimState DeviceSimState { get; set; } = SimState.Absent;
		public SimState SimState => DeviceSimState;
	}
}
