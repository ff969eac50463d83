/*
 * Shows the terms and conditions read from an embedded text resource, with a button that closes
 * the screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.fragments;
using BookItCore.AppLocalization;
using Java.IO;
using SharedCore;
using System;
using System.Reflection;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Lannenix Client", Theme = "@style/MyAppTheme", ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class TermsActivity : BaseActivity 
    {
        private TextView tvTitle;
        private TextView tvContent;
        private Button btnClose;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.terms);

            tvTitle = FindViewById<TextView>(Resource.Id.tvContentTitle);
            tvTitle.Text = Labels.common_termsAndConditions;

            tvContent = FindViewById<TextView>(Resource.Id.tvContent);

            btnClose = FindViewById<Button>(Resource.Id.btnClose);
            btnClose.Click += BtnClose_Click;

            try
            {
                // The resource is looked up in the assembly that defines ResourceLoader, not
                // necessarily the one that contains this activity.
                var termsText = ResourceLoader.GetEmbeddedResourceString(Assembly.GetAssembly(typeof(ResourceLoader)), "client_terms.txt");

                // If the text is null or loading throws, the content view keeps whatever the
                // layout set, and the exception is silently discarded.
                if (termsText != null)
                {
                    tvContent.Text = termsText;
                }
            }
            catch (Exception)
            {

            }
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            // Finishing the activity returns to the screen that opened it.
            Finish();
        }

    }
}
