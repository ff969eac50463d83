/*
 * Builds the signed-out start screen in code: a logo, a list fed by LandingActivityAdapter, and
 * login and register buttons. OnCreate lays out the views and wires the taps, then LoadBrandItems
 * fetches the brand's lists on a worker thread and hands them to the adapter on the UI thread. The
 * mAdapter field links the two, so it must be set before loading starts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using BookItCore.AppLocalization;
using SharedCore.Domain;
using SharedCore.WebServices;
using TelleLio.AndroidNS.backend;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// First screen of a signed-out user: the brand's services, packages and classes (each unless
	/// BrandProperties hides it from the launch screen) with the way to log in or register. With
	/// AutoShowLoginOnLaunchScreen the login screen opens over it at once.
	/// </summary>
	[Activity(Label = "Lannenix Client", Theme = "@style/MyAppTheme", ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
	public class LandingActivity : BaseActivity
	{
		LandingActivityAdapter mAdapter;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Makes this the app's current activity; BaseActivity repeats it on each OnResume.
			RegisterSubclass(this);

			var llRoot = new LinearLayout(this) { Orientation = Orientation.Vertical };
			var ivLogo = new ImageView(this) { Id = Resource.Id.iv_logo };
			ivLogo.SetImageDrawable(GetDrawable(Resource.Drawable.logo2));
			llRoot.AddView(ivLogo);

			mAdapter = new LandingActivityAdapter(this, "#FFFFFF");
			var lvItems = new ListView(this) { Id = Resource.Id.lvItems, Adapter = mAdapter };
			// Classes are built as APPService too, so tapping a class also leads to the login.
			lvItems.ItemClick += (s, e) =>
			{
				// Booking needs an account, so a service, package or class leads to the login.
				if (mAdapter.GetItemFromPosition(e.Position) is APPService || mAdapter.GetItemFromPosition(e.Position) is APPPackage)
				{
					StartActivity(new Intent(this, typeof(LoginActivity)));
				}
			};
			// A height of 0 with weight 1 gives the list all the space left between the logo and
			// the buttons.
			llRoot.AddView(lvItems, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1f));

			var btnLogin = new LoadingButton(this) { Id = Resource.Id.login_btn_login, Text = Labels.usr_loginBtn.ToLower(), IsPrimary = true };
			btnLogin.Click += (s, e) => StartActivity(new Intent(this, typeof(LoginActivity)));
			llRoot.AddView(btnLogin);
			var btnRegister = new LoadingButton(this) { Id = Resource.Id.login_btn_register, Text = Labels.usr_registerBtn.ToLower() };
			// A generic app registers at a business: its id is checked and confirmed first.
			btnRegister.Click += (s, e) => StartActivity(new Intent(this, SharedCore.SharedConfig.AppType == SharedCore.AppType.Generic ? typeof(ValidateBusinessActivity) : typeof(RegisterActivity)));
			llRoot.AddView(btnRegister);
			SetContentView(llRoot);

			// Must come after mAdapter is assigned, because the worker's UI callback writes into
			// it.
			LoadBrandItems();

			// Skipped when the activity is recreated from saved state, so the login is not opened
			// a second time.
			if (BrandProperties.AutoShowLoginOnLaunchScreen && savedInstanceState == null)
			{
				StartActivity(new Intent(this, typeof(LoginActivity)));
			}
		}

		/// Reads the brand's public lists (no login) and hands them to the adapter.
		void LoadBrandItems()
		{
			ThreadPool.QueueUserWorkItem(async state =>
			{
				try
				{
					// Each list stays empty when its section is hidden, the reply is null or
					// unsuccessful, or the reply has no data.
					var categories = new List<APPServiceCategory>();
					if (!BrandProperties.HideServicesFromLaunchScreen)
					{
						var ret = await WebHandler.Instance.GetServicesUA(BrandProperties.CompanyId);
						if (ret != null && ret.Success && ret.Categories != null)
						{
							// Categories are ordered by Sequence, and each takes the services with
							// its ServiceCategoryId. A null Services list counts as empty, and
							// services matching no category are left out.
							foreach (var cat in ret.Categories.OrderBy(x => x.Sequence))
							{
								var appCat = new APPServiceCategory(cat);
								appCat.Services.AddRange((ret.Services ?? new()).Where(x => x.ServiceCategoryId == cat.ServiceCategoryId).Select(x => new APPService(x)));
								categories.Add(appCat);
							}
						}
					}
					var packages = new List<APPPackage>();
					if (!BrandProperties.HidePackagesFromLaunchScreen)
					{
						var ret = await WebHandler.Instance.GetPackagesUA(BrandProperties.CompanyId);
						if (ret != null && ret.Success && ret.Packages != null)
						{
							packages = ret.Packages.Select(x => new APPPackage(x)).ToList();
						}
					}
					var classes = new List<APPService>();
					if (!BrandProperties.HideClassesFromLaunchScreen)
					{
						var ret = await WebHandler.Instance.GetClassesUA(BrandProperties.CompanyId);
						if (ret != null && ret.Success && ret.Classes != null)
						{
							classes = ret.Classes.Select(x => new APPService(x)).ToList();
						}
					}
					// The adapter is touched only on the UI thread. An empty list is not passed
					// on, so the adapter keeps whatever it held for that section.
					RunOnUiThread(() =>
					{
						if (categories.Count > 0) { mAdapter.SetServices(categories); }
						if (packages.Count > 0) { mAdapter.SetPackages(packages); }
						if (classes.Count > 0) { mAdapter.SetClasses(classes); }
						mAdapter.NotifyDataSetChanged();
					});
				}
				catch (System.Exception ex)
				{
					// A failure is only logged, and nothing from this load reaches the adapter.
					SharedCore.Helper.MasterLogger.LogMsg("LandingActivity.LoadBrandItems", ex);
				}
			});
		}
	}
}
