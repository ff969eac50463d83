/*
 * Hosts the classes list fragment inside flClassesContainer, optionally giving it a
 * redeemable-class delegate read from the "classDelegate" JSON extra.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.fragments;
using Newtonsoft.Json;
using SharedCore.Helper;

namespace TelleLio.AndroidNS
{
	[Activity(Label = "Classes", Theme = "@style/MyAppTheme", ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
	public class ClassesContainerActivity : BaseActivity
	{

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState); 
			RegisterSubclass(this);

			SetContentView(Resource.Layout.ClassesContainerLayout);

			try
			{
                AndroidX.Fragment.App.FragmentTransaction transaction = this.SupportFragmentManager.BeginTransaction();
                SelectRedeemableClassDelegate classDelegate = null;

                string classDelegateStr = this.Intent.GetStringExtra("classDelegate");
                // A missing extra or the text "null" leaves the delegate null, and ClassesFragment
                // receives it as it is.
                if (!string.IsNullOrEmpty(classDelegateStr) && classDelegateStr != "null")
                {
                    classDelegate = JsonConvert.DeserializeObject<SelectRedeemableClassDelegate>(classDelegateStr);
                }
                transaction.Replace(Resource.Id.flClassesContainer, new ClassesFragment(classDelegate), "Classes");
                // CommitAllowingStateLoss lets the commit go through even after the activity's
                // state has been saved.
                transaction.CommitAllowingStateLoss();
			}
			catch (Exception ex)
			{
                // Any failure while setting up the fragment is logged and reported in an alert,
                // and the activity is not closed.
                MasterLogger.LogMsg(ex);

                this.Alert("Could not open appointment", "Please try again later or contact support@lannenix.com if the issue persists.");
			}
		}
	}
}
