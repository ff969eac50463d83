/*
 * Presents the staff-choice step of a booking wizard. The fragment builds an AWStaffAdapter from
 * the controller's service employees, or from its consultation employees during an in-app
 * consultation. The adapter filters that list by store location, drops the signed-in user, may
 * prepend an "anyone" row (EmployeeId 0) and, for mobile bookings, keeps only mobile-capable staff
 * while recording each one's closest mobile location distance. A tap stores the chosen employee
 * and its distance, then advances the wizard. GetNextData later writes that choice, or a default
 * employee, into AWRequestItem. Staff data is refreshed and photos are fetched in the background,
 * after which the list is redrawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Plugin.Connectivity;
using Xamarin.Auth;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Wizard page whose selection state (mSelectedItem, mClosestMapDistance) is filled by taps and
    /// read by GetNextData.
    /// </summary>
    public class AWStaffFragment : AWFragment
	{
        /// <summary>
        /// Replaced by a new adapter each time SetAdapterData finds a usable employee list.
        /// </summary>
        AWStaffAdapter mAdapter;
        ListView lvStaff;
        private Android.App.Activity mActivity;
		private View layout;
		private ViewGroup mParentContainer;
        bool mInitLoadDone;

        /// <summary>
        /// Row tapped last, including the "anyone" placeholder; null until the user taps.
        /// </summary>
        BIEmployee mSelectedItem;
        /// <summary>
        /// Closest mobile location distance for mSelectedItem, or null when the row has no entry in
        /// the adapter's distance map.
        /// </summary>
        MapDistance mClosestMapDistance;

        /// <summary>
        /// Android needs a public parameterless constructor to recreate the fragment; this path
        /// leaves AWController unset and mActivity until OnCreate.
        /// </summary>
        public AWStaffFragment()
		{
		}

        /// <summary>
        /// The wizard activity serves both as the controller that holds service and request state
        /// and as the context for UI-thread calls.
        /// </summary>
        public AWStaffFragment(WizardActivity pInstanceActivity) : base(pInstanceActivity)
        {
			AWController = pInstanceActivity;
            mActivity = pInstanceActivity;
            WizardTitle = TelleLioCore.AppLocalization.CustomResource.TryStringForLabel("appt_chooseResource");
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Reassigned from the attached Activity so the RunOnUiThread calls still have an
            // activity when the parameterless constructor was used.
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // attachToRoot is false because the framework adds the returned view to the container
            // itself.
            layout = inflater.Inflate(Resource.Layout.thinlist, container, false);
			mParentContainer = container;
            return layout;
        }

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

            var servActivity = (AndroidX.AppCompat.App.AppCompatActivity)Activity;
            var theme = TelleLioApp.Theme;

            // lvStaff must be assigned before SetAdapterData, which sets its Adapter;
            // GetPrereqData also relies on it being non-null.
            lvStaff = view.FindViewById<ListView>(Resource.Id.lvThinList);
            lvStaff.ItemClick += ClickStaff;
            SetAdapterData();
		}

        private void ClickStaff(object sender, AdapterView.ItemClickEventArgs e)
        {
            e.View.ShowSelectedView();

            // Positions index the adapter's filtered list, so when the "anyone" row exists it is
            // position 0 and staff start at 1.
            var selectedItem = mAdapter.GetItemFromPosition(e.Position);
            mSelectedItem = selectedItem;

            mClosestMapDistance = null;
            if(mAdapter.mStaffClosestDistance != null)
            {
                if(mAdapter.mStaffClosestDistance.ContainsKey(selectedItem.EmployeeId))
                {
                    // If the tapped entry has no distance (for example "anyone"),
                    // mClosestMapDistance stays null.
                    mClosestMapDistance = mAdapter.mStaffClosestDistance[selectedItem.EmployeeId];
                }
            }

            AWController.GoNext();
        }

        /// <summary>
        /// Picks the employee list for the current wizard state and builds the adapter. A missing
        /// store location passes 0, which disables location filtering. Mobile bookings pass the
        /// distance map and mobile options so the adapter switches to its mobile filter.
        /// Consultations pass showAnyone false. If the chosen list is null, mAdapter keeps its
        /// previous value and employees stays empty.
        /// </summary>
        public void SetAdapterData()
        {
            if (AWController != null && AWController.mService != null)
            {
                List<BIEmployee> employees = new List<BIEmployee>();
                if (AWController.mState != AWStates.CreateInAppConsulation)
                {
                    if (AWController.mService.Employees != null)
                    {
                        employees = AWController.mService.Employees;
                        if (AWRequestItem.IsMobile)
                        {
                            var mobOptions = AWController.mService.MobileOptions;
                            mAdapter = new AWStaffAdapter(Activity, AWController.mService.Employees, AWController.mRequestItem.StoreLocation == null ? 0 : AWController.mRequestItem.StoreLocation.LocationId, true, AWRequestItem.ClosestMobileLocationDistances, mobOptions);
                        }
                        else
                        {
                            mAdapter = new AWStaffAdapter(Activity, AWController.mService.Employees, AWController.mRequestItem.StoreLocation == null ? 0 : AWController.mRequestItem.StoreLocation.LocationId, true, null, null);
                        }
                    }
                }
                else
                {
                    if (AWController.mService.ConsultationEmployees != null)
                    {
                        employees = AWController.mService.ConsultationEmployees;
                        mAdapter = new AWStaffAdapter(Activity, AWController.mService.ConsultationEmployees, AWController.mRequestItem.StoreLocation == null ? 0 : AWController.mRequestItem.StoreLocation.LocationId, false, null, null);
                    }
                }
                new ProgressDialog(mActivity);
                // Staff details are updated off the UI thread, and photo download is then started
                // from the UI thread. The callback notifies whatever adapter mAdapter holds at
                // that moment.
                ThreadPool.QueueUserWorkItem(async (s) =>
                {
                    var cs = await APPUserService.NewService();
                    await cs.UpdateCompanyStaff(employees, TelleLioApp.Auth, false);
                    mActivity.RunOnUiThread(() =>
                    {
                        TelleLio.AndroidNS.Helpers.StaticHelper.DownloadPhotos(mActivity, TelleLioApp.Auth, employees.Select(x => x.EmployeeId).ToList(), () =>
                        {
                            mAdapter.NotifyDataSetChanged();
                        });
                    });
                });
                // Runs without waiting for the background work, so the list appears at once and is
                // redrawn when photos arrive.
                lvStaff.Adapter = mAdapter;
                mAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Returns true only when the page is not in the controller's skip list and the service has
        /// more than one employee. In that case it also needs an in-app consultation, or
        /// HideStaffSelectionDuringBooking to be false. With zero or one employee it returns false.
        /// </summary>
        public override bool ShouldShowPage()
        {
            bool shouldSkip = false;

            if (AWController != null && AWController.mService != null)
            {
                if (!AWController.mSkipPages.Contains(typeof(AWStaffFragment)))
                {
                    if (AWController.mService.Employees != null && AWController.mService.Employees.Count > 1)
                    {
                        if (AWController.mState == AWStates.CreateInAppConsulation)
                        {
                            shouldSkip = true;
                        }
                        else
                        {
                            if (!AWController.mService.HideStaffSelectionDuringBooking)
                            {
                                shouldSkip = true;
                            }
                        }
                    }
                }
            }

            return shouldSkip;
        }// end func

        /// <summary>
        /// Nothing is awaited, so the returned task does not wait for the rebuild posted to the UI
        /// thread. The rebuild is skipped when the view has not been created yet.
        /// </summary>
        public override async Task GetPrereqData()
        {
            mActivity.RunOnUiThread(() =>
            {
                if (lvStaff != null)
                {
                    SetAdapterData();
                }
            });
        }

        /// <summary>
        /// Copies the staff choice into AWRequestItem before the wizard moves on. When staff
        /// selection is hidden outside consultations, the user could not tap, so a default is
        /// chosen.
        /// </summary>
        public override async Task GetNextData()
        {
            if (AWController.mService.HideStaffSelectionDuringBooking && AWController.mState != AWStates.CreateInAppConsulation)
            {
                // A hidden selection never counts as choosing a specific employee.
                AWRequestItem.SelectedSpecificEmployee = false;

                if (AWController.mService.Employees.Count == 1 && AWController.mService.Employees.First() != null)
                {
                    var firstEmpl = AWController.mService.Employees.First();
                    AWRequestItem.Staff = firstEmpl;
                    if (AWRequestItem.IsMobile && AWRequestItem.ClosestMobileLocationDistances != null && firstEmpl.EmployeeLocations.Any(z => AWRequestItem.ClosestMobileLocationDistances.Keys.Contains(z.LocationId)) && firstEmpl.CanDoMobile)
                    {
                        // mobile staff must work in one of the locations where mobile is offered and CanDoMobile indicates that they can do mobile appointnments
                        if (AWRequestItem.ClosestMobileLocationDistances != null && AWRequestItem.ClosestMobileLocationDistances.Count > 0)
                        {
                            // select the closest location if there are multiple mobile locations
                            if (firstEmpl.EmployeeId != 0)
                            {
                                // The Any check above guarantees at least one match, so First
                                // cannot fail. Example: distances {5: 12.0 km, 9: 3.5 km} and an
                                // employee at locations 5 and 9 gives the 3.5 km entry.
                                var distance = AWRequestItem.ClosestMobileLocationDistances.Where(x => firstEmpl.EmployeeLocations.Select(z => z.LocationId).Contains(x.Key)).OrderBy(o => o.Value.DistanceKM).Select(x => x.Value).First();
                                AWRequestItem.MobileLocationDistance = distance;
                            }
                        }
                    }
                }
                else
                {
                    // With zero or several employees the request gets a placeholder employee
                    // instead of a real one.
                    AWRequestItem.Staff = new BIEmployee()
                    {
                        CompanyId = 0
                    };
                }
            }
            else
            {
                // Runs when the page is shown, or when it was skipped but no staff has been set
                // yet.
                if (!AWController.mSkipPages.Contains(typeof(AWStaffFragment)) || AWRequestItem.Staff == null)
                {
                    if (AWController.mState != AWStates.CreateInAppConsulation)
                    {
                        if (AWController.mService.Employees != null)
                        {
                            if (mSelectedItem != null)
                            {
                                AWRequestItem.Staff = mSelectedItem;
                                // update distance information for selected staff member
                                if (AWRequestItem.IsMobile && AWRequestItem.ClosestMobileLocationDistances != null)
                                {
                                    // Overwrites any earlier distance, with null when the tapped
                                    // row had no distance, for example the "anyone" row.
                                    AWRequestItem.MobileLocationDistance = mClosestMapDistance;
                                }
                                // EmployeeId 0 marks the "anyone" row, so only a real employee
                                // counts as a specific choice.
                                if (mSelectedItem.EmployeeId == 0)
                                {
                                    AWRequestItem.SelectedSpecificEmployee = false;
                                }
                                else
                                {
                                    AWRequestItem.SelectedSpecificEmployee = true;
                                }
                            }
                            else
                            if (AWController.mService.Employees.Count > 0 && AWController.mService.Employees.First() != null)
                            {
                                // With no tap recorded, the first entry of the service's
                                // unfiltered Employees list becomes the default, not the adapter's
                                // first row.
                                AWRequestItem.SelectedSpecificEmployee = false;

                                var firstEmpl = AWController.mService.Employees.First();
                                AWRequestItem.Staff = firstEmpl;
                                if (AWRequestItem.IsMobile && AWRequestItem.ClosestMobileLocationDistances != null && firstEmpl.EmployeeLocations.Any(z => AWRequestItem.ClosestMobileLocationDistances.Keys.Contains(z.LocationId)) && firstEmpl.CanDoMobile)
                                {
                                    // mobile staff must work in one of the locations where mobile is offered and CanDoMobile indicates that they can do mobile appointnments
                                    if (AWRequestItem.ClosestMobileLocationDistances != null && AWRequestItem.ClosestMobileLocationDistances.Count > 0)
                                    {
                                        // select the closest location if there are multiple mobile locations
                                        if (firstEmpl.EmployeeId != 0)
                                        {
                                            var distance = AWRequestItem.ClosestMobileLocationDistances.Where(x => firstEmpl.EmployeeLocations.Select(z => z.LocationId).Contains(x.Key)).OrderBy(o => o.Value.DistanceKM).Select(x => x.Value).First();
                                            AWRequestItem.MobileLocationDistance = distance;
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        // Consultations store only the staff member and leave
                        // SelectedSpecificEmployee and the mobile distance unchanged.
                        if (AWController.mService.ConsultationEmployees != null)
                        {
                            if (mSelectedItem != null)
                            {
                                AWRequestItem.Staff = mSelectedItem;
                            }
                            else
                            if (AWController.mService.ConsultationEmployees.Count > 0 && AWController.mService.ConsultationEmployees.First() != null)
                            {
                                var firstEmpl = AWController.mService.ConsultationEmployees.First();
                                AWRequestItem.Staff = firstEmpl;
                            }
                        }
                    }
                }
            }

        }

    }

	/// <summary>
	/// List adapter whose constructor fixes the visible rows. GetView renders each row with photo,
	/// price, length, bio link and any mobile surcharge.
	/// </summary>
	public class AWStaffAdapter : BaseAdapter<BIEmployee>
	{
		/// <summary>
		/// Rows in display order; row position equals the index here.
		/// </summary>
		public List<BIEmployee> mItems;
        /// <summary>
        /// Mobile distances keyed by location id, or null outside mobile mode.
        /// </summary>
        public Dictionary<long, MapDistance> mLocationDistances;
        /// <summary>
        /// Closest mobile distance per EmployeeId; filled only in mobile mode and never holds the
        /// "anyone" row.
        /// </summary>
        public Dictionary<long, MapDistance> mStaffClosestDistance;

        /// <summary>
        /// Decoded photos per EmployeeId, so each photo is decoded once and reused across redraws.
        /// </summary>
        Dictionary<long, Android.Graphics.Bitmap> mProfileBitmaps;
		BIServiceMobileOptions mMobileOptions;
        /// <summary>
        /// Tracks the bio dialog so a second tap does not open another while one is showing.
        /// </summary>
        AlertView alertView;
		Activity mContext;

		public AWStaffAdapter(Activity pContext, List<BIEmployee> pItems, long pLocationId, bool showAnyone, Dictionary<long, MapDistance> pLocationDistances, BIServiceMobileOptions pMobileOpts)
		{
			mProfileBitmaps = new Dictionary<long, Android.Graphics.Bitmap>(); 
			mContext = pContext;

            mItems = pItems;
            alertView = new AlertView(mContext);
			mLocationDistances = pLocationDistances;
			mMobileOptions = pMobileOpts;
            mStaffClosestDistance = new Dictionary<long, MapDistance>();

            // Keeps only staff assigned to the booking's location; a location id of 0 or less
            // keeps everyone.
            if (pLocationId > 0)
            {
                mItems = pItems.Where(x => x.EmployeeLocations.Any(z => z.LocationId == pLocationId)).ToList();
            }
            else
            {
                // ToList makes a new list, so the Insert and filters below never change the
                // caller's list.
                mItems = pItems.ToList();
            }

            // The signed-in user, matched by EmployeeId against the auth UserId, is never offered
            // as a choice.
            if (mItems.Any(r => r.EmployeeId == TelleLioApp.Auth.UserId))
            {
                mItems = mItems.Where(r => r.EmployeeId != TelleLioApp.Auth.UserId).ToList();
            }

            // The "anyone" row appears only when at least two staff remain and showAnyone is set.
            if (mItems.Count > 1 && showAnyone)
            {
                mItems.Insert(0, new BIEmployee()
                {
                    FirstName = TelleLioCore.AppLocalization.CustomResource.TryStringForLabel("appt_anyResource"),
                    EmployeeId = 0
                });
            }
			
			// Mobile mode needs both the distance map and the mobile options.
			if(pLocationDistances != null && pMobileOpts != null)
			{
				List<BIEmployee> locStaffMobileItems = new List<BIEmployee>();
				// Iterates over a copy while building a new list that replaces mItems afterwards.
				foreach(BIEmployee employee in mItems.ToList())
				{
                    // Keeps mobile-capable staff who work at a location that has a distance entry,
                    // plus the "anyone" row.
                    if ((employee.EmployeeLocations.Any(z => pLocationDistances.Keys.Contains(z.LocationId)) && employee.CanDoMobile) || employee.EmployeeId == 0)
                    {

						locStaffMobileItems.Add(employee);

                        if (mLocationDistances != null && mLocationDistances.Count > 0)
                        {
                            if (employee.EmployeeId != 0)
                            {
                                // The filter above ensured a matching location, so First has an
                                // entry to return; the smallest DistanceKM wins.
                                var distance = mLocationDistances.Where(x => employee.EmployeeLocations.Select(z => z.LocationId).Contains(x.Key)).OrderBy(o => o.Value.DistanceKM).Select(x => x.Value).First();


                                if (!mStaffClosestDistance.ContainsKey(employee.EmployeeId))
                                {
                                    mStaffClosestDistance.Add(employee.EmployeeId, distance);
                                }
                            }
                        }
                    }
				}
				mItems = locStaffMobileItems;

                // Two rows or fewer leave at most one real employee, so "anyone" is dropped. For
                // example, "anyone" plus one staff member leaves just that staff member.
                if (mItems.Count <= 2)
                {
                    int anyIndex = mItems.FindIndex(x => x.EmployeeId == 0);
                    if(anyIndex != -1)
                    {
                        mItems.RemoveAt(anyIndex);
                    }
                }
			}
		}

		/// <summary>
		/// Decodes the photo, stores or replaces the cached bitmap for that employee, then asks the
		/// list to redraw.
		/// </summary>
		public void UpdatePhoto(long pEmployeeId, byte[] photo)
		{
			Android.Graphics.BitmapFactory.Options imgOptions = new Android.Graphics.BitmapFactory.Options();
			int size = 100;
			imgOptions.OutHeight = size;
			imgOptions.OutWidth = size;
			// InSampleSize makes the decoder subsample the image, giving a much smaller bitmap
			// than the original photo.
			imgOptions.InSampleSize = 10;
			Android.Graphics.Bitmap bitm = Android.Graphics.BitmapFactory.DecodeByteArray(photo, 0, photo.Length, imgOptions);

			if (mProfileBitmaps.ContainsKey(pEmployeeId))
			{
				mProfileBitmaps[pEmployeeId] = bitm;
			}
			else
			{
				mProfileBitmaps.Add(pEmployeeId, bitm);
			}

			NotifyDataSetChanged();
		}

		public List<BIEmployee> GetItems()
		{
			return mItems;
		}

		/// <summary>
		/// Throws when the position is outside mItems; callers pass list positions.
		/// </summary>
		public BIEmployee GetItemFromPosition(int pPosition)
		{
			return mItems[pPosition];
		}

		public override BIEmployee this[int position] { get { return mItems[position]; } }

		public override int Count
		{
			get
			{
				return mItems.Count;
			}
		}

		/// <summary>
		/// The "anyone" row reports id 0.
		/// </summary>
		public override long GetItemId(int position)
		{
			return mItems[position].EmployeeId;
		}

		/// <summary>
		/// Holds the row's child views; GetView stores it in the row's Tag.
		/// </summary>
		private class AWStaffViewHolder : Java.Lang.Object
		{
			public ThemeTextView tvName;
			public ThemeTextView tvPosition;
			public ImageView ivPhoto;
			public ThemeTextView tvStaffPrice;
			public ThemeTextView tvStaffTime;
			public ThemeTextView tvStaffBio;
			public RelativeLayout llItemDescContainer;
			public LinearLayout llReadMore;
		}

		/// <summary>
		/// Inflates a fresh row on every call instead of reusing convertView. Because of this, the
		/// bio Click handler below is attached to a new view each time and handlers do not pile up
		/// on recycled rows.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
			AWStaffViewHolder vh = new AWStaffViewHolder();
			convertView = inflater.Inflate(Resource.Layout.layout_employee_list_item, null);

			vh.tvName = convertView.FindViewById<ThemeTextView>(Resource.Id.tvEmployeeName);
			vh.tvPosition = convertView.FindViewById<ThemeTextView>(Resource.Id.tvEmployeePosition);
			vh.ivPhoto = convertView.FindViewById<ImageView>(Resource.Id.ivEmployeePhoto);
			vh.tvStaffPrice = convertView.FindViewById<ThemeTextView>(Resource.Id.tvStaffPrice);
			vh.tvStaffTime = convertView.FindViewById<ThemeTextView>(Resource.Id.tvStaffTime);
			vh.tvStaffBio = convertView.FindViewById<ThemeTextView>(Resource.Id.tvStaffBio);
            vh.tvStaffBio.Text = "View Bio";
            vh.tvStaffBio.SetTextColor(Android.Graphics.Color.Blue);
            // The bio link starts hidden and is shown only for employees with a bio.
            vh.tvStaffBio.Visibility = ViewStates.Gone;
            vh.llItemDescContainer = convertView.FindViewById<RelativeLayout>(Resource.Id.llItemDescContainer);

			convertView.Tag = vh;

			if (mItems.Count > position)
			{
				var item = mItems[position];

				vh.tvName.Type = LabelType.SubtitleText;
				vh.tvStaffPrice.Type = LabelType.SubtitleText;
				vh.tvName.Text = item.FirstName;
				vh.tvPosition.Text = item.Position;

                if (!string.IsNullOrEmpty(item.Bio))
                {
                    vh.tvStaffBio.Visibility = ViewStates.Visible;
                    // The close button clears IsOpened, which lets a later tap open the dialog
                    // again.
                    vh.tvStaffBio.Click += (sender, e) =>
                    {
                        if (!alertView.IsOpened)
                        {
                            alertView = new AlertView(mContext);
                            alertView.SetTitle("View " + item.FirstName + "'s Bio");
                            alertView.IsOpened = true;
                            List<AlertView.AlertButtonOption> btnList = new List<AlertView.AlertButtonOption>();
                            btnList.Add(new AlertView.AlertButtonOption(TelleLioCore.AppLocalization.Labels.common_close, AlertView.AlertButtonType.Default, () =>
                            {
                                alertView.IsOpened = false;
                            }));
                            alertView.SetButtons(btnList);
                            alertView.SetMessage(item.Bio);
                            alertView.Show();
                        }
                    };
                }
                else
                {
                    vh.tvStaffBio.Visibility = ViewStates.Gone;
                }

                // The description container is hidden when the position text is empty or
                // whitespace.
                vh.llItemDescContainer.Visibility = ViewStates.Visible;
                if (string.IsNullOrWhiteSpace(item.Position))
                {
                    vh.llItemDescContainer.Visibility = ViewStates.Gone;
                }

                if (TelleLioApp.AllStaff != null)
                {
                    if (TelleLioApp.AllStaff.Count > 0)
                    {
                        // A photo found in the app's staff list, matched by UserId, replaces the
                        // photo on the shared BIEmployee object itself.
                        var asUser = TelleLioApp.AllStaff.Where(x => x.UserId == item.EmployeeId).FirstOrDefault();
                        if (asUser != null)
                        {
                            item.Photo = asUser.Photo;
                        }
                    }
                }

                // Clears the image first so the placeholder or cached bitmap set below is the only
                // one shown.
                vh.ivPhoto.SetImageBitmap(null);
                if (item.Photo == null)
                {
                    vh.ivPhoto.SetImageDrawable(mContext.GetDrawable(Resource.Drawable.anonprofile));
                }
                else
                {
                    // The cache is keyed by EmployeeId, so a photo is decoded only the first time
                    // that employee's row is drawn.
                    if (!mProfileBitmaps.ContainsKey(item.EmployeeId))
                    {
                        UpdatePhoto(item.EmployeeId, item.Photo);
                        vh.ivPhoto.SetImageBitmap(mProfileBitmaps[item.EmployeeId]);
                    }
                    else
                    {
                        vh.ivPhoto.SetImageBitmap(mProfileBitmaps[item.EmployeeId]);
                    }
                }

				// Price and length start hidden and appear only for positive values.
				vh.tvStaffPrice.Visibility = ViewStates.Gone;
				vh.tvStaffTime.Visibility = ViewStates.Gone;
				if (item.ServicePrice > 0)
				{
					vh.tvStaffPrice.Visibility = ViewStates.Visible;
					vh.tvStaffPrice.Text = item.ServicePrice.GetCurrency();
				}
				if (item.ServiceLength > 0)
				{
					vh.tvStaffTime.Visibility = ViewStates.Visible;
					vh.tvStaffTime.Text = item.ServiceLength.GetTimeLength();
				}

				// Only staff in mStaffClosestDistance get a surcharge. That map is filled only
				// when mobile options were given, so mMobileOptions is set here.
				if (mStaffClosestDistance.ContainsKey(item.EmployeeId))
				{
					MapDistance locDistance = mStaffClosestDistance[item.EmployeeId];
					if (locDistance.DistanceKM > mMobileOptions.MobileFreeDistance)
					{
						decimal amount = 0;
						// Type "K" charges per unit beyond the free distance, with the distance
						// truncated to an integer. With a free distance of 10, 15.7 km and a price
						// of 2, the charge is (15 - 10) * 2 = 10. With 10.4 km the charge is 0 and
						// nothing is added. Any other type charges the flat price.
						if (mMobileOptions.MobileOutsideMaxType == "K")
						{
							amount = (mMobileOptions.MobileOutsideMaxPrice * (decimal)((int)locDistance.DistanceKM - mMobileOptions.MobileFreeDistance));
						}
						else
						{
							amount = mMobileOptions.MobileOutsideMaxPrice;
						}
						if (amount > 0)
						{
							string extraCost = string.Format(" + {0}", amount.GetCurrency());
							// Replaces the price text, but the view stays hidden when ServicePrice
							// is not positive, because only that check made it visible.
							vh.tvStaffPrice.Text = item.ServicePrice.GetCurrency() + extraCost;
						}
					}
				}

				// HidePrice hides the price even when a surcharge was added.
				if (item.HidePrice)
				{
					vh.tvStaffPrice.Visibility = ViewStates.Gone;
				}
			}

			return convertView;
		}
	}
}
