/*
 * Declares an Android service with no work of its own; binding to it always throws
 * UnsupportedOperationException.
 */
using System.Timers;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using TelleLio.AndroidNS.Fragments;

namespace TelleLio.AndroidNS
{
    [Service]
    public class TaskService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            throw new UnsupportedOperationException("Not yet implemented");
        }
    }
}
