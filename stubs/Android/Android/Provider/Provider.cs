// Stand-in of Android's android.provider (stubs/Android): the constants of MediaStore, Settings and Telephony the app uses; Telephony.Sms.Intents carries test SMS (see CreateReceivedIntent).
using System.Runtime.CompilerServices;
using Android.Content;

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
		public const string ExtraOutput = "output";

		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
				public static Android.Net.Uri InternalContentUri { get; } = Android.Net.Uri.Parse("content://media/internal/images/media");
			}

			public static class ImageColumns
			{
				public const string Id = "_id";
				public const string Data = "_data";
				public const string DateAdded = "date_added";
				public const string BucketDisplayName = "bucket_display_name";
			}
		}

		public static class Video
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/video/media");
				public static Android.Net.Uri InternalContentUri { get; } = Android.Net.Uri.Parse("content://media/internal/video/media");
			}

			public static class VideoColumns
			{
				public const string Id = "_id";
				public const string Data = "_data";
				public const string DateAdded = "date_added";
				public const string BucketDisplayName = "bucket_display_name";
				public const string Duration = "duration";
			}
		}
	}

	public static class Settings
	{
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
	}

	public static class ContactsContract
	{
	}

	public static class Telephony
	{
		public static class Sms
		{
			public static class Intents
			{
				public const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";
				static readonly ConditionalWeakTable<Intent, Android.Telephony.SmsMessage[]> sMessages = new();

				/// <summary>
				/// This stub returns messages only for intents built by CreateReceivedIntent, and
				/// an empty array for any other intent, whereas Android parses the message data
				/// carried in the intent's extras.
				/// </summary>
				public static Android.Telephony.SmsMessage[] GetMessagesFromIntent(Intent intent) => sMessages.TryGetValue(intent, out var m) ? m : Array.Empty<Android.Telephony.SmsMessage>();

				// Test hook (not Android API): the SMS_RECEIVED broadcast a phone sends when a text arrives; send it with Context.SendBroadcast.
				public static Intent CreateReceivedIntent(string originatingAddress, string body)
				{
					var intent = new Intent(SmsReceivedAction);
					sMessages.Add(intent, new[] { new Android.Telephony.SmsMessage(originatingAddress, body) });
					return intent;
				}
			}
		}
	}
}
