/*
 * Shows a searchable list of companies that arrives as a JSON string extra, and turns a tap on one
 * into one of two outcomes. OnCreate deserializes the JSON into CompanyDto objects, maps each one
 * to a CompanyView and binds the list. Every keystroke in the search box rebuilds the adapter over
 * a filtered copy. The tap handler indexes mSelectedCompaniesViews, so that list must always be
 * the one behind the current adapter. A tap either returns the chosen company to the caller as an
 * activity result, or clears stored credentials and opens the login screen for that company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.backend;
using TelleLio.Models.Models;
using Newtonsoft.Json;

namespace TelleLio.AndroidNS
{
	[Activity(Label = "Lannenix Client", Theme = "@style/MyAppTheme", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize, Exported = false)]
	public class BusinessCompaniesActivity : BaseActivity
	{
		/// <summary>
		/// Full, unfiltered list built once in OnCreate; every search filters from it rather than
		/// from the previous result.
		/// </summary>
		List<CompanyView> mCompanyViews = new List<CompanyView>();
		/// <summary>
		/// Mirrors whatever the adapter currently shows, so ItemClick positions line up with it.
		/// </summary>
		List<CompanyView> mSelectedCompaniesViews = new List<CompanyView>();
		List<CompanyDto> companies = new List<CompanyDto>();

		ListView lvCompanies;
		CompaniesAdapter companiesAdapter;
		string companiesJson;
		bool mHasLocation;
		bool isFromAddBusiness;
		EditText mSearchCompanies;

		/// <summary>
		/// Sets only the JSON and location extras; isFromAddBusiness is left absent and so reads as
		/// false in OnCreate.
		/// </summary>
		public static void OpenActivity(Context pCtx, string mCompaniesJson, bool mHasLocation)
		{
			var intent = new Intent(pCtx, typeof(BusinessCompaniesActivity));
			intent.PutExtra("mCompaniesJson", mCompaniesJson);
			intent.PutExtra("mHasLocation", mHasLocation);
			pCtx.StartActivity(intent);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RegisterSubclass(this);

			companiesJson = this.Intent.GetStringExtra("mCompaniesJson");
            // Location display defaults to on when the extra is missing.
            mHasLocation = this.Intent.GetBooleanExtra("mHasLocation", true);
            isFromAddBusiness = this.Intent.GetBooleanExtra("isFromAddBusiness", false);

			var theme = BookItApp.Theme;

			SetContentView(Resource.Layout.BusinessCompaniesLayout);
			ThemeHelper.SetCustomFont(FindViewById<ViewGroup>(Resource.Id.llBusinessCompaniesContainer), this);

            //Create Toolbar
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			toolbar.Title = "";

            var tvTitle = FindViewById<ThemeTextView>(Resource.Id.lbl_top_title);
			tvTitle.Type = LabelType.Subtitle;
			tvTitle.Text = "Companies";
            //End Create Toolbar

			ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

			View ivBack = (View)FindViewById<ImageView>(Resource.Id.iv_Back);
			ivBack.Clickable = true;
			ivBack.Enabled = true;
			ivBack.Click += (s, e) =>
			{
				Finish();
			};

            lvCompanies = FindViewById<ListView>(Resource.Id.lvCompanies);
			lvCompanies.ItemClick += LvCompanies_ItemClick;
			companies = JsonConvert.DeserializeObject<List<CompanyDto>>(companiesJson);

			foreach (CompanyDto c in companies)
			{
				mCompanyViews.Add(new CompanyView { Id = c.CompanyId, Name = c.CompanyName, Location = c.Address1, Distance = c.Distance, Country = c.Country});
			}
            
			// Both fields refer to the same list instance until the first search replaces this one
			// with a filtered copy.
			mSelectedCompaniesViews = mCompanyViews;
            companiesAdapter = new CompaniesAdapter(this, mCompanyViews, mHasLocation, "");
			lvCompanies.Adapter = companiesAdapter;

			mSearchCompanies = FindViewById<EditText>(Resource.Id.etSearch);
			mSearchCompanies.TextChanged += MSearchCompanies_TextChanged;
		}



		void MSearchCompanies_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Case-insensitive substring match on the name. For example, "gym" keeps "City Gym"
			// and "GYMNASIUM", and an empty search text keeps every company, which restores the
			// full list.
			mSelectedCompaniesViews = mCompanyViews.Where(x => x.Name.ToLower().Contains(mSearchCompanies.Text.ToLower())).ToList();
			companiesAdapter = new CompaniesAdapter(this, mSelectedCompaniesViews, mHasLocation, "");
			lvCompanies.Adapter = companiesAdapter;
		}

		void LvCompanies_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			var tapped = mSelectedCompaniesViews[e.Position];
			if (isFromAddBusiness)
			{
				Intent intent = new Intent();

				intent.PutExtra("data", JsonConvert.SerializeObject(tapped));
				SetResult(Result.Ok, intent);
                Finish();
				return;
			}

			// A positive CompanyId means credentials for some company are stored; they are removed
			// before signing in to the tapped one.
			if (BookItApp.Auth.CompanyId > 0)
			{
				BookItApp.Auth.DeleteCredentials(BookItApp.Auth.CompanyId, BookItApp.Auth.UserName);
			}
			// With a location, the login title combines name and location, so "Studio" and "Main
			// St" give "Studio (Main St)". Without a location, a null name becomes an empty title.
			if (!String.IsNullOrEmpty(tapped.Location))
			{
                LoginActivity.OpenActivity(this, tapped.Id, tapped.Name + " (" + tapped.Location + ")", tapped.Country);
			}
			else
			{
                LoginActivity.OpenActivity(this, tapped.Id, (tapped.Name ?? ""), tapped.Country);
			}
		}



	}
}
