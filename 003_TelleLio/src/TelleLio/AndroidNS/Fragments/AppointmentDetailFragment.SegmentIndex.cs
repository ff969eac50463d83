/*
 * Declares, inside the partial appointment detail fragment, a private enum that names two index
 * positions of a segmented control, Details and Chat.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Plugin.Connectivity;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Models;
using BookItCore;
using BookItCore.AppLocalization;
using Newtonsoft.Json;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using SharedCore.WebServices;
using Object = Java.Lang.Object;
using String = System.String;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment : AWFragment, IRedeemableAppointmentDelegate, IPayPalResultDelegate, WebServiceUploadCallbacks, IAppointmentReselectDateTimeDelegate
    {
        /// <summary>
        /// The values are set explicitly, so casting the integer 0 gives Details and 1 gives Chat,
        /// while any other integer casts to a value with no name here.
        /// </summary>
        enum DetailsSegmentControlIndex
        {
            Details = 0,
            Chat = 1
        }
    }
}
