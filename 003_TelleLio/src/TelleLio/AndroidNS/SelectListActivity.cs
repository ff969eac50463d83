/*
 * A generic picker that lists SelectListItem entries passed as JSON in the "items" extra, with
 * optional instructions and a sender value. In single-select mode, tapping a row returns that item
 * at once. In multi-select mode, taps toggle items, and the Done button returns them all as a JSON
 * list. An item with Id 0 is exclusive: choosing it clears every other selection, and choosing any
 * other item drops it. Every result carries "data", plus "sender" and "object" when those are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.OS;
using TelleLio.AndroidNS;
using Android.Views;
using Android.App;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.domain;
using BookItApp = TelleLio.AndroidNS.BookItApp;
using Android.Content;
using TelleLio.AndroidNS.backend;
using BookItCore;
using AndroidX.AppCompat.Widget;
using Android.Graphics;
using Newtonsoft.Json;

namespace TelleLio.AndroidNS
{
	[Activity (Label = "Lannenix Client", Theme = "@style/MyAppTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported=false)]
	public class SelectListActivity : TelleLio.AndroidNS.backend.BaseActivity
	{
		ListView mListView;
		SelectListAdapter mListAdapter;
		object mSender;
		object mObject;
		List<SelectListItem> mItems;
		/// <summary>
		/// Null until the first tap in multi-select mode, so pressing Done before any tap finishes
		/// without setting a result.
		/// </summary>
		public List<SelectListItem> mMultiSelectItems;
		/// <summary>
		/// Kept in step with mMultiSelectItems: each entry is the adapter position of the item at
		/// the same index, and it is used to clear that row's highlight.
		/// </summary>
		public List<int> mMultiSelectPositions;
		bool mIsMultiSelect = false;

		protected override void OnCreate(Bundle savedInstanceState)
		{

			base.OnCreate (savedInstanceState);

			RegisterSubclass (this);

			SetContentView (Resource.Layout.activity_selectList);

			var theme = BookItApp.Theme;

			mListView = FindViewById<ListView>(Resource.Id.listView);
			ThemeTextView tvInstructions = FindViewById<ThemeTextView> (Resource.Id.tvInstructions);
			tvInstructions.Visibility = ViewStates.Gone;

			AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			toolbar.Title = "";
			ThemeTextView tvToolbarTitle = FindViewById<ThemeTextView> (Resource.Id.tvToolbarTitle);
			tvToolbarTitle.Type = LabelType.Subtitle;
			tvToolbarTitle.Text = "";
			TelleLio.AndroidNS.Helpers.ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

			// The back arrow finishes without calling SetResult.
			View btnBack = FindViewById<ImageView> (TelleLio.AndroidNS.Resource.Id.ivButtonDone);
			btnBack.Clickable = true;
			btnBack.Enabled = true;
			btnBack.Click += (s, e) => {
				Finish();
			};

			Button btnDone = FindViewById<Button> (Resource.Id.btnDone);
			btnDone.Text = BookItCore.AppLocalization.Labels.common_doneBtn.ToUpper();
			btnDone.Typeface = theme.SubtitleFont;
			btnDone.Click += (s, e) => {
				if(mMultiSelectItems != null){
					Intent newData = new Intent ();
					// The whole selection is sent as one JSON list under "data", in the order the
					// items were tapped.
					newData.PutExtra("data", JsonConvert.SerializeObject(mMultiSelectItems));
					if (mSender != null) {
						newData.PutExtra ("sender", JsonConvert.SerializeObject (mSender));
					}
					if (mObject != null) {
						newData.PutExtra ("object", JsonConvert.SerializeObject (mObject));
					}
					SetResult (Result.Ok, newData);
				}
				Finish();
			};

			// GetBoolean returns false for a missing key, so the picker defaults to single-select
			// with the Done button hidden.
			mIsMultiSelect = Intent.Extras.GetBoolean ("isMultiSelect");
			if(mIsMultiSelect)
				btnDone.Visibility = ViewStates.Visible;
			else
				btnDone.Visibility = ViewStates.Gone;
			
			// Get our data
			string itemsString = Intent.Extras.GetString ("items");
			string instructions = Intent.Extras.GetString ("instructions");
			string senderString = Intent.Extras.GetString ("sender");
			if (!string.IsNullOrEmpty (itemsString)) {
				mItems = JsonConvert.DeserializeObject<List<SelectListItem>> (itemsString);
			}
			if (!string.IsNullOrEmpty (instructions)) {
				tvInstructions.Visibility = ViewStates.Visible;
				tvInstructions.Text = instructions;
			}
			if (!string.IsNullOrEmpty (senderString)) {
				// The sender is parsed into a generic JSON object here and serialized again into
				// every result under "sender".
				mSender = JsonConvert.DeserializeObject<object> (senderString);
			}
			if (mItems != null) {
				mListAdapter = new SelectListAdapter (this, mItems);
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
			// The adapter shares mItems, so the tapped position maps straight to its item.
			SelectListItem item = mItems [e.Position];
			if(!mIsMultiSelect){
				e.View.ShowSelectedView (false);
				Intent data = new Intent();
				data.PutExtra("data", JsonConvert.SerializeObject(item));
				if (mSender != null) {
					data.PutExtra ("sender", JsonConvert.SerializeObject (mSender));
				}
				if (mObject != null) {
					data.PutExtra ("object", JsonConvert.SerializeObject (mObject));
				}
				SetResult (Result.Ok, data);
				Finish ();
			} else {
				if(mMultiSelectItems == null)
					mMultiSelectItems = new List<SelectListItem>();
				if(mMultiSelectPositions == null)
					mMultiSelectPositions = new List<int>();
				// An item already selected, matched by Id, is un-highlighted and removed from both
				// lists, which keeps the two lists aligned.
				if(mMultiSelectItems.FindIndex (x => x.Id == item.Id) > -1){
					e.View.RemoveSelectedView ();
					mMultiSelectItems.Remove (item);
					mMultiSelectPositions.Remove (e.Position);
				} else {
					// Id 0 clears all other selections. For example, with rows 2 and 5 selected,
					// tapping the Id 0 item at row 0 un-highlights rows 2 and 5 and leaves only
					// row 0 selected.
					if (item.Id == 0) {
						// The loop runs over a copy of the positions list, and the lists are
						// replaced afterwards.
						foreach (var position in mMultiSelectPositions.ToList ()) {
							// GetChildAt takes an index among visible child views, so the adapter
							// position is offset by the first visible position; rows off screen have no view.
							var child = mListView.GetChildAt (position - mListView.FirstVisiblePosition);
							if (child != null)
								child.RemoveSelectedView ();
						}
						mMultiSelectItems = new List<SelectListItem> ();
						mMultiSelectPositions = new List<int> ();
						e.View.ShowSelectedView (true);
						mMultiSelectItems.Add (item);
						mMultiSelectPositions.Add (e.Position);
					} else {
						// Choosing any other item first removes an existing Id 0 selection and its
						// highlight, then adds the new item.
						SelectListItem tmpNoItem = item;
						int tmpNoPosition = mMultiSelectItems.FindIndex (x => x.Id == 0);
						if (tmpNoPosition > -1) {
							tmpNoItem = mMultiSelectItems.Where (x => x.Id == 0).First ();
							mMultiSelectItems.Remove(tmpNoItem);
							// The index comes from mMultiSelectItems, whose entries line up with
							// mMultiSelectPositions; the stored position is offset as above.
							int noPosition = mMultiSelectPositions[tmpNoPosition];
							mMultiSelectPositions.RemoveAt(tmpNoPosition);
							mListView.GetChildAt (noPosition - mListView.FirstVisiblePosition)?.RemoveSelectedView ();
						}
						e.View.ShowSelectedView (true);
						mMultiSelectItems.Add (item);
						mMultiSelectPositions.Add (e.Position);
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws rows from the list shared with SelectListActivity and reports each row's position as
	/// its id. It does not draw selection highlights; the activity sets those on the row views
	/// directly.
	/// </summary>
	public class SelectListAdapter : BaseAdapter<SelectListItem> 
	{
		public List<SelectListItem> mItems;
		SelectListActivity mContext;

		public SelectListAdapter(SelectListActivity c, List<SelectListItem> pItems) : base()
		{
			mItems = pItems;
			mContext = c;
		}
		public override SelectListItem this[int position]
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
			SelectListItem item = mItems[position];

			View view = convertView;
			// A recycled view may still hold the previous row's colours and visibility, so each of
			// these is set on every call.
			if (view == null) // no view to re-use, create new
				view = mContext.LayoutInflater.Inflate(Resource.Layout.selectListItem, null);

			ThemeTextView tvTitle = view.FindViewById<ThemeTextView> (Resource.Id.tvTitle);
			tvTitle.Type = LabelType.SubtitleText;
			tvTitle.SetTextColor (Color.Black);
			ThemeTextView tvDescription = view.FindViewById<ThemeTextView> (Resource.Id.tvDescription);
			tvDescription.SetTextColor (Color.Black);
			ImageView ivImage = view.FindViewById<ImageView>(Resource.Id.ivImage);
			tvTitle.Text = item.Title;
			tvDescription.Text = item.Description;
			// Rows with an empty description collapse to the title alone.
			if (string.IsNullOrEmpty (item.Description)) {
				tvDescription.Visibility = ViewStates.Gone;
			} else {
				tvDescription.Visibility = ViewStates.Visible;
			}

			// The image view is optional in the row layout. It is only shown or hidden according
			// to whether the item has an image, and no image is loaded here.
			if (ivImage != null) {
				if (item.Image == null) {
					ivImage.Visibility = ViewStates.Gone;
				} else {
					ivImage.Visibility = ViewStates.Visible;
				}
			}

			return view;
		}
	}
}
