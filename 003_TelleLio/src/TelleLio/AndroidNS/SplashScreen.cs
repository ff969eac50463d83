using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using SharedCore.DataServices.Implementation;
using SharedCore.Helpers;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Enums;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// The launcher. It starts the version check, then opens Home for a signed-in user (passing on
	/// a notification's extras) or the landing screen otherwise.
	/// </summary>
	[Activity(Label = "Lannenix Client", MainLauncher = true, Icon = "@drawable/ic_launcher", Theme = "@style/MyAppTheme", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	public class SplashScreen : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RegisterSubclass(this);
			var ivLogo = new ImageView(this);
			ivLogo.SetImageDrawable(GetDrawable(Resource.Drawable.splash_logo));
			SetContentView(ivLogo);

			// An out-of-date answer opens the version prompt over whichever screen is showing.
			BookItApp.CheckVersion();

			var auth = BookItApp.Auth;
			if (auth.IsLoggedIn() && StaticPreferences.IsUserLoggedIn(this))
			{
				ThreadPool.QueueUserWorkItem(async state =>
				{
					try
					{
						BookItApp.CurrentCompany = await DataHelper.GetCompany(auth);
						BookItApp.CurrentUser = await DataHelper.GetLocalUserData(auth);
						BookItApp.AllStaff = await (await APPUserService.NewService()).GetAllWithChildren(x => x.RoleId != Roles.CustomerUser);
					}
					catch (System.Exception ex)
					{
						SharedCore.AccountHandler.LogError(ex);
					}
					RunOnUiThread(() => Open(typeof(HomeActivity)));
				});
			}
			else
			{
				Open(typeof(LandingActivity));
			}
		}

		void Open(System.Type pActivity)
		{
			var intent = new Intent(this, pActivity);
			if (Intent?.Extras != null)
			{
				intent.PutExtras(Intent);
			}
			StartActivity(intent);
			Finish();
		}
	}
}
