/*
 * Shows a confirmation screen built from intent extras: a title and subtitle, plus an optional
 * star rating, quoted comment and tip line that names the staff member. The two static
 * OpenActivity overloads write the extras, and OnCreate reads them back under the same keys.
 * OnCreate first hides each optional section and shows it again only when its value is present.
 * The tip is sent as text and parsed back to a decimal. Closing the screen refreshes the user
 * profile on a worker thread and then restarts HomeActivity as the root of a new task.
 */
using System;
using Android.Widget;
using Android.OS;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.Helpers;
using Android.App;
using BookItApp = TelleLio.AndroidNS.BookItApp;
using Android.Content;
using TelleLio.AndroidNS.backend;
using SharedCore.Helpers;
namespace TelleLio.AndroidNS
{
	[Activity (Label = "Result", Theme = "@style/MyAppTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported=false)]
	public class ResultActivity : TelleLio.AndroidNS.backend.BaseActivity
	{
		/// <summary>
		/// The short form sends only the title and subtitle, so OnCreate finds no rating, comment
		/// or tip and leaves those sections hidden.
		/// </summary>
		public static void OpenActivity(Context pCtx, string pTitle, string pSubtitle){
			Intent i = new Intent (pCtx, typeof(ResultActivity));
			i.PutExtra ("title", pTitle);
			i.PutExtra ("subtitle", pSubtitle);
			pCtx.StartActivity (i);
		}
		public static void OpenActivity(Context pCtx, string pTitle, string pSubtitle, int pApptRating, string pApptComment, string pApptStaffName, decimal pTotalTip){
			Intent i = new Intent (pCtx, typeof(ResultActivity));
			i.PutExtra ("title", pTitle);
			i.PutExtra ("subtitle", pSubtitle);
			i.PutExtra ("apptRating", pApptRating);
			i.PutExtra ("apptComment", pApptComment);
			i.PutExtra ("apptStaffName", pApptStaffName);
			// The decimal travels as its ToString() text, and OnCreate parses it back with
			// ToDecimalFromMoneyFormattedDecimal only when that text is not blank.
			i.PutExtra ("apptTotalTip", pTotalTip.ToString());
			pCtx.StartActivity (i);
		}
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.activity_result);

			string title = Intent.Extras.GetString ("title");
			string subtitle = Intent.Extras.GetString ("subtitle");
			// A missing "apptRating" extra reads as 0, which keeps the ratings row hidden below.
			int apptRating = Intent.Extras.GetInt ("apptRating");
			string apptComment = Intent.Extras.GetString ("apptComment");
			string apptStaffName = Intent.Extras.GetString ("apptStaffName");
			// Stays 0 when no tip string arrived, which is what hides the tip section for the
			// short overload.
			decimal apptTotalTip = 0;
			if (!string.IsNullOrWhiteSpace (Intent.Extras.GetString ("apptTotalTip"))) {
				apptTotalTip = SharedCore.Helpers.SharedStaticHelper.ToDecimalFromMoneyFormattedDecimal (Intent.Extras.GetString ("apptTotalTip"));
			}
			ImageView ivTop = FindViewById<ImageView> (Resource.Id.ivTop);
			// SrcIn tinting keeps the icon's shape and replaces its colours with the theme's
			// primary colour, and an animated drawable is started once it is set.
			using (var faceDrawable = GetDrawable (Resource.Drawable.icon_happy_face)) {
				faceDrawable.SetColorFilter (BookItApp.Theme.PrimaryColor, Android.Graphics.PorterDuff.Mode.SrcIn);
				ivTop.SetImageDrawable (faceDrawable);
				if (ivTop.Drawable is Android.Graphics.Drawables.AnimationDrawable) {
					((Android.Graphics.Drawables.AnimationDrawable)ivTop.Drawable).Start ();
				}
			}

			ThemeTextView tvTitle = FindViewById<ThemeTextView> (Resource.Id.tvTitle);
			ThemeTextView tvSubtitle = FindViewById<ThemeTextView> (Resource.Id.tvSubtitle);
			Button btnClose = FindViewById<Button> (Resource.Id.btnClose);
			tvTitle.Type = LabelType.Title;
			tvTitle.Text = title;
			tvSubtitle.Text = subtitle;

			LinearLayout ratingsLayout = FindViewById<LinearLayout>(Resource.Id.ratingsLayout);
			ThemeTextView tvApptComment = FindViewById<ThemeTextView> (Resource.Id.tvApptComment);
			ImageView ivStar1 = FindViewById<ImageView> (Resource.Id.ivStar1);
			ImageView ivStar2 = FindViewById<ImageView> (Resource.Id.ivStar2);
			ImageView ivStar3 = FindViewById<ImageView> (Resource.Id.ivStar3);
			ImageView ivStar4 = FindViewById<ImageView> (Resource.Id.ivStar4);
			ImageView ivStar5 = FindViewById<ImageView> (Resource.Id.ivStar5);

			// Both sections start hidden so each one appears only when its data is present.
			ratingsLayout.Visibility = Android.Views.ViewStates.Gone;
			tvApptComment.Visibility = Android.Views.ViewStates.Gone;
			if (apptRating > 0) {
				ratingsLayout.Visibility = Android.Views.ViewStates.Visible;
				// Star n is filled when the rating reaches n, so a rating of 3 fills stars 1 to 3
				// and dims stars 4 and 5.
				ColorInStar (ivStar1, (apptRating >= 1));
				ColorInStar (ivStar2, (apptRating >= 2));
				ColorInStar (ivStar3, (apptRating >= 3));
				ColorInStar (ivStar4, (apptRating >= 4));
				ColorInStar (ivStar5, (apptRating == 5));
			}
			if (!string.IsNullOrWhiteSpace (apptComment)) {
				tvApptComment.Visibility = Android.Views.ViewStates.Visible;
				// The comment is shown wrapped in double quotes.
				tvApptComment.Text = "\"" + apptComment + "\"";
				tvApptComment.Type = LabelType.SubtitleText;
			}

			LinearLayout tipLayout = FindViewById<LinearLayout> (Resource.Id.tipLayout);
			ThemeTextView tvTipText = FindViewById<ThemeTextView> (Resource.Id.tvTipText);
			ThemeTextView tvTipAmount = FindViewById<ThemeTextView> (Resource.Id.tvTipAmount);
			tipLayout.Visibility = Android.Views.ViewStates.Gone;
			if (apptTotalTip > 0) {
				tipLayout.Visibility = Android.Views.ViewStates.Visible;
				// The staff name fills the placeholder in the localized appt_youTipped text, and
				// the amount is shown beside it formatted as currency.
				tvTipText.Text = string.Format (BookItCore.AppLocalization.Labels.appt_youTipped, apptStaffName);
				tvTipAmount.Type = LabelType.SubtitleText;
				tvTipAmount.Text = SharedCore.Helpers.StringFormatHelper.GetCurrency (apptTotalTip);
			}

			btnClose.Text = BookItCore.AppLocalization.Labels.common_close;
			// The loading dialog stays up while the profile is downloaded and
			// BookItApp.CurrentUser is reloaded from local data off the UI thread. The dialog is
			// dismissed and navigation happens inside RunOnUiThread because views may only be
			// touched on the UI thread.
			btnClose.Click += (s, e) => {
				Android.App.ProgressDialog progress = StaticHelper.GetLoadingDialog(this);

				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(async delegate {
					await DataHelper.DownloadMyUserProfile(BookItApp.Auth);
					BookItApp.CurrentUser = await DataHelper.GetLocalUserData(BookItApp.Auth);
					RunOnUiThread(()=>{
						progress.Dismiss();
						Intent intent = new Intent(this, typeof(HomeActivity));
						// ClearTask with NewTask empties the back stack, so HomeActivity becomes
						// the root and Back cannot return to this screen.
						intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
						StartActivity(intent);
					});
				}));

			};
		}
		/// <summary>
		/// Mutate gives this view its own drawable state, so tinting one star does not recolour
		/// other views that share the drawable. A filled star gets the primary colour at full
		/// opacity, and an empty one gets BGPending at 20% opacity.
		/// </summary>
		void ColorInStar(ImageView imageView, bool pShouldFillIn){
			var drawable = imageView.Drawable.Mutate ();
			if (pShouldFillIn) {
				drawable.SetColorFilter (new Android.Graphics.PorterDuffColorFilter(BookItApp.Theme.PrimaryColor, Android.Graphics.PorterDuff.Mode.SrcIn));
				imageView.Alpha = 1.0f;
			} else {
				imageView.Alpha = 0.2f;
				drawable.SetColorFilter (new Android.Graphics.PorterDuffColorFilter(BookItApp.Theme.BGPending, Android.Graphics.PorterDuff.Mode.SrcIn));
			}
			imageView.SetImageDrawable (drawable);
		}
		protected override void OnResume()
		{
			base.OnResume();

		}
	}
}
