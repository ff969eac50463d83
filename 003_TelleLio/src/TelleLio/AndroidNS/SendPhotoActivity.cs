/*
 * Previews a photo and collects an optional message before sending. OpenActivity stores the bitmap
 * in a cache under "currentSendChatPhoto" and the user id instead of putting it in the intent.
 * OnCreate builds a LocalAuth from the package name, reads the bytes back under the same key,
 * decodes them with downsampling and shows them. Sending returns only the typed message with
 * Result.Ok. Closing asks for confirmation first.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Helpers;
using BookItApp = TelleLio.AndroidNS.BookItApp;
using Java;
using Android.Graphics.Drawables;
using Newtonsoft.Json.Linq;
using TelleLio.AndroidNS.backend;
using AndroidX.AppCompat.Widget;

namespace TelleLio.AndroidNS
{
	[Activity (Label = "Send Photo", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme="@style/MyAppTheme", WindowSoftInputMode=SoftInput.StateHidden | SoftInput.AdjustResize, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Exported=false)]
	public class SendPhotoActivity : TelleLio.AndroidNS.backend.BaseActivity
	{
		EditText etMessageComposer;
		Android.Graphics.Bitmap mPhotoBitmap;

        public static void OpenActivity(Context pCtx, SharedCore.AuthServices.LocalAuth pAuth, Bitmap pPhotoBitmap) {
            try
            {
                Intent i = new Intent(pCtx, typeof(SendPhotoActivity));
                // The photo is cached under a fixed key for this user, so OnCreate must read it
                // back with the same key and user id.
                SharedCore.Helpers.DataHelper.SaveCachedData(pPhotoBitmap, "currentSendChatPhoto", pAuth.UserId);
                pCtx.StartActivity(i);
            }
            catch (Exception error) {
                // If caching or starting the activity throws, the error is written to the console
                // and the screen is not opened.
                System.Console.WriteLine(error);
            }
		}
		
		protected override void OnCreate(Bundle savedInstanceState)
		{
			
			base.OnCreate (savedInstanceState);

			RegisterSubclass (this);

			SetContentView (Resource.Layout.activity_sendPhoto);

            var auth = new SharedCore.AuthServices.LocalAuth(this.PackageName);
            // Reads the bytes saved by OpenActivity under the same key and the user id from this
            // LocalAuth.
            SharedCore.Helpers.DataHelper.CachedData<byte[]> bytesHolder = SharedCore.Helpers.DataHelper.GetCachedData<byte[]>("currentSendChatPhoto", auth.UserId);
            var options = new BitmapFactory.Options();
            int TARGET_WIDTH = 100;
            int TARGET_HEIGHT = 100;
            // OutHeight and OutWidth are set to the 100×100 target before CalculateInSampleSize
            // reads these options, and the InSampleSize it returns is then used when the bytes are
            // decoded.
            options.OutHeight = TARGET_HEIGHT;
            options.OutWidth = TARGET_WIDTH;
            options.InSampleSize = StaticHelper.CalculateInSampleSize(options, TARGET_WIDTH, TARGET_HEIGHT);

            Bitmap newPaintImg = BitmapFactory.DecodeByteArray(bytesHolder.Data, 0, bytesHolder.Data.Length, options);
            mPhotoBitmap = newPaintImg;

			var theme = BookItApp.Theme;

			AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			toolbar.Title = "";
			ThemeTextView tvToolbarTitle = FindViewById<ThemeTextView> (Resource.Id.tvToolbarTitle);
			tvToolbarTitle.Type = LabelType.Subtitle;
			tvToolbarTitle.Text = BookItCore.AppLocalization.Labels.common_sendAPhoto;
			TelleLio.AndroidNS.Helpers.ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

			View btnClose = FindViewById<ImageView> (Resource.Id.ivButtonClose);
			btnClose.Clickable = true;
			btnClose.Enabled = true;
			btnClose.Click += Close;

			ImageView imageView = FindViewById<ImageView> (Resource.Id.ivPhoto);
			// FitXy stretches the bitmap to fill the view's bounds without keeping its aspect
			// ratio.
			imageView.SetScaleType(ImageView.ScaleType.FitXy);
			imageView.SetImageBitmap (newPaintImg);

			Button btnSend = FindViewById<Button> (Resource.Id.btnSend);
			btnSend.Text = BookItCore.AppLocalization.Labels.common_sendBtn;
			btnSend.Click += SendPhoto;

			etMessageComposer = FindViewById<EditText> (Resource.Id.etMessageComposer);
			etMessageComposer.Hint = BookItCore.AppLocalization.Messages.common_enterMessage_prompt;
		}

		/// <summary>
		/// The result carries only the "message" text, which is empty if nothing was typed; the
		/// photo itself is not put in the result intent.
		/// </summary>
		private void SendPhoto(object sender, EventArgs e){
			Intent data = new Intent ();
			data.PutExtra ("message", etMessageComposer.Text);
			SetResult (Result.Ok, data);
			Finish ();
		}

		protected override void OnResume()
		{
			base.OnResume();

		}

		/// <summary>
		/// Finish runs only from the confirm callback of the prompt, and no result is set, so
		/// cancelling does not send anything.
		/// </summary>
		void Close(object sender, EventArgs e) {
			this.AlertPrompt (
				BookItCore.AppLocalization.Labels.common_cancel,
				BookItCore.AppLocalization.Messages.chat_sendPhoto_cancel,
				()=> {
					Finish();
				}
			);
		}
	}
}
