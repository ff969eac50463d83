/*
 * Hosts the registration screen by putting a RegisterFragment into the layout's container. The
 * company id, name and country are read from the intent extras only when the app type is Generic.
 * Otherwise the fragment gets null names and id 0.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Register" , Theme = "@style/MyAppTheme", 
        WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = false)]

    public class RegisterActivity : TelleLio.AndroidNS.backend.BaseActivity
    {
        private string mBusinessNameForGeneric;
        private string mBusinessCountry;
        private long mBusinessIdForGeneric;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);
            SetContentView(Resource.Layout.RegisterFragmentParent);

            // For any other app type the three fields keep their defaults, null and 0, when passed
            // to the fragment.
            if (SharedCore.SharedConfig.AppType == SharedCore.AppType.Generic)
            {
                mBusinessIdForGeneric = this.Intent.GetLongExtra("companyId",0);
                mBusinessNameForGeneric = this.Intent.GetStringExtra("companyName");
                mBusinessCountry = this.Intent.GetStringExtra("companyCountry");
            }
            
            // Replace puts the fragment into the container and removes any fragment already there.
            var transaction = this.SupportFragmentManager.BeginTransaction();
            var frag = new TelleLio.AndroidNS.fragments.RegisterFragment(mBusinessNameForGeneric, mBusinessCountry, mBusinessIdForGeneric);
            transaction.Replace(Resource.Id.RegisterFragmentContainer, frag);
            // The fragment is the screen's first, so it stays off the back stack and Back closes
            // the activity.
            transaction.Commit();
        }
    }
}
