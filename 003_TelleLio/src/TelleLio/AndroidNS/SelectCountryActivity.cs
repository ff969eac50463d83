/*
 * Lets the user pick a country from a JSON list passed in the "countries" extra and returns the
 * choice as JSON under "data" with Result.Ok. OnCreate deserializes the list and sorts it by name.
 * When "forCountryCodes" is set, it expands each country into one row per calling code. The
 * adapter draws each row as a name and a flag loaded from embedded resources. The click handler
 * indexes mItems by position, which works because the adapter is given that same list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Widget;
using Android.OS;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS;
using Android.Views;
using Android.App;
using TelleLio.Models.Models;
using BookItApp = TelleLio.AndroidNS.BookItApp;
using Android.Content;
using BookItCore;
using Newtonsoft.Json;
using AndroidX.AppCompat.Widget;
using Android.Graphics;
using SharedCore.Helpers;
using System.Reflection;
using SharedCore;

namespace TelleLio.AndroidNS
{
	[Activity (Label = "Lannenix Client", Theme = "@style/MyAppTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported=false)]
	public class SelectCountryActivity : TelleLio.AndroidNS.backend.BaseActivity
	{
		ListView mListView;
		SelectCountryAdapter mListAdapter;
		/// <summary>
		/// Stays null when no "countries" extra arrives, in which case no adapter or click handler
		/// is attached and the list shows nothing.
		/// </summary>
		List<BICountry> mItems;

		protected override void OnCreate(Bundle savedInstanceState)
		{

			base.OnCreate (savedInstanceState);

			RegisterSubclass (this);

			SetContentView (Resource.Layout.activity_selectList);

			AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
			toolbar.Visibility = Android.Views.ViewStates.Gone;

			mListView = FindViewById<ListView>(Resource.Id.listView);

			// Get our data
			string itemsString = Intent.Extras.GetString ("countries");
			bool forCountryCodes = Intent.Extras.GetBoolean ("forCountryCodes");
			if (!string.IsNullOrEmpty (itemsString)) {
				mItems = JsonConvert.DeserializeObject<List<BICountry>> (itemsString);
			}
			if (mItems != null) {
				// Sorting happens before the expansion, so all rows of one country stay together
				// in country-name order, and the prefixed names are not sorted again.
				mItems = mItems.OrderBy (x => x.Name).ToList();
				if (forCountryCodes) {
					List<BICountry> updatedItems = new List<BICountry> ();
					foreach (var item in mItems) {
						// A country with no calling codes produces no row in code mode. A country
						// with codes A and B produces the rows "A Name" and "B Name", each holding
						// only its own code.
						if (item.CallingCodes.Count > 0) {
							foreach (var callingCode in item.CallingCodes) {
								// Each pass works on its own copy of the BICountry, so every row
								// keeps a single code and a name with a single prefix.
								var tmpItem = JsonConvert.DeserializeObject<BICountry> (JsonConvert.SerializeObject (item));
								tmpItem.CallingCodes = new List<string> ();
								tmpItem.CallingCodes.Add (callingCode);
								tmpItem.Name = callingCode + " " + tmpItem.Name;
								updatedItems.Add (tmpItem);
							}
						}
					}
					mItems = updatedItems;
				}
				// The adapter holds the same list instance as mItems, so adapter positions and
				// mItems indexes match.
				mListAdapter = new SelectCountryAdapter (this, mItems);
				mListView.Adapter = mListAdapter;

				mListView.ItemClick += MListView_ItemClick;
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
		}

		private void MListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			e.View.ShowSelectedView (false);
			// The selected country goes back whole as JSON, including its single calling code when
			// rows were expanded.
			BICountry item = mItems [e.Position];
			Intent data = new Intent();
			data.PutExtra("data", JsonConvert.SerializeObject(item));
			SetResult (Result.Ok, data);
			Finish ();
		}
	}

	/// <summary>
	/// Reads rows from the list passed in by the activity and reports each row's position as its
	/// id.
	/// </summary>
	public class SelectCountryAdapter : BaseAdapter<BICountry> 
	{
		public List<BICountry> mItems;
		Activity mContext;

		public SelectCountryAdapter(Activity c, List<BICountry> pItems) : base()
		{
			mItems = pItems;
			mContext = c;
		}
		public override BICountry this[int position]
		{
			get { return mItems[position]; }
		}
		public override int Count
		{
			get { return mItems.Count; }
		}
		public override long GetItemId(int position)
		{
			return position;
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			BICountry item = mItems[position];

			View view = convertView;
			// A recycled row keeps the state of the row it last showed, so the title type,
			// description visibility and image are set again on every call.
			if (view == null) // no view to re-use, create new
				view = mContext.LayoutInflater.Inflate(Resource.Layout.selectListItem, null);

			ThemeTextView tvTitle = view.FindViewById<ThemeTextView> (Resource.Id.tvTitle);
			tvTitle.Type = LabelType.SubtitleText;
			ThemeTextView tvDescription = view.FindViewById<ThemeTextView> (Resource.Id.tvDescription);
			tvDescription.Visibility = ViewStates.Gone;
			ImageView ivImage = view.FindViewById<ImageView>(Resource.Id.ivImage);
			tvTitle.Text = item.Name;
			try {
				// The resource name is "Flags." plus the country code plus ".png". A null result
				// means no such flag exists, so the "_unknown" flag is loaded instead. Any
				// exception is caught so that the row still shows its name.
				byte[] data = ResourceLoader.GetEmbeddedResourceBytes(Assembly.GetAssembly(typeof(ResourceLoader)), (@"Flags." + item.Code + ".png"));
				if (data != null) {
					using (var stream = new MemoryStream(data)){
						var image = BitmapFactory.DecodeStream(stream);
						ivImage.SetImageBitmap(image);
					}
				} else {
					byte[] defaultIcon = ResourceLoader.GetEmbeddedResourceBytes(Assembly.GetAssembly(typeof(ResourceLoader)), (@"Flags._unknown.png"));
					if (defaultIcon != null) {
						using (var stream = new MemoryStream(defaultIcon)){
							var image = BitmapFactory.DecodeStream(stream);
							ivImage.SetImageBitmap(image);
						}
					}
				}
			}catch(Exception) {
			}

			return view;
		}
	}
}
