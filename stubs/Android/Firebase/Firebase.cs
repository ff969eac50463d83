// Stand-in of Firebase messaging and instance id (stubs/Android): no Google servers. A test or the start delivers a push with
// FirebaseMessagingService.Deliver(context, message) (message from new RemoteMessage.Builder(to).AddData(k, v).Build()), and
// issues a new token with FirebaseInstanceId.RefreshToken(context, token); the app's service subclasses are found by reflection
// and started through the host as Android starts them (OnMessageReceived, OnNewToken, OnTokenRefresh).
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Host;

namespace Firebase.Messaging
{
	public class RemoteMessage : Java.Lang.Object
	{
		RemoteMessage(string to, IDictionary<string, string> data, string messageId) { To = to; Data = data; MessageId = messageId; }
		public string To { get; }
		public string MessageId { get; }
		public IDictionary<string, string> Data { get; }

		public class Builder : Java.Lang.Object
		{
			readonly string mTo;
			readonly Dictionary<string, string> mData = new();
			string mMessageId;
			public Builder(string to) { mTo = to; }
			public Builder AddData(string key, string value) { mData[key] = value; return this; }
			public Builder SetMessageId(string messageId) { mMessageId = messageId; return this; }
			public RemoteMessage Build() => new RemoteMessage(mTo, new Dictionary<string, string>(mData), mMessageId ?? Guid.NewGuid().ToString("N"));
		}
	}

	public abstract class FirebaseMessagingService : Android.App.Service
	{
		internal const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
		internal const string NewTokenEvent = "com.google.firebase.messaging.NEW_TOKEN";
		static readonly ConditionalWeakTable<Intent, object> sPayloads = new();

		public virtual void OnMessageReceived(RemoteMessage message) { }
		public virtual void OnNewToken(string token) { }

		internal override void DoStartCommand(Intent intent)
		{
			if (!sPayloads.TryGetValue(intent, out var payload)) { return; }
			if (payload is RemoteMessage m) { OnMessageReceived(m); } else { OnNewToken((string)payload); }
		}

		public static void Deliver(Context context, RemoteMessage message) => Start(context, typeof(FirebaseMessagingService), MessagingEvent, message);

		internal static void Start(Context context, Type baseType, string action, object payload)
		{
			// Starts one intent for each concrete subclass of baseType among HostCore.AllTypes(),
			// not one service chosen by the manifest.
			foreach (var type in HostCore.AllTypes().Where(t => !t.IsAbstract && baseType.IsAssignableFrom(t)))
			{
				var intent = new Intent(context, type).SetAction(action);
				sPayloads.Add(intent, payload);
				context.StartService(intent);
			}
		}
	}
}

namespace Firebase.Iid
{
	public sealed class FirebaseInstanceId : Java.Lang.Object
	{
		FirebaseInstanceId() { }
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
		/// <summary>
		/// The token is a random GUID made on first use and changed only by RefreshToken; no server
		/// is contacted.
		/// </summary>
		public string Token { get; private set; } = Guid.NewGuid().ToString("N");

		public static void RefreshToken(Context context, string token)
		{
			Instance.Token = token;
			Firebase.Messaging.FirebaseMessagingService.Start(context, typeof(FirebaseInstanceIdService), "com.google.firebase.INSTANCE_ID_EVENT", token);
			Firebase.Messaging.FirebaseMessagingService.Start(context, typeof(Firebase.Messaging.FirebaseMessagingService), Firebase.Messaging.FirebaseMessagingService.NewTokenEvent, token);
		}
	}

	public abstract class FirebaseInstanceIdService : Android.App.Service
	{
		public virtual void OnTokenRefresh() { }
		internal override void DoStartCommand(Intent intent) => OnTokenRefresh();
	}
}
