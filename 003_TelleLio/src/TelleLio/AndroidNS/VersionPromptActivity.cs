/*
 * Full-screen prompt telling the user that an app update is available, with an upgrade button that
 * opens the update link via a view intent. It is started with NewTask and ClearTask, so it
 * replaces the task's existing activities. Each time it resumes it re-checks the version with the
 * web service and closes itself when the check reports success. It therefore stays on screen only
 * while the check fails or cannot be reached.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using SharedCore.AuthServices;
using SharedCore.WebServices;
using System;
using System.Threading;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Version Update", Theme = "@style/MyAppTheme",
       ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class VersionPromptActivity : BaseActivity
    {
        public static void OpenActivity(Context pCtx, string pLink)
        {
            var intent = new Intent(pCtx, typeof(VersionPromptActivity));
            // Clearing the task leaves no earlier screens to go back to, and NewTask also allows a
            // start from a non-activity context.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            intent.PutExtra("link", pLink);
            pCtx.StartActivity(intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterSubclass(this);
            SetContentView(Resource.Layout.version_prompt);

            var link = Intent.Extras.GetString("link");

            var mLbHeader = FindViewById<ThemeTextView>(Resource.Id.lbHeader);
            var mTvTitle = FindViewById<ThemeTextView>(Resource.Id.tvTitle);
            var mBtnUpgradeNow = FindViewById<ThemeTextView>(Resource.Id.btnUpgradeNow);

            mLbHeader.Text = AppLocalization.Labels.common_version_updateAvailable.ToUpper();
            mLbHeader.Type = LabelType.SubtitleText;
            mTvTitle.Text = AppLocalization.Messages.common_version_updatePrompt;
            mBtnUpgradeNow.Text = AppLocalization.Labels.common_version_upgradeNow.ToUpper();

            mBtnUpgradeNow.SetBackgroundColor(Color.White);

            var border = new GradientDrawable();
            border.SetShape(ShapeType.Rectangle);
            border.SetStroke(1, Color.Black);
            mBtnUpgradeNow.SetTextColor(Color.Black);
            mBtnUpgradeNow.Background = border;

            mBtnUpgradeNow.SetTypeface(BookItApp.Theme.SubtitleFont, TypefaceStyle.Normal);

            // The 13 dp size is converted to pixels here and applied in pixel units.
            mBtnUpgradeNow.SetTextSize(Android.Util.ComplexUnitType.Px, TelleLio.AndroidNS.Helpers.StaticHelper.ConvertDpToPixels(13.0f, this));

            mBtnUpgradeNow.Clickable = true;
            mBtnUpgradeNow.Enabled = true;

            // When a current company is set, its Android app link overrides the link passed in,
            // even when that company link is empty, which hides the button.
            if (BookItApp.CurrentCompany != null)
            {
                link = BookItApp.CurrentCompany.AndroidAppLink;
            }

            if (!string.IsNullOrEmpty(link))
            {
                mBtnUpgradeNow.Visibility = ViewStates.Visible;

                mBtnUpgradeNow.Click += (s, e) =>
                {
                    if (!link.StartsWith("http://") && !link.StartsWith("https://"))
                    {
                        link = "http://" + link;
                    }

                    var intent = new Intent(Intent.ActionView);
                    intent.SetData(Android.Net.Uri.Parse(link));
                    StartActivity(intent);
                };
            }
            else
            {
                mBtnUpgradeNow.Visibility = ViewStates.Gone;
            }


        }

        protected override void OnResume()
        {
            base.OnResume();

            // Builds the auth data for the version check and fills in the device type when it has
            // not been stored yet.
            var auth = new LocalAuth(Android.App.Application.Context.PackageName);

            if (string.IsNullOrEmpty(auth.DeviceType))
            {
                auth.DeviceType = StaticHelper.GetDeviceType();
            }

            ThreadPool.QueueUserWorkItem(async delegate
            {
                var ret = await WebHandler.Instance.CheckVersion(0, auth);

                RunOnUiThread(() =>
                {
                    // Only a successful response closes the prompt; a null or failed response
                    // leaves it open until the next resume checks again.
                    if (ret != null && ret.Success)
                    {
                        Finish();
                    }
                });
            });

        }
    }
}
