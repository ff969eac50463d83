/*
 * Shows one aftercare title and body supplied by the caller. OpenActivity stores both strings as
 * the "title" and "content" extras. OnCreate reads them back, styles the toolbar from the app
 * theme, and writes them into the two text views, and the nav icon closes the screen.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using BookItCore;
using SharedCore;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace TelleLio.AndroidNS
{
    [Activity(
        Label = "Aftercare",
        MainLauncher = false,
        Icon = "@drawable/ic_launcher",
        Theme = "@style/MyAppTheme",
        WindowSoftInputMode = SoftInput.AdjustPan,
        ScreenOrientation = ScreenOrientation.Portrait,
        Exported = false)]
    public class AftercareActivity : BaseActivity
    {
        public static void OpenActivity(Context pCtx, string pTitle, string pContent)
        {
            Intent intent = new Intent(pCtx, typeof(AftercareActivity));
            // These extra keys must match the ones read in OnCreate; if either side is renamed,
            // the text views are left empty.
            intent.PutExtra("title", pTitle);
            intent.PutExtra("content", pContent);
            pCtx.StartActivity(intent);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);

            SetContentView(Resource.Layout.activity_aftercare);

            //Get values
            string title = Intent.GetStringExtra("title");
            string sContent = Intent.GetStringExtra("content");

            //Set Theme
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            //Top Bar
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            // The toolbar's own title is cleared so that only the themed tvNavTitle shows the
            // heading.
            toolbar.Title = "";

            ThemeTextView tvNavTitle = FindViewById<ThemeTextView>(Resource.Id.tvNavTitle);
            tvNavTitle.Type = LabelType.Subtitle;
            tvNavTitle.Text = AppLocalization.Labels.appt_aftercare;

            ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar);
            var imgNavIcon = (View)FindViewById<ImageView>(Resource.Id.imgNavIcon);
            imgNavIcon.Clickable = true;
            imgNavIcon.Enabled = true;
            imgNavIcon.Click += (s, e) =>
            {
                Finish();
            };

            ThemeTextView tvAftercareTitle = FindViewById<ThemeTextView>(Resource.Id.tvAftercareTitle);
            ThemeTextView tvAftercareContent = FindViewById<ThemeTextView>(Resource.Id.tvAftercareContent);

            // Only the title's Type is set here, and the content view keeps whatever the layout
            // gives it.
            tvAftercareTitle.Type = LabelType.SubtitleText;
            tvAftercareTitle.Text = title;
            tvAftercareContent.Text = sContent;
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
    }
}
