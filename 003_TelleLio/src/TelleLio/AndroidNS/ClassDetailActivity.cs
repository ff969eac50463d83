/*
 * Shows one scheduled occurrence of a class and lets the user book it, join its waiting list or
 * leave it. The class and schedule arrive as JSON intent extras, while an optional package to
 * redeem is handed over through the data cache and consumed once in OnCreate. OnCreate only wires
 * up the views, with all action buttons hidden. OnResume renders the page and runs
 * CheckAvailability, which picks one status message and the button to show. On each later resume
 * the class is fetched again on a worker thread and the page is redrawn on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.backend;
using TelleLio.Models.Helpers;
using TelleLio.Models.Models;
using BookItCore;
using Newtonsoft.Json;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helper;
using SharedCore.Helpers;
using SharedCore.WebServices;

namespace TelleLio.AndroidNS
{
	[Activity(Label = "Class Detail", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme = "@style/MyAppTheme", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize, Exported = false)]
	public class ClassDetailActivity : BaseActivity
	{
		ThemeTextView tvClassStatus;
        ThemeTextView tvSpotsLeft;
		LinearLayout llClassDetailContainer;

		LoadingButton btnBook;
		LoadingButton btnJoinWaitlist;
		LoadingButton btnLeaveWaitlist;

		View layout;
		ViewGroup mParentContainer;

        /// <summary>
        /// Current class and schedule: set from the extras in OnCreate and replaced after a server
        /// refresh in OnResume. CheckAvailability and every web call read both, so both must be
        /// non-null before OnResume runs.
        /// </summary>
        BIClass mClass;
        APPClassSchedule mSchedule;
		/// <summary>
		/// Package the booking should be paid from, or null; it is passed unchanged into the
		/// booking wizard bundle.
		/// </summary>
		APPUserPackages mRedeemFromPackage = null;

		/// <summary>
		/// False until the first OnResume, which renders from the intent data without a network
		/// call.
		/// </summary>
		bool mInitLoadDone;

		public static void OpenActivity(Context pCtx, BIClass pClass, APPClassSchedule pSched, APPUserPackages pRedeemPackage = null)
		{
            var intent = new Intent(pCtx, typeof(ClassDetailActivity));

            intent.PutExtra("class", JsonConvert.SerializeObject(pClass));
            intent.PutExtra("classSchedule", JsonConvert.SerializeObject(pSched));

            // The package travels through the cache, keyed by the signed-in user id, instead of
            // through the intent. OnCreate of the opened activity reads that entry and deletes it.
            if (pRedeemPackage != null)
            {
                DataHelper.SaveCachedData(pRedeemPackage, "wizardBundle_redeemFromPackage", BookItApp.Auth.UserId);
            }

			pCtx.StartActivity(intent);
		}

        void CheckIntent()
        {
            //check if the class was opened based on notification
            if (this.Intent.Extras != null)
            {
                string action = "";
                bool notificationFired = this.Intent.GetBooleanExtra(NotificationHandlerKeys.fireNotificationAction, false);
                if (notificationFired)
                {
                    action = this.Intent.GetStringExtra(NotificationHandlerKeys.fireNotificationAction);
                    var notificationData = JsonConvert.DeserializeObject<Dictionary<string, string>>(NotificationHandlerKeys.notificationData);
                }
            }
        }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RegisterSubclass(this);
            
			SetContentView(Resource.Layout.ClassDetailLayout);

			// Load class info
            string classStr = this.Intent.GetStringExtra("class");
            // SerializeObject on a null object produces the text "null", so that text is treated
            // like a missing extra and leaves the field null.
            if (!string.IsNullOrEmpty(classStr) && classStr != "null")
            {
                mClass = JsonConvert.DeserializeObject<BIClass>(classStr);
            }

			string apptStr = this.Intent.GetStringExtra("classSchedule");
            if (!string.IsNullOrEmpty(apptStr) && apptStr != "null")
            {
                mSchedule = JsonConvert.DeserializeObject<APPClassSchedule>(apptStr);
            }


			var proceedAhead = DataHelper.GetCachedData<APPUserPackages>("wizardBundle_redeemFromPackage", BookItApp.Auth.UserId);

			// Deleting the entry right after reading it means a later open without a package
			// cannot pick up this one.
			if(proceedAhead != null)
			{
				var pPkg = proceedAhead.Data;
				if(pPkg != null)
				{
					mRedeemFromPackage = pPkg;
				}
				DataHelper.DeleteCachedData("wizardBundle_redeemFromPackage", BookItApp.Auth.UserId);
			}

			ThemeHelper.ThemeSetting theme = BookItApp.Theme;

			//Create Toolbar
			Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			toolbar.Title = "";

			var tvTitle = FindViewById<ThemeTextView>(Resource.Id.lbl_top_title);
			tvTitle.Type = LabelType.Subtitle;
			// mClass must already be set from the class extra, because the title reads it
			// directly.
			tvTitle.Text = mClass.ClassName;
			//End Create Toolbar

			ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

			View ivBack = (View)FindViewById<ImageView>(Resource.Id.iv_Back);
			ivBack.Clickable = true;
			ivBack.Enabled = true;
			ivBack.Click += (s, e) =>
			{
				Finish();
			};

            // Other Views
            tvClassStatus = FindViewById<ThemeTextView>(Resource.Id.tv_class_status);
            tvSpotsLeft = FindViewById<ThemeTextView>(Resource.Id.tv_spots_left);
            llClassDetailContainer = FindViewById<LinearLayout>(Resource.Id.ll_class_detail_container);
			btnBook = FindViewById<LoadingButton>(Resource.Id.btn_book);
			btnJoinWaitlist = FindViewById<LoadingButton>(Resource.Id.btn_join_waitlist);
			btnLeaveWaitlist = FindViewById<LoadingButton>(Resource.Id.btn_leave_waitlist);

			// Configure Controls
			btnBook.IsPrimary = true;
			// All three action buttons start hidden; CheckAvailability decides which one, if any,
			// becomes visible.
			btnBook.Click += TryBookClass;
			btnBook.Visibility = ViewStates.Gone;
			btnBook.Text = AppLocalization.Labels.class_bookClass;

			btnJoinWaitlist.IsPrimary = true;
			btnJoinWaitlist.Click += JoinWaitingList;
			btnJoinWaitlist.Visibility = ViewStates.Gone;
			btnJoinWaitlist.Text = AppLocalization.Labels.class_joinWaitlistBtn;

			btnLeaveWaitlist.IsPrimary = true;
			btnLeaveWaitlist.Click += LeaveWaitingListBtn;
			btnLeaveWaitlist.Visibility = ViewStates.Gone;
			btnLeaveWaitlist.Text = AppLocalization.Labels.class_leaveWaitlistBtn;

            tvSpotsLeft.Text = AppLocalization.Labels.class_spotsLeft;
            tvClassStatus.Visibility = ViewStates.Gone;
            tvClassStatus.SetTextColor(Android.Graphics.Color.White);
        }

		protected override void OnResume()
		{
			base.OnResume();
            
			// Hidden until CheckAvailability sets its text and colour, so an old status is not
			// shown while the refresh is in flight.
			tvClassStatus.Visibility = ViewStates.Gone;

			if (!mInitLoadDone)
			{
				SetPage();
				CheckAvailability();
				mInitLoadDone = true;
			}
			else
			{
				// The network refresh runs off the UI thread; all view updates go back through
				// RunOnUiThread.
				ThreadPool.QueueUserWorkItem(async state =>
				{
                    BIClassReturn ret = null;
                    // A positive ClassScheduleMasterId identifies the schedule directly. Otherwise
                    // the schedule is looked up by location, staff, date and start time.
                    if(mSchedule.ClassScheduleMasterId > 0)
                    {
                        ret = await WebHandler.Instance.GetClass(BookItApp.Auth, mClass.ClassId, mSchedule.ClassScheduleMasterId);
                    } 
                    else 
                    {
                        ret = await WebHandler.Instance.GetClass(BookItApp.Auth, mClass.ClassId, mSchedule.LocationId, mSchedule.StaffId, mSchedule.Date.Date, mSchedule.StartTime);
                    }

					RunOnUiThread(() =>
					{
						// If the request fails or returns no classes, the existing mClass and
						// mSchedule are drawn again unchanged.
						if (ret != null && ret.Success && ret.Classes.Count > 0)
						{
							mClass = ret.Classes.First();
							if (mClass.Schedules.Count > 0)
							{
								// The refreshed class can carry many schedules, and the one kept
								// must match the current schedule's date, time of day, staff and
								// location. If none match, mSchedule stays as it was while mClass
								// is already the new object.
								BIClassSchedule cs = mClass.Schedules.Where(x => x.StartTime.Date == mSchedule.Date.Date && x.StartTime.TimeOfDay == mSchedule.StartTime && x.StaffId == mSchedule.StaffId && x.LocationId == mSchedule.LocationId).FirstOrDefault();
								if (cs != null)
								{
									mSchedule = new APPClassSchedule(mClass, cs);
								}
							}
						}

						SetPage();
						CheckAvailability();
					});
				});
			}
		}

		/// <summary>
		/// Clears the container, then inflates one class list item filled from mClass and
		/// mSchedule, with its view holder kept in the cell's Tag. Clearing first stops repeated
		/// calls from stacking cells.
		/// </summary>
		public void SetPage()
		{
			// Set class info
			llClassDetailContainer.RemoveAllViews();

			var cell = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.ClassListItemLayout, null);
			var classDetailViewItem = new ClassDetailView(cell);

            classDetailViewItem.SetContent(this, mClass, mSchedule, true, null);
			cell.Tag = classDetailViewItem;
			llClassDetailContainer.AddView(cell);
		}

		void LeaveWaitingListBtn(object sender, EventArgs e) {
			// Confirmation dialog: the first action (stay) does nothing, and the second sends the
			// leave request.
			this.Alert(AppLocalization.Labels.common_warning, AppLocalization.Messages.class_waitlist_leavePrompt, AppLocalization.Labels.class_waitlist_stayBtn, AppLocalization.Labels.class_waitlist_confirmLeaveBtn, () => {
				return;
			}, 
		  	() =>
			{
				// The spinner stays on until the UI-thread callback hides it, whatever the
				// outcome.
				btnLeaveWaitlist.ShowLoading ();

				ThreadPool.QueueUserWorkItem(async state =>
				{
                    BIClassReturn ret = null;
                    // Same addressing rule as the refresh: the master schedule id when it is
                    // positive, otherwise staff, location and date.
                    if(mSchedule.ClassScheduleMasterId > 0)
                    {
                        ret = await WebHandler.Instance.LeaveWaitingList(BookItApp.Auth, mSchedule.WaitingListId, mSchedule.ClassScheduleMasterId, mClass.ClassId);
                    }
                    else 
                    {
                        ret = await WebHandler.Instance.LeaveWaitingList(BookItApp.Auth, mSchedule.WaitingListId, mClass.ClassId, mSchedule.StaffId, mSchedule.LocationId, mSchedule.Date);
                    }

					RunOnUiThread(() =>
					{
						btnLeaveWaitlist.HideLoading();

						// Null means no response, shown as a connection error with the page left
						// open. A response with Success false shows the server's message instead.
						if (ret != null)
						{
							if (ret.Success)
							{
                                // Updates the local schedule cache to match the server, so cached
                                // schedule lists drop this waiting-list entry.
                                APPScheduleListItem wlItem = new APPScheduleListItem();
                                wlItem.SetWaitingListItemFor(mSchedule);
                                TelleLio.AndroidNS.Helpers.Data.RemoveScheduledItemFromCache(BookItApp.Auth, wlItem);
                                
                                // navigate user to class container page
								string msg = String.Format(AppLocalization.Messages.class_waitlist_leftWaitlistMsg, mClass.ClassName);
								this.Alert(AppLocalization.Messages.common_sorryToSeeYouGo, msg);
								// Closes the detail page once the leave has succeeded.
								Finish();
							}
							else
							{
								this.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
							}
						}
						else
						{
							this.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
						}
					});
				});
			});
		}

		void JoinWaitingList(object sender, EventArgs e)
		{
			btnJoinWaitlist.ShowLoading ();

			ThreadPool.QueueUserWorkItem (async state => {

                BIClassReturn ret = null;
                if(mSchedule.ClassScheduleMasterId > 0)
                {
                    ret = await WebHandler.Instance.JoinWaitingList(BookItApp.Auth, mSchedule.ClassScheduleMasterId, mClass.ClassId);
                }
                else 
                {
                    ret = await WebHandler.Instance.JoinWaitingList(BookItApp.Auth, mClass.ClassId, mSchedule.StaffId, mSchedule.LocationId, mSchedule.Date);
                }


                RunOnUiThread (() => {
                    btnJoinWaitlist.HideLoading();

                    if (ret != null)
                    {
                        // On success the entry is added to the local cache, the result screen
                        // opens, and this page finishes so it is removed from the back stack.
                        if (ret.Success) {
                            APPScheduleListItem wlItem = new APPScheduleListItem();
                            wlItem.SetWaitingListItemFor(mSchedule);
                            TelleLio.AndroidNS.Helpers.Data.AddScheduledItemToCache(BookItApp.Auth, wlItem);

                            // navigate user to result page
                            ResultActivity.OpenActivity(this, AppLocalization.Labels.class_onWaitlist, AppLocalization.Labels.class_onWaitlistDesc);
                            Finish();
                        } else {
                            // A server refusal passes Finish as the alert's callback, while a null
                            // response below leaves the page open so the user can try again.
                            this.Alert(AppLocalization.Labels.common_requestFailed, ret.Message, ()=>{ Finish(); } );
                        }
                    }
                    else
                    {
                        this.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                    }
                });
			});
		}


		private void TryBookClass(object sender, EventArgs e) {
			// Booking goes through AWHelper, which is handed BookClass as the action to run to
			// continue the booking.
			AWHelper.TryBookingClass(mClass, this, BookClass);
		}

		private void BookClass() {
			GoToPricingDetails (this, null);
		}

		/// <summary>
		/// Packs the class, the schedule, a new appointment item built from both, and the redeem
		/// package into a wizard bundle in the create-class-appointment state. BookClass calls this
		/// with a null sender.
		/// </summary>
		void GoToPricingDetails(object sender, EventArgs e) {
			btnBook.ShowLoading ();

			WizardBundle bundle = new WizardBundle();
			bundle.PreSelectedClass = mClass;
			bundle.PreSelectedClassSchedule = mSchedule;
			bundle.PreSelectedAppointment = new APPAppointmentItem(mClass, mSchedule);
			bundle.RedeemFromPackage = mRedeemFromPackage;
			bundle.State = AWStates.CreateClassApointment;

			AWHelper.OpenWizard (this, bundle);
			// The loading indicator is removed as soon as OpenWizard returns.
			btnBook.HideLoading ();
		}

        //Determine whether or not to show the Book button. If no spots are available, hide the Book button and display a message to the user. 
		public void CheckAvailability()
		{
			ThemeHelper.ThemeSetting theme = BookItApp.Theme;

			// Everything starts hidden, so each pass shows only what its own branch turns on.
			tvClassStatus.Visibility = ViewStates.Gone;
			btnBook.Visibility = ViewStates.Gone;
			btnLeaveWaitlist.Visibility = ViewStates.Gone;
			btnJoinWaitlist.Visibility = ViewStates.Gone;

            // Spots left is MaxParticipants minus NumberOfParticipants; for example, 20 and 17
            // give 3.
            string spotsLeftText = String.Format("{0} {1}", AppLocalization.Labels.class_spotsLeft, mClass.MaxParticipants - mSchedule.NumberOfParticipants); 
			tvSpotsLeft.Text = spotsLeftText;

            // Branch order sets precedence: cancelled, booked, conflicting, waitlisted with
            // booking allowed, waitlisted, unable to take the requested spots, open, full with a
            // waiting list, and full. A cancelled class that the user also booked shows only the
            // cancelled status.
            if (mSchedule.IsCancelled)
            {
                var msg = AppLocalization.Labels.class_classIsCancelled;
                tvClassStatus.SetBackgroundColor(theme.BGInfo);
                tvClassStatus.Text = msg;

                btnBook.Visibility = ViewStates.Visible;
                // The button stays visible but disabled, so the status explains why booking is not
                // possible.
                btnBook.DisableButton();
            }
			else if (mSchedule.IsBooked)
			{
                var msg = AppLocalization.Labels.class_alreadyBookedClass;
				tvClassStatus.SetBackgroundColor(theme.BGSuccess);
				tvClassStatus.Text = msg;

                btnBook.Visibility = ViewStates.Visible;
                btnBook.DisableButton();
			}
			else if (mSchedule.ConflictsWithUserAppointment)
			{
                var msg = AppLocalization.Labels.class_conflictsWithSchedule;
				tvClassStatus.SetBackgroundColor(theme.BGInfo);
				tvClassStatus.Text = msg;

                btnBook.Visibility = ViewStates.Visible;
                btnBook.DisableButton();
			}
            else if (mSchedule.IsOnWaitlist && mSchedule.CanBookFromWaitingList)
            {
                var msg = AppLocalization.Labels.class_onWaitlist;
                tvClassStatus.SetBackgroundColor(theme.BGInfo);
                tvClassStatus.Text = msg;
                btnBook.Text = AppLocalization.Labels.class_bookClass;

                btnBook.Visibility = ViewStates.Visible;
            }
			else if (mSchedule.IsOnWaitlist)
			{
				var msg = AppLocalization.Labels.class_onWaitlist;
				tvClassStatus.SetBackgroundColor(theme.BGInfo);
				tvClassStatus.Text = msg;

				btnLeaveWaitlist.Visibility = ViewStates.Visible;
			} 
            else if (!mSchedule.CanAccomodateRequestedSpots && !mSchedule.IsFull)
			{
                var msg = AppLocalization.Labels.class_spotsLeft + " " + mSchedule.SpotsAvailable;
                tvClassStatus.SetBackgroundColor(theme.BGError);
                tvClassStatus.Text = msg;
                btnBook.Visibility = ViewStates.Visible;
                btnBook.DisableButton();
			} 
			else if (!mSchedule.IsFull)
			{
                btnBook.Text = AppLocalization.Labels.class_bookClass;

                var msg = AppLocalization.Labels.class_classAvailable;

                // A multi-quantity class with more than one free spot shows the count through the
                // format label, for example 4. Otherwise the generic available label is used.
                if(mClass.IsMultiQtyService && mSchedule.SpotsAvailable > 1)
                {
                    msg = String.Format(AppLocalization.Labels.common_spots_available_fmt, mSchedule.SpotsAvailable);
                }

				tvClassStatus.SetBackgroundColor(theme.BGSuccess);
				tvClassStatus.Text = msg;

				btnBook.Visibility = ViewStates.Visible;
				btnJoinWaitlist.Visibility = ViewStates.Gone;
			}
			else if (mSchedule.IsWaitlistAllowed)
			{
                var msg = AppLocalization.Labels.class_classFull_joinWaitlist;
				tvClassStatus.SetBackgroundColor(theme.BGInfo);
				tvClassStatus.Text = msg;

				btnJoinWaitlist.Visibility = ViewStates.Visible;
			}
			else
			{
                var msg = AppLocalization.Labels.class_classFull_cannotBook;
				tvClassStatus.SetBackgroundColor(theme.BGInfo);
				tvClassStatus.Text = msg;

				btnJoinWaitlist.Visibility = ViewStates.Gone;
			}

			// Show class status text
			tvClassStatus.Visibility = ViewStates.Visible;

            // Redraws the class cell so that it reflects the same mSchedule the buttons were
            // chosen from.
            SetPage();

            tvSpotsLeft.Visibility = ViewStates.Gone;

			// The company-level setting overrides every branch above: with client booking off, no
			// action button is shown, only the status.
			if (!BookItApp.CurrentCompany.AllowClientBooking)
			{
				btnBook.Visibility = ViewStates.Gone;
				btnLeaveWaitlist.Visibility = ViewStates.Gone;
				btnJoinWaitlist.Visibility = ViewStates.Gone;
			}
		}
	}
}
