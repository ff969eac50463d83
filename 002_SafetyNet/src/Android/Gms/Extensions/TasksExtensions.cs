/*
 * Bridges callback-style Java tasks to await: AsAsync gives the Java task a CompleteListener, and
 * the listener's delegate settles a TaskCompletionSource with either the cast result or an
 * exception.
 */
using System;
using Android.Gms.Tasks;

namespace Android.Gms.Extensions {
	/// <summary>
	/// Awaits a Play Services Task: completes when the Java task reports to its OnCompleteListener.
	/// </summary>
	public static class TasksExtensions {

		public static System.Threading.Tasks.Task<TResult> AsAsync<TResult> (this global::Android.Gms.Tasks.Task task) where TResult : global::Java.Lang.Object
		{
			var tcs = new System.Threading.Tasks.TaskCompletionSource<TResult> ();
			task.AddOnCompleteListener (new CompleteListener (t => {
				// A failed task that reports no Java exception still faults the managed task,
				// using a generic RuntimeException; once the source is settled, the Try methods
				// ignore any later call.
				if (t.IsSuccessful)
					tcs.TrySetResult (global::Android.Runtime.Extensions.JavaCast<TResult> (t.Result));
				else
					tcs.TrySetException ((Exception) t.Exception ?? new global::Java.Lang.RuntimeException ("Task failed"));
			}));
			return tcs.Task;
		}

		sealed class CompleteListener : global::Java.Lang.Object, IOnCompleteListener {
			readonly Action<global::Android.Gms.Tasks.Task> mOnComplete;

			public CompleteListener (Action<global::Android.Gms.Tasks.Task> pOnComplete)
			{
				mOnComplete = pOnComplete;
			}

			public void OnComplete (global::Android.Gms.Tasks.Task p0)
			{
				mOnComplete (p0);
			}
		}
	}
}
