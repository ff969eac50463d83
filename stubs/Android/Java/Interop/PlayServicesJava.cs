// Stand-in of the Java side of Play Services SafetyNet and Tasks (stubs/Android): the JNI members the SafetyNet binding calls answer from these plain implementations; reCAPTCHA answers a token made for the site key.
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Java.Interop
{
	internal static class PlayServicesJava
	{
		const string SafetyNet = "com/google/android/gms/safetynet/SafetyNet";
		const string Client = "com/google/android/gms/safetynet/SafetyNetClient";
		const string TokenResponse = "com/google/android/gms/safetynet/SafetyNetApi$RecaptchaTokenResponse";
		const string Task = "com/google/android/gms/tasks/Task";

		static int sTokens;

		sealed class TaskState
		{
			public bool Complete;
			public object Result;
			public System.Exception Error;
			public readonly List<Android.Runtime.IJavaObject> Listeners = new();
		}

#pragma warning disable CA2255
		[ModuleInitializer]
#pragma warning restore CA2255
		internal static void Install()
		{
			JniPeerMembers.Implement(SafetyNet, "getClient.(Landroid/app/Activity;)Lcom/google/android/gms/safetynet/SafetyNetClient;", (self, a) => JavaVm.NewObject(Client, a[0]));
			JniPeerMembers.Implement(SafetyNet, "getClient.(Landroid/content/Context;)Lcom/google/android/gms/safetynet/SafetyNetClient;", (self, a) => JavaVm.NewObject(Client, a[0]));
			JniPeerMembers.Implement(Client, "verifyWithRecaptcha.(Ljava/lang/String;)Lcom/google/android/gms/tasks/Task;", (self, a) => VerifyWithRecaptcha(a[0]?.ToString()));
			JniPeerMembers.Implement(TokenResponse, "getTokenResult.()Ljava/lang/String;", (self, a) => JavaVm.State<string>(self));
			JniPeerMembers.Implement(Task, "isSuccessful.()Z", (self, a) => JavaVm.State<TaskState>(self) is { Complete: true, Error: null });
			JniPeerMembers.Implement(Task, "getResult.()Ljava/lang/Object;", (self, a) => JavaVm.State<TaskState>(self).Result);
			JniPeerMembers.Implement(Task, "getException.()Ljava/lang/Exception;", (self, a) => JavaVm.State<TaskState>(self).Error);
			JniPeerMembers.Implement(Task, "addOnCompleteListener.(Lcom/google/android/gms/tasks/OnCompleteListener;)Lcom/google/android/gms/tasks/Task;", AddOnCompleteListener);
		}

		/// <summary>The user passes the challenge: the task completes off the calling thread with a token for the site key.</summary>
		static object VerifyWithRecaptcha(string siteKey)
		{
			var state = new TaskState();
			var task = JavaVm.NewObject(Task, state);
			// No challenge is shown and no request is made; the token is computed locally.
			System.Threading.Tasks.Task.Run(() =>
			{
				if (string.IsNullOrEmpty(siteKey))
				{
					Finish(task, state, null, new Java.Lang.Exception("13: missing site key"));
					return;
				}
				var n = Interlocked.Increment(ref sTokens);
				var token = n + "." + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(siteKey + "#" + n))).ToLowerInvariant();
				Finish(task, state, JavaVm.NewObject(TokenResponse, token), null);
			});
			return task;
		}

		static void Finish(Java.Lang.Object task, TaskState state, object result, System.Exception error)
		{
			Android.Runtime.IJavaObject[] listeners;
			lock (state)
			{
				state.Result = result;
				state.Error = error;
				state.Complete = true;
				listeners = state.Listeners.ToArray();
				state.Listeners.Clear();
			}
			// Listeners run on this thread-pool thread, or on the caller's thread once the task is
			// complete. Play Services calls them on the main thread.
			foreach (var l in listeners)
			{
				JavaVm.CallBack(l, "onComplete", "(Lcom/google/android/gms/tasks/Task;)V", task);
			}
		}

		static object AddOnCompleteListener(object self, object[] a)
		{
			var state = JavaVm.State<TaskState>(self);
			var listener = (Android.Runtime.IJavaObject)a[0];
			lock (state)
			{
				if (!state.Complete)
				{
					state.Listeners.Add(listener);
					return self;
				}
			}
			JavaVm.CallBack(listener, "onComplete", "(Lcom/google/android/gms/tasks/Task;)V", self);
			return self;
		}
	}
}
