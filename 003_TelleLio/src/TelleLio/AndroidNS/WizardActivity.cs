/*
 * Runs a multi-page booking wizard in one Android activity. On creation it gathers launch options
 * from intent extras and from per-user cached "wizardBundle_*" entries, builds the appointment
 * request item, and loads the wizard pages off the UI thread through AWHelper into a ViewPager.
 * While the user moves through the pages, quotes are reserved, extended and released through
 * WebHandler. A one-second timer counts down to the quote's expiry and offers an extension when it
 * runs out. The request item, the current quote, the form list and the pager adapter's fragment
 * list are shared by most methods. Work done on thread-pool threads returns to the UI thread
 * through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;

using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.AndroidNS.Delegates;

using BookItCore.AppLocalization;

using Newtonsoft.Json;

using SharedCore.CustomControls;
using SharedCore.Enums;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.Helper;
using SharedCore.WebServices;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// Portrait only and not exported, so only this app can start it. AdjustResize lets the soft
	/// keyboard shrink the layout instead of covering the pages.
	/// </summary>
	[Activity(Label = "Wizard", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme = "@style/MyAppTheme", ScreenOrientation = ScreenOrientation.Portrait, Exported = false, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
	public class WizardActivity : BaseActivity
	{
		#region Instance Variables

		//Codes for Request Fields - API & Local
		public APPAppointmentItem mRequestItem;
		/// <summary>
		/// Chooses the close prompts, the reschedule flags on quote requests, and whether a
		/// reserved quote starts the booking timer. It defaults to CreateServiceAppointment when
		/// the launching intent has no "state" extra.
		/// </summary>
		public AWStates mState;
		/// <summary>
		/// Holds one entry per form URL of the current quote and is rebuilt by SetupQuoteForms
		/// after each successful reserve. An empty list counts as both valid and submitted.
		/// </summary>
		public List<FormValidationItem> mQuoteForms = new List<FormValidationItem>();
		public List<FormExtPageCS> mFormPageInstances = new List<FormExtPageCS>();
		private AWHelper mAWHelper;

		//Code for UI Pages
		private ViewPager mViewPager;
		/// <summary>
		/// Reads the fragment at the pager's current index and casts it to AWFragment. It can only
		/// be used after SetupViewPager has filled the adapter.
		/// </summary>
		public AWFragment mCurrentPage { get { return (AWFragment)mPageAdapter.GetItem(mViewPager.CurrentItem); } }
		private ThemeTextView tvBookingTimer;
		private LinearLayout llBookingTimer, llProgressContainer;
		private ProgressBar pbLoader;
		private MainPagerAdapter mPageAdapter;
		public BIQuote mCurrentQuote = null;
		/// <summary>
		/// Filled from the "skip" extra, which is a JSON list of types.
		/// </summary>
		public List<System.Type> mSkipPages = new List<System.Type>();

		public Dictionary<long, FrameLayout> mFormWebViewContainers;
		public long mCategoryId;
		public BIService mService;

		public BIService mPreSelectedService;
		public long mPreSelectedClassId;
		public BIClass mPreSelectedClass;
		public APPClassSchedule mPreSelectedClassSchedule;
		public List<APPService> mPreSelectedServicesList;
		public DateTime? mPreSelectedBookingDate;
		public long? mPreSelectedCouponId;
		public APPCompanyLocation mPreSelectedBookingLocation;
		public APPUserPackages mRedeemFromPackage;
		public long mBookFromConsultationId;

		// UI Component
		private ThemeTextView tvNavTitle;

		/// <summary>
		/// Restored by CheckExtras, either from the "multiServiceDelegate" JSON extra or from the
		/// cache. PreAssignRequestProperties copies the original request's location from it.
		/// </summary>
		public AddAppointmentServiceDelegate mAddMultiServiceDelegate;
		/// <summary>
		/// Restored only from the cache. Its OriginalRequest becomes mRequestItem.
		/// </summary>
		public RescheduleAppointmentDelegate mRescheduleApptDelegate;

		//Loading View
		ProgressDialog mProgressDialog;

		//Timer
		private System.Timers.Timer mBookingTimer;
		private readonly object mBookingTimerLock = new object();

		//Progress View
		public ProgressContainerView mProgressView;
		private ProgressContainerView tempProgress;
		#endregion

		#region LifeCycle

		/// <summary>
		/// Restores the wizard inputs from two sources: intent extras (plain values or JSON
		/// strings) and cache entries keyed by name and user id. Every cache entry that is read is
		/// deleted straight away, even when its Data is null, so a later launch cannot pick it up
		/// again. For most values the intent extra wins and the cache is only a fallback. For
		/// redeemFromPackage the cache wins. The order of steps matters: the reschedule delegate is
		/// read after the appointment, so it replaces whatever request item was restored before it.
		/// </summary>
		private void CheckExtras(Bundle savedInstanceState)
		{
			var state = Intent.GetIntExtra("state", (int)AWStates.CreateServiceAppointment);
			mState = (AWStates)state;

			var categoryId = Intent.GetLongExtra("categoryId", 0);
			mCategoryId = categoryId;
			var extraSkip = Intent.GetStringExtra("skip");
			// Skips both a missing extra and the text "null" (what a null object serializes to in
			// JSON), leaving the field at its default.
			if (!string.IsNullOrEmpty(extraSkip) && extraSkip != "null")
			{
				mSkipPages = JsonConvert.DeserializeObject<List<System.Type>>(extraSkip);
			}

			var cachedPss = DataHelper.GetCachedData<BIService>("wizardBundle_preSelectedService", TelleLioApp.Auth.UserId);
			if (cachedPss != null)
			{
				var data = cachedPss.Data;
				if (data != null)
				{
					mPreSelectedService = data;
				}
				// Deletes the entry even when Data was null, so an empty entry does not linger.
				DataHelper.DeleteCachedData("wizardBundle_preSelectedService", TelleLioApp.Auth.UserId);
			}

			var cachedPssl = DataHelper.GetCachedData<List<APPService>>("wizardBundle_servicesSelection", TelleLioApp.Auth.UserId);
			if (cachedPssl != null)
			{
				var data = cachedPssl.Data;
				if (data != null)
				{
					mPreSelectedServicesList = data;
				}
				DataHelper.DeleteCachedData("wizardBundle_servicesSelection", TelleLioApp.Auth.UserId);
			}

			var cachedPsc = DataHelper.GetCachedData<BIClass>("wizardBundle_preSelectedClass", TelleLioApp.Auth.UserId);
			if (cachedPsc != null)
			{
				var data = cachedPsc.Data;
				if (data != null)
				{
					mPreSelectedClass = data;
				}
				DataHelper.DeleteCachedData("wizardBundle_preSelectedClass", TelleLioApp.Auth.UserId);
			}

			var classSchedule = Intent.GetStringExtra("classSchedule");
			if (!string.IsNullOrEmpty(classSchedule) && classSchedule != "null")
			{
				mPreSelectedClassSchedule = JsonConvert.DeserializeObject<APPClassSchedule>(classSchedule);
			}

			// Reverses the usual priority: the cached package is used first, and the
			// "redeemFromPackage" extra is read only when there is no cache entry.
			var cachedRfp = DataHelper.GetCachedData<APPUserPackages>("wizardBundle_redeemFromPackage", TelleLioApp.Auth.UserId);
			if (cachedRfp != null)
			{
				var data = cachedRfp.Data;
				if (data != null)
				{
					mRedeemFromPackage = data;
				}
				DataHelper.DeleteCachedData("wizardBundle_redeemFromPackage", TelleLioApp.Auth.UserId);
			} else
			{
				var redeemFromPackage = Intent.GetStringExtra("redeemFromPackage");
				if (!string.IsNullOrEmpty(redeemFromPackage) && redeemFromPackage != "null")
				{
					mRedeemFromPackage = JsonConvert.DeserializeObject<APPUserPackages>(redeemFromPackage);
				}
			}

			// Uses the JSON extra first. The cached appointment is only read, and so only deleted,
			// when the extra is absent.
			var appointmentItem = Intent.GetStringExtra("appointment");
			if (!string.IsNullOrEmpty(appointmentItem) && appointmentItem != "null")
			{
				mRequestItem = JsonConvert.DeserializeObject<APPAppointmentItem>(appointmentItem);
			} else {
				var cachedAppointmentItem = DataHelper.GetCachedData<APPAppointmentItem>("wizardBundle_appointment", TelleLioApp.Auth.UserId);
				if (cachedAppointmentItem != null)
				{
					var data = cachedAppointmentItem.Data;
					if (data != null)
					{
						mRequestItem = data;
					}
					DataHelper.DeleteCachedData("wizardBundle_appointment", TelleLioApp.Auth.UserId);
				}
			}

			var location = Intent.GetStringExtra("location");
			if (!string.IsNullOrEmpty(location) && location != "null")
			{
				mPreSelectedBookingLocation = JsonConvert.DeserializeObject<APPCompanyLocation>(location);
			} else {
				var pssl = DataHelper.GetCachedData<APPCompanyLocation>("wizardBundle_location", TelleLioApp.Auth.UserId);
				if (pssl != null)
				{
					var data = pssl.Data;
					if (data != null)
					{
						mPreSelectedBookingLocation = data;
					}
					DataHelper.DeleteCachedData("wizardBundle_location", TelleLioApp.Auth.UserId);
				}
			}

			// Runs after the appointment restore on purpose. A cached reschedule delegate
			// overwrites mRequestItem with its OriginalRequest even when an appointment extra was
			// supplied.
			var cachedRescheduleDelegate = DataHelper.GetCachedData<RescheduleAppointmentDelegate>("wizardBundle_rescheduleDelegate", TelleLioApp.Auth.UserId);
			if (cachedRescheduleDelegate != null)
			{
				var data = cachedRescheduleDelegate.Data;
				if (data != null)
				{
					mRescheduleApptDelegate = data;
					mRequestItem = data.OriginalRequest;
				}
				DataHelper.DeleteCachedData("wizardBundle_rescheduleDelegate", TelleLioApp.Auth.UserId);
			}

			var multiServiceDelegate = Intent.GetStringExtra("multiServiceDelegate");
			if (!string.IsNullOrEmpty(multiServiceDelegate) && multiServiceDelegate != "null")
			{
				AddAppointmentServiceDelegate transform = JsonConvert.DeserializeObject<AddAppointmentServiceDelegate>(multiServiceDelegate);
				mAddMultiServiceDelegate = transform;
			} else {
				var ads = DataHelper.GetCachedData<AddAppointmentServiceDelegate>("wizardBundle_multiServiceDelegate", TelleLioApp.Auth.UserId);
				if (ads != null)
				{
					var data = ads.Data;
					if (data != null)
					{
						mAddMultiServiceDelegate = data;
					}
					DataHelper.DeleteCachedData("wizardBundle_multiServiceDelegate", TelleLioApp.Auth.UserId);
				}
			}

			// A value of 0 means no consultation. ReserveQuote only sends ServiceConsultId when
			// this is above 0.
			var fromConsultId = Intent.GetLongExtra("fromConsultId", 0);
			mBookFromConsultationId = fromConsultId;
			var preSelectedCouponId = Intent.GetLongExtra("preSelectedCouponId", 0);
			// Zero or negative ids leave mPreSelectedCouponId null, so "no coupon" stays distinct
			// from an id.
			if (preSelectedCouponId > 0)
			{
				mPreSelectedCouponId = preSelectedCouponId;
			}

			var preSelectedDate = Intent.GetStringExtra("preSelectedDate");
			if (!string.IsNullOrEmpty(preSelectedDate) && preSelectedDate != "null")
			{
				// The date arrives as a JSON-serialized DateTime, not as a plain string extra.
				mPreSelectedBookingDate = JsonConvert.DeserializeObject<DateTime>(preSelectedDate);
			}
		}

		/// <summary>
		/// The order of steps is fixed: the layout must exist before views are looked up,
		/// CheckExtras must fill the preselected fields before the request item is built, and
		/// PreAssignRequestProperties must run before SetupViewPager starts the pages that read the
		/// request.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RegisterSubclass(this);

			SetContentView(Resource.Layout.activity_wizard);
			CheckExtras(savedInstanceState);

			var theme = TelleLioApp.Theme;
			AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.navBar);
			SetSupportActionBar(toolbar);
			toolbar.Title = "";
			tvNavTitle = FindViewById<ThemeTextView>(Resource.Id.navTitle);
			tvNavTitle.Type = LabelType.Subtitle;
			tvNavTitle.Text = AppLocalization.Labels.appt_wizard_bookAppointment;

			ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

			var imgBtnClose = FindViewById<ImageView>(Resource.Id.imgBtnClose);
			imgBtnClose.Clickable = true;
			imgBtnClose.Enabled = true;
			imgBtnClose.Click += CloseWizard;

			tvBookingTimer = FindViewById<ThemeTextView>(Resource.Id.tvBookingTimer);
			tvBookingTimer.Type = LabelType.SubtitleText;
			llBookingTimer = FindViewById<LinearLayout>(Resource.Id.llBookingTimer);

			llProgressContainer = FindViewById<LinearLayout>(Resource.Id.llProgressContainer);
			pbLoader = FindViewById<ProgressBar>(Resource.Id.pbLoader);

			mViewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
			mPageAdapter = new MainPagerAdapter(SupportFragmentManager);
			mViewPager.AddOnPageChangeListener(new FragmentPageListener(mPageAdapter));
			mAWHelper = new AWHelper(this, mViewPager, mPageAdapter);

			// A restored appointment (from the extra, the cache or the reschedule delegate) is
			// kept as is. Otherwise a class selection takes precedence over a service selection:
			// with both present, the item built from the service is replaced by the one built from
			// the class and its schedule.
			if (mRequestItem == null)
			{
				mRequestItem = new APPAppointmentItem();

				if (mPreSelectedService != null)
				{
					mRequestItem = new APPAppointmentItem(mPreSelectedService);
				}

				if (mPreSelectedClass != null)
				{
					mRequestItem = new APPAppointmentItem(mPreSelectedClass, mPreSelectedClassSchedule);
				}
			}

			// Seeds mService from the preselected service only when nothing has set it yet.
			// PreAssignRequestProperties relies on it to match package locations.
			if (mPreSelectedService != null && mService == null)
			{
				mService = mPreSelectedService;
			}

			PreAssignRequestProperties();
			SetupViewPager();
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Checked on every resume, not just on creation, so a company that has disallowed
			// client booking blocks the wizard. Dismissing the alert closes the activity.
			if (TelleLioApp.CurrentCompany != null && !TelleLioApp.CurrentCompany.AllowClientBooking)
			{
				string promptStr = AppLocalization.Messages.cmpy_noBooking_prompt;
				if (mState == AWStates.CreateClassApointment)
				{
					promptStr = AppLocalization.Messages.cmpy_noBooking_class_prompt;
				}

				this.Alert(AppLocalization.Labels.common_sorry, promptStr, () => {
					Finish();
				});
			}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
        #endregion

        #region UI Owns Code
        /// <summary>
        /// Picks the title and message of the confirmation from mState. Any state not listed leaves
        /// both strings empty. Confirming closes the activity first and then releases the quote on
        /// a thread-pool thread. The returned task is discarded, not awaited.
        /// </summary>
        private void CloseWizard(object sender, EventArgs e)
		{
			var promptHeader = "";
			var promptMessage = "";
			switch (mState)
			{
				case AWStates.CreateServiceAppointment:
					promptHeader = AppLocalization.Labels.appt_closeBooking;
					promptMessage = AppLocalization.Messages.appt_closeBooking_prompt;
					break;
				case AWStates.CreateAddServiceAppointment:
					promptHeader = AppLocalization.Labels.appt_closeAddService;
					promptMessage = AppLocalization.Messages.appt_closeAddService_prompt;
					break;
				case AWStates.RescheduleServiceAppointment:
					promptHeader = AppLocalization.Labels.appt_closeRescheduling;
					promptMessage = AppLocalization.Messages.appt_closeRescheduling_prompt;
					break;
				case AWStates.CreateClassApointment:
					promptHeader = AppLocalization.Labels.class_closeBooking;
					promptMessage = AppLocalization.Messages.class_closeBooking_prompt;
					break;
				case AWStates.CreateInStoreConsultationAppointment:
					promptHeader = AppLocalization.Labels.appt_bookingConsultation;
					promptMessage = AppLocalization.Messages.appt_bookingConsultation_prompt;
					break;
				case AWStates.CreateInAppConsulation:
					promptHeader = AppLocalization.Labels.consult_closeConsultationRequest;
					promptMessage = AppLocalization.Messages.consult_closeConsultationRequest_prompt;
					break;
			}

			this.AlertPrompt(promptHeader, promptMessage, delegate {
				Finish();
				ThreadPool.QueueUserWorkItem(async delegate
				{
					_ = ReleaseQuote(pRemoveTimer: true);
				});
			});
		}

		#endregion

		#region Loading
		/// <summary>
		/// Keeps the dialog returned by StaticHelper.GetLoadingDialog in mProgressDialog so that
		/// HideLoading can dismiss it.
		/// </summary>
		public void ShowLoading()
		{
			mProgressDialog = new ProgressDialog(this);
			mProgressDialog = StaticHelper.GetLoadingDialog(this);
		}

		public void HideLoading()
		{
			if (mProgressDialog != null)
			{
				mProgressDialog.Dismiss();
			}
		}

		#endregion

		#region Wizard Program

		/// <summary>
		/// Fills the request's location before the pages load. In add-service mode the original
		/// appointment's mobile address or store location is copied. When redeeming a package, the
		/// service's location with the package's LocationId is used, or a bare location made from
		/// the package's id and name if the service has none. A preselected booking location then
		/// overrides either result. For example, a package at location 12 plus a preselected
		/// location 30 ends with location 30.
		/// </summary>
		public void PreAssignRequestProperties()
		{
			if (mState == AWStates.CreateAddServiceAppointment && mAddMultiServiceDelegate != null)
			{
				if (mAddMultiServiceDelegate.OriginalRequestIsMobile)
				{
					mRequestItem.StoreLocation = null;
					mRequestItem.IsMobile = true;
					mRequestItem.MobileAddress = mAddMultiServiceDelegate.OriginalRequestMobileAddress;
				} else {
					mRequestItem.StoreLocation = mAddMultiServiceDelegate.OriginalRequestStoreLocation;
				}
			}
			else if (mService != null && mRedeemFromPackage != null)
			{
				mRequestItem.IsMobile = false;
				// Assumes mService.Locations is not null. FirstOrDefault gives null when no
				// location matches, which leads to the fallback below.
				BICompanyLocation matchedLocation = mService.Locations.Where(x => x.LocationId == mRedeemFromPackage.LocationId).FirstOrDefault();
				if (matchedLocation != null)
				{
					mRequestItem.StoreLocation = matchedLocation;
				}
				else
				{
					mRequestItem.StoreLocation = new BICompanyLocation()
					{
						LocationId = mRedeemFromPackage.LocationId,
						LocationName = mRedeemFromPackage.LocationName
					};
				}
			}

			if (mPreSelectedBookingLocation != null)
			{
				mRequestItem.StoreLocation = new BICompanyLocation()
				{
					LocationId = mPreSelectedBookingLocation.LocationId,
					LocationName = mPreSelectedBookingLocation.LocationName
				};
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread because page prerequisites are awaited. It assumes
		/// GetInitPages returns at least one page, since First throws on an empty list. When the
		/// first page should not be shown, hidden pages are loaded (prerequisite and next data) and
		/// dropped from the front until a visible page is found. For example, with [A hidden, B
		/// hidden, C, D], A and B are removed and C becomes the first page. The loop walks a copy,
		/// so removing from pages does not break the enumeration.
		/// </summary>
		public void SetupViewPager()
		{
			ThreadPool.QueueUserWorkItem(async delegate
			{
				if (mAWHelper != null && mPageAdapter != null && mViewPager != null)
				{
					List<AWFragment> pages = mAWHelper.GetInitPages();
					if (pages.First().ShouldShowPage())
					{
						await pages.First().GetPrereqData();
						pages.First().OnResumeFragment();
					} else
					{
						foreach (AWFragment page in pages.ToList())
						{
							if (page.ShouldShowPage())
							{
								await page.GetPrereqData();
								page.OnResumeFragment();
								break;
							} else
							{
								await page.GetPrereqData();
								await page.GetNextData();
								pages.RemoveAt(0);
							}
						}
					}

					foreach (AWFragment pg in pages)
					{
						// Only the remaining pages are added to the adapter, so skipped leading
						// pages never appear in the pager.
						mPageAdapter.AddFragment(pg, pg.Tag);
					}
					RunOnUiThread(delegate
					{
						// Setting the offscreen limit to the page count keeps every page fragment
						// alive, so the data each page has loaded survives paging back and forth.
						mViewPager.OffscreenPageLimit = pages.Count;
						mViewPager.Adapter = mPageAdapter;

						var firstPage = (AWFragment)mPageAdapter.mFragmentList.First();
						tvNavTitle.Text = firstPage.WizardTitle;
						firstPage.OnResumeFragment();
					});
				}
			});
		}

		/// <summary>
		/// TriggerDelegates runs first because, in add-service mode on the last page, it returns
		/// the result and finishes the activity before any further processing. ProcessNext runs off
		/// the UI thread. Once it completes, mCurrentPage reflects the page it moved to, so the
		/// title and spinner are updated afterwards on the UI thread.
		/// </summary>
		public void GoNext()
		{
			TriggerDelegates();
			ShowLoadingPB();
			ThreadPool.QueueUserWorkItem(async delegate
			{
				if (mAWHelper != null && tvNavTitle != null)
				{
					await mAWHelper.ProcessNext(mCurrentPage);
					RunOnUiThread(delegate
					{
						tvNavTitle.Text = mCurrentPage.WizardTitle;
						HideLoadingPB();
					});
				}
			});
		}

		/// <summary>
		/// Handles back in this order: pop any fragment pushed on the back stack; at the first
		/// pager page, close the wizard and release the quote together with its timer; otherwise
		/// let AWHelper step back a page and then refresh the title.
		/// </summary>
		public void GoBack()
		{
			AndroidX.Fragment.App.FragmentManager manager = SupportFragmentManager;
			int backstackEntryCount = manager.BackStackEntryCount;
			if (backstackEntryCount > 0)
			{
				manager.PopBackStack();
			} else
			{
				if (mViewPager.CurrentItem == 0)
				{
					Finish();
					ThreadPool.QueueUserWorkItem(async delegate
					{
						await ReleaseQuote(pRemoveTimer: true);
					});
				} else
				{
					ThreadPool.QueueUserWorkItem(async delegate
					{
						if (mAWHelper != null && tvNavTitle != null)
						{
							await mAWHelper.ProcessBack(mCurrentPage);
							RunOnUiThread(delegate
							{
								tvNavTitle.Text = mCurrentPage.WizardTitle;
							});
						}
					});
				}
			}
		}

		public void ShowLoadingPB()
		{
			pbLoader.Visibility = ViewStates.Visible;
		}

		public void HideLoadingPB()
		{
			pbLoader.Visibility = ViewStates.Gone;
		}
		#endregion

		#region Quote Method
		/// <summary>
		/// Reuses the current quote's id and reference when one exists, so the request points at
		/// the same quote rather than starting from an empty id. It returns true only when the
		/// server reports Success. Class bookings never start the timer and fail silently. Other
		/// bookings start the countdown on success. An expired quote ends the timer and offers an
		/// extension. Any other failure, including a null response, alerts the user and then runs
		/// pFailedReserveCallback or, without one, returns to the availability page.
		/// </summary>
		public async Task<bool> ReserveQuote(APPAppointmentItem pQuotable, bool useApptItemForRedeemables = true, long? pRedeemedCouponId = null, long? pRedeemedPackageId = null, long? pRedeemedPurchasedPackageId = null, Action pFailedReserveCallback = null)
		{
			bool success = false;
			long quoteId = 0;
			string quoteGuid = "";
			if (mCurrentQuote != null)
			{
				quoteId = mCurrentQuote.QuoteId;
				quoteGuid = mCurrentQuote.QuoteRef.ToString();
			}

			QuoteRequest quoteRequest = await pQuotable.CreateQuoteRequest("YOUR_GOOGLE_MAPS_API_KEY", quoteId, quoteGuid);
			// With useApptItemForRedeemables false, the caller's package, purchase and coupon ids
			// replace whatever the item put in the request, and null arguments clear them.
			if (!useApptItemForRedeemables)
			{
				quoteRequest.PackageId = pRedeemedPackageId;
				quoteRequest.PackagePurchaseId = pRedeemedPurchasedPackageId;
				quoteRequest.CouponId = pRedeemedCouponId;
			}

			if (mBookFromConsultationId > 0)
			{
				quoteRequest.ServiceConsultId = mBookFromConsultationId;
			}

			// Marks the request as a reschedule of the item's existing appointment, using the
			// item's AppointmentId.
			if (mState == AWStates.RescheduleServiceAppointment)
			{
				quoteRequest.ForReschedule = true;
				quoteRequest.RescheduleAppointmentId = pQuotable.AppointmentId;
			}

			var ret = await WebHandler.Instance.ReserveQuote(TelleLioApp.Auth, quoteRequest);
			if (ret != null)
			{
				if (mState == AWStates.CreateClassApointment)
				{
					if (ret.Success)
					{
						success = true;
						var quote = ret.Quote;
						// The quote item is applied to the booking item before mCurrentQuote is
						// replaced.
						ApplyQuoteToItem(quote, pQuotable);
						mCurrentQuote = quote;

						SetupQuoteForms(quote);
					}
				} else
				{
					if (ret.Success)
					{
						success = true;
						var quote = ret.Quote;
						ApplyQuoteToItem(quote, pQuotable);
						mCurrentQuote = quote;


						SetupQuoteForms(quote);
						RunOnUiThread(delegate
						{
							StartBookingTimer(quote.ExpiresOn);
						});

					} else
					{
						if (ret.IsExpired)
						{
							RunOnUiThread(delegate
							{
								EndBookingTime();
								TryExtendQuote();
							});
						} else
						{
							RunOnUiThread(delegate
							{
								this.Alert(AppLocalization.Labels.common_unavailable, ret.Message, () =>
								{
									if (pFailedReserveCallback != null)
									{
										pFailedReserveCallback.Invoke();
									} else {
										GoBackToAvailabilitiesPage();
									}
								});
							}); 
						}
					}
				}
			} else
			{
				if (mState != AWStates.CreateClassApointment)
				{
					RunOnUiThread(delegate
					{
						this.Alert(AppLocalization.Labels.common_unavailable, AppLocalization.Messages.common_pleaseTryAgainLater, () =>
						{
							if (pFailedReserveCallback != null)
							{
								pFailedReserveCallback.Invoke();
							} else {
								GoBackToAvailabilitiesPage();
							}
						});
					}); 
				}
			}

			return success;
		}

		/// <summary>
		/// Rebuilds mQuoteForms with one entry per form URL of the quote, indexed by position. An
		/// entry keeps the PageInstance of a previous entry with the same URL, so form pages
		/// already loaded survive a re-quote. A null or empty FormUrls list leaves mQuoteForms
		/// empty.
		/// </summary>
		public void SetupQuoteForms(BIQuote pQuote)
		{
			List<FormValidationItem> pendingFormValidationItems = new List<FormValidationItem>();
			if (pQuote.FormUrls != null && pQuote.FormUrls.Count > 0)
			{
				for (int i = 0; i < pQuote.FormUrls.Count; i++)
				{
					FormExtPageCS pageInstance = null;
					if (mQuoteForms != null)
					{
						// The stored FormUrl already carries the "&type=2" suffix added below, so
						// the same suffix is appended to the quote URL before comparing.
						var aItem = mQuoteForms.Where(r => r.FormUrl == pQuote.FormUrls[i] + "&type=2").FirstOrDefault();
						if (aItem != null)
						{
							pageInstance = aItem.PageInstance;
						}
					}

					pendingFormValidationItems.Add(new FormValidationItem() { 
						Index = i, 
						FormUrl = pQuote.FormUrls[i] + "&type=2",
						PageInstance = pageInstance
					});
				}
			}
			mQuoteForms = pendingFormValidationItems;
		}

		/// <summary>
		/// Returns true when there are no forms. Otherwise it returns true only if every form is
		/// valid. For example, three forms with one invalid give false.
		/// </summary>
		public bool CheckIfFormsValid()
		{
			bool valid = true;
			if (mQuoteForms != null && mQuoteForms.Count > 0)
			{
				valid = false;
				valid = !mQuoteForms.Any(r => !r.IsValid);
			}
			return valid;
		}


		/// <summary>
		/// Works the same way as CheckIfFormsValid but on IsSubmitted: no forms gives true, and a
		/// single unsubmitted form gives false.
		/// </summary>
		public bool CheckIfFormsSubmitted()
		{
			bool valid = true;
			if (mQuoteForms != null && mQuoteForms.Count > 0)
			{
				valid = false;
				valid = !mQuoteForms.Any(r => !r.IsSubmitted);
			}
			return valid;
		}

		/// <summary>
		/// Looks up the page whose Identifier is "AWDateTime" and closes the wizard when there is
		/// none. When that page should be shown, its return data is loaded, the pager moves to it
		/// unless it is already current, and its availabilities are refreshed. The selected date is
		/// read before the refresh so that its times can be set again afterwards. If the page
		/// should not be shown, nothing happens.
		/// </summary>
		private async void GoBackToAvailabilitiesPage()
		{
			int fragmentIndex = mPageAdapter.mFragmentList.FindIndex(x => (x as AWFragment).Identifier == "AWDateTime");
			if (fragmentIndex > -1)
			{
				AWFragment prevPage = (AWFragment)mPageAdapter.mFragmentList[fragmentIndex];
				if (prevPage.ShouldShowPage())
				{
					await prevPage.GetBackToPageData();
					if (mCurrentPage.Identifier == "AWDateTime")
					{
                        // The as-cast yields null if the page with this identifier is not an
                        // AWDateTimeFragment. The code expects the identifier and the type to
                        // match.
                        AWDateTimeFragment dtObj = prevPage as AWDateTimeFragment;
                        DateTime? selectedDate = dtObj.mSelectedDate;
                        dtObj.RefreshAvailabilities();

						// If the date fits within the Final available dates after adjustment, set the time.. else it will be null and prompts
						if (selectedDate != null)
						{
							dtObj.SetTimes(selectedDate.Value);
						}
					} else
					{
						mViewPager.SetCurrentItem(fragmentIndex, true);
						AWDateTimeFragment dtObj = prevPage as AWDateTimeFragment;
						DateTime? selectedDate = dtObj.mSelectedDate;
						dtObj.RefreshAvailabilities();

						// If the date fits within the Final available dates after adjustment, set the time.. else it will be null and prompts
						if (selectedDate != null)
						{
							dtObj.SetTimes(selectedDate.Value);
						}
					}
				}
			} else {
				Finish();
			}
		}

		/// <summary>
		/// Chooses the quote item for a booking item in priority order: the item's own QuoteItemId
		/// if the quote still contains it; else the last quote item with the same service, date,
		/// start time and employee; else the last item not used by another booking on the review
		/// page; else the item with the latest AddedOn. When the quote has no items, the booking
		/// item is left unchanged.
		/// </summary>
		private void ApplyQuoteToItem(BIQuote pQuote, APPAppointmentItem pQuotable)
		{
			// Get the quote item assigned to the appointment item.
			BIQuoteItem newQuoteItem = null;
			var otherQuoteItemIds = new List<long>();
			int reviewFragmentPageIndex = mPageAdapter.mFragmentList.FindIndex(x => (x as AWFragment).Identifier == "AWReview");

			if (reviewFragmentPageIndex > -1)
			{
				AppointmentDetailFragment reviewPage = (AWFragment)mPageAdapter.mFragmentList[reviewFragmentPageIndex] as AppointmentDetailFragment;
				// An appointment counts as "other" only when both its service and its start time
				// differ. For example, for service 5 at 10:00, the appointments (5, 11:00) and (7,
				// 10:00) are excluded, while (7, 12:00) is included.
				otherQuoteItemIds = reviewPage.mAppointments.Where(x => x.ServiceId != pQuotable.ServiceId && x.TimeFrom != pQuotable.TimeFrom).Select(x => x.QuoteItemId).ToList();
			}

			if (pQuotable.QuoteItemId > 0 && pQuote.Items.Any(x => x.ItemId == pQuotable.QuoteItemId))
			{
				newQuoteItem = pQuote.Items.Where(x => x.ItemId == pQuotable.QuoteItemId).FirstOrDefault();
			} else {
				// If not, maybe it was removed because of an error. Then we get the last added quote with the same service selection.
				try
				{
					newQuoteItem = pQuote.Items.Where(x => {
						// Cannot tell if this item was the original booking item of the user
						// If it has multiple matching booking service, date, time, and employee selections. All we can confirm is this is the booking item they select when they re-used the same parameters
						if (x.ServiceId == pQuotable.ServiceId &&
							x.RequestedDate.Date == pQuotable.AppointmentDate && x.RequestedDate.TimeOfDay == pQuotable.TimeFrom &&
							x.EmployeeId == pQuotable.Staff?.EmployeeId)
						{
							return true;
						}
						return false;
					}).LastOrDefault();
				} catch (Exception)
				{
				}

				// Worst case, get anything that is not used in another booking item. This could have originally been the booking item or another booking item with the same service selection.
				if (newQuoteItem == null)
				{
					newQuoteItem = pQuote.Items.Where(x => !otherQuoteItemIds.Contains(x.ItemId)).LastOrDefault();
				}
			}

			if (newQuoteItem != null)
			{
				pQuotable.ApplyQuoteItem(newQuoteItem);
			} else {
				if (pQuote.Items.Count > 0)
				{
					// Reached only when the "not used elsewhere" filter leaves nothing, for
					// example when every quote item belongs to another booking. The newest item by
					// AddedOn is used then.
					pQuotable.ApplyQuoteItem(pQuote.Items.OrderByDescending(x => x.AddedOn).FirstOrDefault());
				}
			}
		}

		/// <summary>
		/// Resets the bar's colours, shows it, and replaces any earlier timer with a repeating
		/// one-second timer. The Elapsed handler runs on a thread-pool thread, so every view change
		/// is posted to the UI thread. The time left is measured against local DateTime.Now. For
		/// example, an expiry of 10:05:00 checked at 10:03:30 leaves 1 minute 30 seconds, which
		/// shows as 00:01:30 with the error background because it is under three minutes.
		/// </summary>
		public void StartBookingTimer(DateTime pExpirey)
		{
			llBookingTimer.SetBackgroundColor(Color.White);
			tvBookingTimer.SetTextColor(Color.Black);
			llBookingTimer.Visibility = ViewStates.Visible;

			if (mBookingTimer != null) mBookingTimer.Dispose();

			mBookingTimer = new System.Timers.Timer(1000);
			mBookingTimer.AutoReset = true;
			mBookingTimer.Elapsed += (s, a) =>
			{
				var now = DateTime.Now;
				var ts = pExpirey - DateTime.Now;
				RunOnUiThread(() =>
				{
					// At zero or below, the timer is stopped and the extension prompt is shown.
					// The text below is still updated on this same tick.
					if (ts < TimeSpan.Zero || ts == TimeSpan.Zero)
					{
						EndBookingTime();
						TryExtendQuote();
					}

					if (ts < TimeSpan.FromMinutes(3))
					{
						tvBookingTimer.SetTextColor(Color.White);
						llBookingTimer.SetBackgroundColor(TelleLioApp.Theme.BGError);
						// The custom TimeSpan format shows hours, minutes and seconds only, and
						// any whole days are not displayed.
						tvBookingTimer.Text = ts.ToString(@"''hh':'mm':'ss''");
					}
					else
					{
						llBookingTimer.SetBackgroundColor(Color.White);
						tvBookingTimer.SetTextColor(Color.Black);
						tvBookingTimer.Text = ts.ToString(@"''hh':'mm':'ss''");
					}
				});
			};
			mBookingTimer.Start();
		}

		/// <summary>
		/// The null checks let this run before OnCreate has found the views. Both ReleaseQuote and
		/// the expiry path call it.
		/// </summary>
		public void EndBookingTime()
		{
			if (llBookingTimer != null && tvBookingTimer != null)
			{
				llBookingTimer.SetBackgroundColor(Color.White);
				tvBookingTimer.SetTextColor(Color.Black);
				llBookingTimer.Visibility = ViewStates.Gone;
			}
			if (mBookingTimer != null)
			{
				mBookingTimer.Stop();
				mBookingTimer.Dispose();
			}
		}

		/// <summary>
		/// Asks whether to close the booking or extend the expired quote. Choosing extend sends the
		/// current quote id and reference plus one item for every appointment on the details page.
		/// It needs mCurrentQuote to be set. On success, items that expired are removed from the
		/// page and named in an alert, the remaining items are matched to the new quote again, and
		/// the countdown restarts from the new expiry. A failure or a null response closes the
		/// wizard once the alert is dismissed.
		/// </summary>
		public void TryExtendQuote()
		{
			try
			{
				this.Alert(AppLocalization.Labels.appt_sessionExpired, AppLocalization.Messages.appt_extendQuote_prompt, AppLocalization.Labels.appt_extendQuote_noCloseBooking, AppLocalization.Labels.appt_extendQuote_extend, delegate
				{
					Finish();
				}, delegate
				{
					ShowLoading();
					ThreadPool.QueueUserWorkItem(async delegate
					{
						QuoteRequest request = new QuoteRequest();
						request.QuoteId = mCurrentQuote.QuoteId;
						request.QuoteGuid = mCurrentQuote.QuoteRef.ToString();
						request.Items = new List<QuoteItemRequest>();

						if (mPageAdapter.mFragmentList.Any(x => x is AppointmentDetailFragment))
						{
							AndroidX.Fragment.App.Fragment frag = mPageAdapter.mFragmentList.Where(x => x is AppointmentDetailFragment).FirstOrDefault();
							if (frag != null)
							{
								AppointmentDetailFragment detailsFrag = frag as AppointmentDetailFragment;
								if (detailsFrag.mAppointments != null)
								{
									foreach (var appt in detailsFrag.mAppointments)
									{
										QuoteRequest itemRequest = await appt.CreateQuoteRequest("YOUR_GOOGLE_MAPS_API_KEY", request.QuoteId, request.QuoteGuid);
										// RequestedDate combines the date part of the item's date
										// with its separate RequestedTime. For example, a date at
										// midnight plus 14:30 gives that date at 14:30.
										request.Items.Add(new QuoteItemRequest() {
											QuoteId = itemRequest.QuoteId, QuoteGuid = itemRequest.QuoteGuid,
											ItemId = itemRequest.ItemId,
											ServiceId = itemRequest.ServiceId, IsMobile = itemRequest.IsMobile, PaddingInMins = itemRequest.PaddingInMinutes, DistanceInKms = itemRequest.DistanceInKms,
											PackageId = itemRequest.PackageId, PackagePurchaseId = itemRequest.PackagePurchaseId, CouponId = itemRequest.CouponId, LocationId = itemRequest.LocationId,
											EmployeeId = itemRequest.EmployeeId, RequestedDate = itemRequest.RequestedDate.Date.Add(itemRequest.RequestedTime), Qty = itemRequest.Qty
										});
									}
								}
							}
						}

						var ret = await WebHandler.Instance.ExtendQuote(TelleLioApp.Auth, request);
						RunOnUiThread(() =>
						{
							HideLoading();
							if (ret != null)
							{
								if (ret.Success)
								{
									mCurrentQuote = ret.Quote;

									AndroidX.Fragment.App.Fragment frag = mPageAdapter.mFragmentList.Where(x => x is AppointmentDetailFragment).FirstOrDefault();
									AppointmentDetailFragment appointmentsPage = null;
									
									// Refetch booking items because one might have exceeded the extension duration.
									if (frag != null)
									{
										appointmentsPage = frag as AppointmentDetailFragment;
									}

									// If any of the quote items are expired - remove them 
									if (ret.Quote.HasInvalidItems)
									{
										List<APPAppointmentItem> expiredApptItem = new List<APPAppointmentItem>();
										List<APPAppointmentItem> availableApptItem = new List<APPAppointmentItem>();

										if (appointmentsPage != null && appointmentsPage.mAppointments != null && appointmentsPage.mAppointments != null)
										{
											foreach (var appt in appointmentsPage.mAppointments)
											{
												// An appointment counts as expired when any expired
												// quote item has its service and its start time of
												// day, so the date is not compared.
												if (ret.Quote.Items.Any(x => x.IsExpired && x.ServiceId == appt.ServiceId && x.RequestedDate.TimeOfDay == appt.TimeFrom))
												{
													expiredApptItem.Add(appt);
												} else {
													ApplyQuoteToItem(ret.Quote, appt);
													availableApptItem.Add(appt);
												}
											}

											appointmentsPage.mAppointments = availableApptItem;
											appointmentsPage.RefreshPage();
											
											
										}

										// Alert the user that's a booking they were previously in the middle of won't be accessible since it's now out of the question.
										string expiredItems = String.Format(AppLocalization.Messages.quote_failedToExtendItems_error, string.Join(",", expiredApptItem.Select(x => x.ServiceName)));
										this.Alert(AppLocalization.Labels.common_weAreSorry, expiredItems, delegate
										{
											
										});
									} else {
										// No expired quote items, carry on
										this.Alert(AppLocalization.Labels.quote_extended, AppLocalization.Messages.quote_extended_success, null);
									}

									// Update any reference to quote items of the current wizard request and any of the booking items incase of staff id re-assignment
									ApplyQuoteToItem(ret.Quote, mRequestItem);
									if (appointmentsPage != null && appointmentsPage.mAppointments != null)
									{
										foreach (var appt in appointmentsPage.mAppointments)
										{
											ApplyQuoteToItem(ret.Quote, appt);
										}
									}
									
									StartBookingTimer(ret.Quote.ExpiresOn);
								} else
								{
									this.Alert(AppLocalization.Labels.quote_cannotExtend, ret.Message, () =>
									{
										Finish();
									});
								}
							} else
							{
								this.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater, () =>
								{
									Finish();
								});
							}
						});
					});
				});
			}
			catch (Exception)
			{

			}
		}
		#endregion

		#region Materials

		/// <summary>
		/// Replaces any view already in the container with a new ProgressContainerView, which is
		/// exposed through the public mProgressView field.
		/// </summary>
		public void ShowProgressBar()
		{
			mProgressView = new ProgressContainerView(this);
			if (llProgressContainer.ChildCount > 0)
			{
				llProgressContainer.RemoveAllViews();
			}
			llProgressContainer.AddView(mProgressView);
			llProgressContainer.Visibility = ViewStates.Visible;
		}

		public void RemoveProgressBar()
		{
			if (llProgressContainer.ChildCount > 0)
			{
				llProgressContainer.RemoveAllViews();
			}
			llProgressContainer.Visibility = ViewStates.Gone;
		}

		public override void OnBackPressed()
		{
			GoBack();
		}

		/// <summary>
		/// The Back key is handled here by GoBack, and base.OnKeyDown is not called for it. All
		/// other keys go to the base implementation.
		/// </summary>
		public override bool OnKeyDown([GeneratedEnum] Android.Views.Keycode keyCode, KeyEvent e)
		{
			if(keyCode == Android.Views.Keycode.Back)
			{
				GoBack();
				return false;
			} else
			{
				return base.OnKeyDown(keyCode, e);
			}
		}

        #endregion

        #region Delegates

        /// <summary>
        /// Acts only in add-service mode. When the page being checked is the last one, the request
        /// item is returned to the caller and the activity closes. The page is mHiddenPageIndex
        /// when it is given, otherwise the pager's current index. For example, with 4 pages, index
        /// 3 triggers this.
        /// </summary>
        public void TriggerDelegates(int? mHiddenPageIndex = null)
        {
            if (mState == AWStates.CreateAddServiceAppointment)
            {
                if (mHiddenPageIndex != null)
                {
                    if (mHiddenPageIndex.Value == mPageAdapter.Count - 1)
                    {
                        AddServiceToAppointmentForResult(mRequestItem);
                        Finish();
                    }
                }
                else if (mViewPager.CurrentItem == mPageAdapter.Count - 1)
                {
                    AddServiceToAppointmentForResult(mRequestItem);
                    Finish();
                }
            }
        }

        /// <summary>
        /// The item is passed back through the cache under "addedAppointmentItem" for the current
        /// user, not in the intent. The empty intent with Result.Ok tells the caller to read that
        /// cache entry.
        /// </summary>
        public void AddServiceToAppointmentForResult(APPAppointmentItem pItem)
        {
            Intent intent = new Intent();
            DataHelper.SaveCachedData(pItem, "addedAppointmentItem", TelleLioApp.Auth.UserId);
            SetResult(Result.Ok, intent);
        }
        #endregion

        #region Quote

        /// <summary>
        /// Does nothing when there is no quote. Otherwise it asks the server to release the quote
        /// and clears mCurrentQuote whatever the response. The timer is ended on the UI thread
        /// because callers often run this on a thread-pool thread. Pass pRemoveTimer false to keep
        /// the countdown visible.
        /// </summary>
        public async Task ReleaseQuote(bool pRemoveTimer = true)
		{
			if (mCurrentQuote != null)
			{
				QuoteRequest request = new QuoteRequest();
				request.QuoteId = mCurrentQuote.QuoteId;
				request.QuoteGuid = mCurrentQuote.QuoteRef.ToString();
				await WebHandler.Instance.ReleaseQuote(TelleLioApp.Auth, request);

				mCurrentQuote = null;
				RunOnUiThread(delegate
				{
					if (pRemoveTimer)
					{
						EndBookingTime();
					}
				});
			}
		}

		/// <summary>
		/// Only items linked to a quote item are released. Any non-null response resets QuoteItemId
		/// to 0, so a later ApplyQuoteToItem falls back to matching by service, date, time and
		/// employee.
		/// </summary>
		public async Task ReleaseQuoteItem(APPAppointmentItem pItem)
		{
			if (mCurrentQuote != null && pItem.QuoteItemId > 0)
			{
				QuoteRequest request = new QuoteRequest();
				request.QuoteId = mCurrentQuote.QuoteId;
				request.QuoteGuid = mCurrentQuote.QuoteRef.ToString();
				request.ItemId = pItem.QuoteItemId;
				var ret = await WebHandler.Instance.ReleaseQuoteItem(TelleLioApp.Auth, request);
				if (ret != null)
				{
					pItem.QuoteItemId = 0;
				}
			}
		}
		#endregion

		/// <summary>
		/// Shows a warning alert instead of throwing. The title is red in the subtitle font. The
		/// body holds two messages in black text font followed by a line in the subtitle font.
		/// Cancel closes the wizard, and the other button logs out the current account.
		/// </summary>
		public void ThrowStaffNotBookableAsSelfError()
		{
			AlertView alertView = new AlertView(this);

			SpannableStringBuilder ssbHeader = new SpannableStringBuilder();
			var errorLabel = new SpannableString(AppLocalization.Labels.common_loggedAsStaff);
			errorLabel.SetSpan(new ForegroundColorSpan(Color.Red), 0, errorLabel.Length(), default(SpanTypes));
			errorLabel.SetSpan(new CustomTypefaceSpan(TelleLioApp.Theme.SubtitleFont), 0, errorLabel.Length(), default(SpanTypes));

			ssbHeader.Append(errorLabel);
			alertView.SetFormattedTitle(ssbHeader);

			SpannableStringBuilder ssbBody = new SpannableStringBuilder();
			var messageBody = new SpannableString(AppLocalization.Messages.user_staffNotBookableAsSelf_msg1 + "\n\n" + AppLocalization.Messages.user_staffNotBookableAsSelf_msg2 + "\n\n");
			messageBody.SetSpan(new ForegroundColorSpan(Color.Black), 0, messageBody.Length(), default(SpanTypes));
			messageBody.SetSpan(new CustomTypefaceSpan(TelleLioApp.Theme.TextFont), 0, messageBody.Length(), default(SpanTypes));
			ssbBody.Append(messageBody);

			var messageSlogan = new SpannableString(AppLocalization.Messages.user_staffNotBookableAsSelf_msg3 + "\n");
			messageSlogan.SetSpan(new ForegroundColorSpan(Color.Black), 0, messageSlogan.Length(), default(SpanTypes));
			messageSlogan.SetSpan(new CustomTypefaceSpan(TelleLioApp.Theme.SubtitleFont), 0, messageSlogan.Length(), default(SpanTypes));
			ssbBody.Append(messageSlogan);
			alertView.SetFormattedMessage(ssbBody);

			alertView.SetAlertType(AlertView.AlertType.Warning);
			List<AlertView.AlertButtonOption> btnOptions = new List<AlertView.AlertButtonOption>();
			btnOptions.Add(new AlertView.AlertButtonOption(AppLocalization.Labels.common_cancelBtn.ToLower(), AlertView.AlertButtonType.Default, () =>
			{
				Finish();
			}));
			btnOptions.Add(new AlertView.AlertButtonOption(AppLocalization.Labels.menu_logout, AlertView.AlertButtonType.Primary, () =>
			{
				SharedCore.AccountHandler.LogoutCurrentAccount(this);
			}));

			alertView.SetButtons(btnOptions);
			alertView.Show();
		}

        /// <summary>
        /// Stops and disposes the timer and drops the references the wizard holds. The quote
        /// reference is cleared without calling ReleaseQuote, and any exception during this cleanup
        /// is swallowed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            try
            {
                if (mBookingTimer != null)
                {
                    mBookingTimer.Stop();
                    mBookingTimer.Dispose();
                }
                mRequestItem = null;
                mAWHelper = null;
                mCurrentQuote = null;
                mService = null;
                mPreSelectedService = null;
                mPreSelectedClass = null;
                mPreSelectedClassSchedule = null;
                mPreSelectedServicesList = null;
                mPreSelectedBookingDate = null;
                mPreSelectedCouponId = null;
                mPreSelectedBookingLocation = null;
                mRedeemFromPackage = null;
                mSkipPages = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
