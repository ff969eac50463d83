/*
 * Runs a screen for an in-app consultation in one of two modes, chosen by whether AWController is
 * set. In wizard mode it builds a new BIServiceConsultation from the wizard's request item, lets
 * the user fill a fixed number of photo slots and chat with the chosen staff, then submits the
 * request and uploads the photos from a thread-pool thread. Without AWController it shows an
 * existing consultation, fetches its stored photos, lets the user add photos to empty slots and
 * upload them, and books the approved or suggested service by reopening the wizard. StartSetup,
 * run from OnViewCreated and OnResumeFragment, prepares the slots, the chat and the labels.
 * mPhotos and mPhotosToUpload share slot indexes, and a margin animation moves a floating panel
 * over the details.
 */
namespace TelleLio.AndroidNS.fragments;

using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Graphics;
using Android.Content;
using Android.Net;
using SharedCore.WebServices;
using SharedCore.Domain;
using Java.Interop;
using TelleLio.Models.Enums;
using Java.IO;
using Android.Runtime;
using Android.Content.PM;
using Android.Util;
using TelleLio.Models.Models;
using System.Linq;
using Android.Widget;
using Newtonsoft.Json;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.AndroidNS.Helpers;
using System.Threading;
using TelleLio.Models.RequestModels.Impl;
using Android.Views.Animations;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.Animations;
using System.Threading.Tasks;
using BookItCore;
using Android.Content.Res;
using Android.Views;

/// <summary>
/// Implementing WebServiceUploadCallbacks lets QueueUpload pass this fragment to UploadPhotoFor, so
/// that UploadProgress receives byte counts while each photo is sent.
/// </summary>
public class AppConsultFragment : AWFragment, WebServiceUploadCallbacks
{
    /// <summary>
    /// Also used as the request code for the camera permission, so OnRequestPermissionsResult and
    /// OnActivityResult both match on it.
    /// </summary>
    private const int RESULT_CAPTURE_CAMERA = 0;
    private const int RESULT_PICK_IMAGE = 1;

    private Android.App.Activity mActivity;
    private ViewGroup mParentContainer;

    private LinearLayout llDetailContainer;

    private ThemeTextView tvService;
    private ThemeTextView tvLocation;
    private ThemeTextView tvInstructions;

    private LoadingButton btnBook;

    private LinearLayout llPhotosStack;

    private LinearLayout llFloatingView;
    private ImageView ivToggleView;

    private FrameLayout flChat;

    /// <summary>
    /// One-based slot number, taken from the Tag of the tapped image view; OnActivityResult
    /// subtracts one from it to index the arrays and the children of llPhotosStack.
    /// </summary>
    private int mCurrentPickingViewTag;

    /// <summary>
    /// Bitmaps shown in each slot, including photos decoded from the server for an existing
    /// consultation.
    /// </summary>
    private Bitmap[] mPhotos;
    /// <summary>
    /// JPEG bytes, only for photos picked on this screen, at the same index as mPhotos; null slots
    /// are skipped by QueueUpload.
    /// </summary>
    private byte[][] mPhotosToUpload;

    /// <summary>
    /// Total byte length of all picked photos, used by UploadProgress as the denominator; null
    /// slots add zero and a null array gives 0.
    /// </summary>
    public long mTotalBytesToStream => mPhotosToUpload != null ? mPhotosToUpload.Sum(z => z != null ? z.Length : 0) : 0;

    /// <summary>
    /// Set once photos are picked for an existing consultation; it sends the button to
    /// ReuploadPhotos and makes QueueUpload show a result toast.
    /// </summary>
    private bool mResumingUpload;

    /// <summary>
    /// Number of photo slots; the arrays and the views built in SetEmptyPhotoViews are sized from
    /// it.
    /// </summary>
    private long mRequestPhotosAllowed;

    public BIServiceConsultation mConsultation;
    public APPAddress mForAppointmentAddress;

    ChatFragment mChatFragment;

    Android.Net.Uri mCurrentPicURI;

    /// <summary>
    /// Set at the end of OnResumeFragment; until then StartSetup fetches the stored photos of an
    /// existing consultation and may show the booking alert.
    /// </summary>
    bool mInitLoadDone;

    /// <summary>
    /// Records where the panel is, so the toggle icon moves it the other way.
    /// </summary>
    bool mIsListUp;
    ViewMarginAnimation mFloatingViewAnimation;

    public ProgressContainerView mProgressView;
    private LinearLayout llProgressContainer;

    //Send Photo Progress Entities
    double mCurrentUploadProgress;
    /// <summary>
    /// Both are fractions of the whole upload from 0 to 1: the current value is what the bar shows,
    /// the completed value is the share of photos already finished.
    /// </summary>
    double mCompletedUploadProgress;

    public AppConsultFragment()
    {

    }

    /// <summary>
    /// Setting AWController here selects the new-request paths everywhere else in the class; the
    /// wizard activity serves as both the controller and the activity.
    /// </summary>
    public AppConsultFragment(WizardActivity pInstanceActivity) : base(pInstanceActivity)
    {
        AWController = pInstanceActivity;
        mActivity = pInstanceActivity;
        WizardTitle = BookItCore.AppLocalization.Labels.menu_consultation;
    }

    //This constructor is for the preview only.
    public AppConsultFragment(BIServiceConsultation pConsultation)
    {
        // No controller is set, so this instance takes the existing-consultation paths.
        mConsultation = pConsultation;
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // The parameterless and consultation constructors leave mActivity unset, so it is taken
        // from the attached activity here.
        mActivity = Activity;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        base.OnCreateView(inflater, container, savedInstanceState);

        // Kept so OnViewCreated can hand the parent container to the floating panel's touch
        // listener.
        mParentContainer = container;
        return inflater.Inflate(Resource.Layout.fragment_appconsult, container, false);
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        base.OnViewCreated(view, savedInstanceState);

        ThemeHelper.ThemeSetting theme = BookItApp.Theme;
        AppCompatActivity act = (AppCompatActivity)Activity;

        llProgressContainer = view.FindViewById<LinearLayout>(Resource.Id.progressContainer);

        llDetailContainer = view.FindViewById<LinearLayout>(Resource.Id.llContainer);

        tvService = view.FindViewById<ThemeTextView>(Resource.Id.tvService);
        tvLocation = view.FindViewById<ThemeTextView>(Resource.Id.tvLocation);
        tvInstructions = view.FindViewById<ThemeTextView>(Resource.Id.tvInstructions);

        btnBook = view.FindViewById<LoadingButton>(Resource.Id.btnBook);
        btnBook.IsPrimary = true;

        // One handler serves both modes; ClickContinue chooses the action when the button is
        // pressed.
        btnBook.Click += ClickContinue;

        //Photos
        llPhotosStack = view.FindViewById<LinearLayout>(Resource.Id.llPhotosStack);

        //Floating View
        llFloatingView = view.FindViewById<LinearLayout>(Resource.Id.llFloatingView);

        //Set up Touch Listener.
        FloatingListOnTouchListener l = new FloatingListOnTouchListener(mParentContainer);
        llFloatingView.SetOnTouchListener(l);

        //Set up Margin Animation.
        mFloatingViewAnimation = new ViewMarginAnimation(llFloatingView);

        ivToggleView = view.FindViewById<ImageView>(Resource.Id.ivToggleView);
        ivToggleView.Clickable = true;
        ivToggleView.Click += IvToggleView_Click;

        flChat = view.FindViewById<FrameLayout>(Resource.Id.flChat);

        mProgressView = new ProgressContainerView(mActivity);

        // OnResumeFragment makes the same check, so StartSetup only runs once the views are bound.
        if (btnBook != null)
        {
            StartSetup();
        }
    }

    /// <summary>
    /// Wizard mode always submits; otherwise the resume flag, set in OnActivityResult after a photo
    /// is picked, chooses between uploading and booking.
    /// </summary>
    private void ClickContinue(object sender, EventArgs e)
    {
        if (AWController != null)
        {
            SubmitRequest();
        }
        else if (mResumingUpload)
        {
            ReuploadPhotos();
        }
        else
        {
            BookService();
        }
    }

    public override void OnResume()
    {
        base.OnResume();

        // Places the panel again below the detail container, using the heights measured at this
        // point.
        PanListDown();
    }

    /// <summary>
    /// SetChatWindow and SetData read mConsultation, so it must come either from the wizard's
    /// request item or from the consultation constructor before this runs.
    /// </summary>
    public void StartSetup()
    {
        if (AWController != null)
        {
            if (AWController.mRequestItem != null)
            {
                mConsultation = new BIServiceConsultation();

                // A mobile appointment that has an address takes precedence; otherwise the store
                // location's address is used; with neither, the address stays unset.
                if (AWController.mRequestItem.IsMobile && AWController.mRequestItem.MobileAddress != null)
                {
                    mForAppointmentAddress = AWController.mRequestItem.MobileAddress;
                    mConsultation.Address = AWController.mRequestItem.MobileAddress.ToBIAddress();
                }
                else if (AWController.mRequestItem.StoreLocation != null)
                {
                    mForAppointmentAddress = new APPAddress(AWController.mRequestItem.StoreLocation.Address);
                    mConsultation.Address = AWController.mRequestItem.StoreLocation.Address;
                }

                // The id stays 0 until SubmitRequest replaces mConsultation with the server's
                // copy, whose id QueueUpload then uses for the photos.
                mConsultation.ServiceConsultationId = 0;
                mConsultation.Service = AWController.mService;
                mConsultation.Location = AWController.mRequestItem.StoreLocation;
                mConsultation.CompanyId = BookItApp.Auth.CompanyId;
                mConsultation.IsMobileService = AWController.mRequestItem.IsMobile;

                // A null photo count gives zero slots; for example NumberOfPhotos 3 gives two
                // arrays of length 3, every entry null until a photo is picked.
                mRequestPhotosAllowed = AWController.mService.InAppConsultationOption.NumberOfPhotos ?? 0;
                mPhotos = new Bitmap[mRequestPhotosAllowed];
                mPhotosToUpload = new byte[mRequestPhotosAllowed][];
            }
            // The button starts disabled; SetData may enable it again through CheckIfAllowNext.
            btnBook.DisableButton();
        }
        else if (mConsultation != null)
        {
            // For an existing consultation the slots are sized from the service's option when it
            // has a count; otherwise the arrays stay as they were until the stored photos arrive.
            mForAppointmentAddress = new APPAddress(mConsultation.Address);

            if (mConsultation.Service != null && mConsultation.Service.InAppConsultationOption != null)
            {
                if (mConsultation.Service.InAppConsultationOption.NumberOfPhotos.HasValue)
                {
                    long photosAllowed = mConsultation.Service.InAppConsultationOption.NumberOfPhotos.Value;

                    mPhotos = new Bitmap[photosAllowed];
                    mPhotosToUpload = new byte[photosAllowed][];
                }
            }
        }

        // Wizard slots are drawn now; for an existing consultation they are drawn after the stored
        // photos arrive, when the slot count is known.
        if (AWController != null)
        {
            SetEmptyPhotoViews();
        }

        SetChatWindow();
        SetData();

        if (AWController == null)
        {
            if (!mInitLoadDone)
            {
                // The fetch runs on a pool thread and its results are applied on the UI thread;
                // only the first consultation in the reply is read.
                ThreadPool.QueueUserWorkItem(async delegate
                {
                    BIServiceConsultationReturn photos = await WebHandler.Instance.GetInAppConsultPhotos(BookItApp.Auth, mConsultation.ServiceConsultationId);

                    if (photos != null)
                    {
                        if (photos.Success)
                        {
                            mConsultation.Photos = new List<BIServiceConsultationPhoto>();

                            foreach (BIServiceConsultationPhoto p in photos.Consultations[0].Photos)
                            {
                                mConsultation.Photos.Add(p);
                            }

                            mActivity.RunOnUiThread(() =>
                            {
                                // A rejected consultation shows only its stored photos, so 2
                                // stored photos with 4 allowed gives 2 slots; any other status
                                // uses the service's count when it has one and falls back to the
                                // stored count.
                                mRequestPhotosAllowed = mConsultation.Photos.Count;

                                if (mConsultation.Status != ConsultationStatus.Rejected)
                                {
                                    if (mConsultation.Service != null && mConsultation.Service.InAppConsultationOption != null)
                                    {
                                        if (mConsultation.Service.InAppConsultationOption.NumberOfPhotos.HasValue)
                                        {
                                            mRequestPhotosAllowed = mConsultation.Service.InAppConsultationOption.NumberOfPhotos.Value;
                                        }
                                    }
                                }

                                // A new array of the final slot count, which SetEmptyPhotoViews
                                // fills with the decoded stored photos.
                                mPhotos = new Bitmap[mRequestPhotosAllowed];

                                SetEmptyPhotoViews();

                                PanListDown();
                            });
                        }
                    }
                });

                // Called right after the fetch is queued, without waiting for it, and with the
                // alert enabled, so a service that cannot be booked is reported on the first load.
                CheckServiceForEnableBookButton(true);
            }
        }
        PanListDown();
    }

    /// <summary>
    /// Setup runs again each time the page comes forward; in wizard mode the chat and the address
    /// are then brought in line with choices made on other pages.
    /// </summary>
    public override void OnResumeFragment()
    {
        base.OnResumeFragment();

        if (btnBook != null)
        {
            StartSetup();

            if (AWController != null)
            {
                if (AWController.mRequestItem != null)
                {
                    if (AWController.mRequestItem.Staff != null)
                    {
                        if (mChatFragment != null)
                        {
                            // The chat is rebuilt only when the staff picked in the wizard differs
                            // from the current chat recipient.
                            if (AWController.mRequestItem.Staff.EmployeeId != mChatFragment.mRecipient.UserId)
                            {
                                if (mChatFragment.mRecipient != null)
                                {
                                    SetChatWindow();
                                }
                            }
                        }
                    }

                    if (AWController.mRequestItem != null)
                    {
                        // Same address rule as StartSetup, applied again because the wizard's
                        // request item may have changed; it writes plain address text over the
                        // formatted line that SetData built.
                        if (AWController.mRequestItem.IsMobile && AWController.mRequestItem.MobileAddress != null)
                        {
                            mForAppointmentAddress = AWController.mRequestItem.MobileAddress;
                            mConsultation.Address = AWController.mRequestItem.MobileAddress.ToBIAddress();
                            tvLocation.Text = mForAppointmentAddress.ToString();
                        }
                        else if (AWController.mRequestItem.StoreLocation != null)
                        {
                            mForAppointmentAddress = new APPAddress(AWController.mRequestItem.StoreLocation.Address);
                            mConsultation.Address = AWController.mRequestItem.StoreLocation.Address;
                            tvLocation.Text = mForAppointmentAddress.ToString();
                        }
                    }
                }
            }

            if (mConsultation != null)
            {
                // Records the consultation as read; OnPause makes the same call.
                TelleLio.AndroidNS.Helpers.Data.UpdateLastReadFor(0, mConsultation.ServiceConsultationId);
            }

            PanListDown();

            // From here on, StartSetup skips the stored-photo fetch and the booking alert.
            mInitLoadDone = true;
        }
    }

    /// <summary>
    /// Animates the floating panel to its raised position, with 20 as the animation's second
    /// argument, and shows the collapse icon; exceptions are only written to the console.
    /// </summary>
    private void PanListUp()
    {
        try
        {
            mFloatingViewAnimation.Set(null, 20, null, null, 500);
            llFloatingView.StartAnimation(mFloatingViewAnimation);
            ivToggleView.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.ic_expand_less));

            mIsListUp = true;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    /// <summary>
    /// Lowers the panel to just below the detail container, or clamps it when the details are tall,
    /// then shows the expand icon.
    /// </summary>
    private void PanListDown()
    {
        try
        {
            DisplayMetrics dm = Resources.DisplayMetrics;

            // MeasuredHeight stays 0 until the container has been measured, so a call before
            // layout uses 0 as the target.
            int winHeight = llDetailContainer.MeasuredHeight;
            int deviceHeight = dm.HeightPixels;

            // When the details nearly fill the screen, the panel stops 175 dp above the bottom. If
            // the device is 2000 px tall and the helper gives 450 px for 150 dp and 525 px for 175
            // dp, a 1600 px container is above 1550 and the target is 1475, while a 900 px
            // container gives 900.
            if (winHeight > deviceHeight - StaticHelper.ConvertDpToPixels(150, mActivity))
            {
                mFloatingViewAnimation.Set(null, (int)(deviceHeight - StaticHelper.ConvertDpToPixels(175, mActivity)), null, null, 500);
            }
            else
            {
                mFloatingViewAnimation.Set(null, llDetailContainer.MeasuredHeight, null, null, 500);
            }

            llFloatingView.StartAnimation(mFloatingViewAnimation);
            ivToggleView.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.ic_expand_more));

            mIsListUp = false;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    private void IvToggleView_Click(object sender, EventArgs e)
    {
        // The icon tracks mIsListUp, which PanListUp and PanListDown set.
        if (mIsListUp)
        {
            PanListDown();
        }
        else
        {
            PanListUp();
        }
    }

    /// <summary>
    /// mConsultation, its Service and the service's InAppConsultationOption must be non-null here.
    /// The location line is the label, a space, then "name - " when a location name exists, then
    /// the address.
    /// </summary>
    public void SetData()
    {
        tvInstructions.Text = mConsultation.Service.InAppConsultationOption.Message;

        tvService.Text = mConsultation.Service.ServiceName;
        tvService.Type = LabelType.TitleText;

        SpannableStringBuilder builder = new SpannableStringBuilder();

        SpannableString locLabel = new SpannableString(AppLocalization.Labels.common_locationLabel);
        locLabel.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(mActivity, Resource.Color.main_blue_light))),
                0, locLabel.Length(), 0);
        locLabel.SetSpan(new StyleSpan(BookItApp.Theme.SubtitleFont.Style), 0, locLabel.Length(), 0);

        builder.Append(locLabel);
        builder.Append(new SpannableString(" "));

        if (mConsultation != null)
        {
            if (mConsultation.Location != null)
            {
                if (!String.IsNullOrEmpty(mConsultation.Location.LocationName))
                {
                    SpannableString locName = new SpannableString(mConsultation.Location.LocationName);
                    locName.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(mActivity, Resource.Color.main_blue_light))),
                        0, locName.Length(), 0);
                    locName.SetSpan(new StyleSpan(BookItApp.Theme.TextFont.Style), 0, locName.Length(), 0);

                    builder.Append(locName);
                    builder.Append(new SpannableString(" - "));
                }
            }
        }

        if (mForAppointmentAddress != null)
        {
            SpannableString locAddress = new SpannableString(mForAppointmentAddress.ToString());
            locAddress.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(mActivity, Resource.Color.main_blue_light))),
                0, locAddress.Length(), 0);

            builder.Append(locAddress);
        }

        tvLocation.TextFormatted = builder;

        // Only the Sent status gets the submit label and the slot check; every other status goes
        // through the booking rules.
        if (mConsultation.Status == ConsultationStatus.Sent)
        {
            btnBook.Text = AppLocalization.Labels.common_submitBtn;

            CheckIfAllowNext();
        }
        else
        {
            // An edited consultation with a suggestion shows two lines, the old service name and
            // then the new one, in place of the plain name.
            if (mConsultation.Status == ConsultationStatus.Edited && mConsultation.SuggestedService != null)
            {
                SpannableStringBuilder builder2 = new SpannableStringBuilder();

                SpannableString label1 = new SpannableString(AppLocalization.Labels.common_old);
                label1.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(mActivity, Resource.Color.main_blue_light))),
                    0, label1.Length(), 0);
                label1.SetSpan(new StyleSpan(BookItApp.Theme.SubtitleFont.Style), 0, label1.Length(), 0);

                builder2.Append(label1);
                builder2.Append(new SpannableString(": "));

                SpannableString text1 = new SpannableString(mConsultation.Service.ServiceName);
                text1.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(mActivity, Resource.Color.main_blue_light))),
                    0, text1.Length(), 0);
                text1.SetSpan(new StyleSpan(BookItApp.Theme.TextFont.Style), 0, text1.Length(), 0);

                builder2.Append(text1);
                builder2.Append(new SpannableString("\n"));

                SpannableString label2 = new SpannableString(AppLocalization.Labels.common_new);
                label2.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(mActivity, Resource.Color.main_blue_light))),
                    0, label2.Length(), 0);
                label2.SetSpan(new StyleSpan(BookItApp.Theme.SubtitleFont.Style), 0, label2.Length(), 0);

                builder2.Append(label2);
                builder2.Append(new SpannableString(": "));

                SpannableString text2 = new SpannableString(mConsultation.SuggestedService.ServiceName);
                text2.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(mActivity, Resource.Color.main_blue_light))),
                    0, text2.Length(), 0);
                text2.SetSpan(new StyleSpan(BookItApp.Theme.TextFont.Style), 0, text2.Length(), 0);

                builder2.Append(text2);

                tvService.TextFormatted = builder2;
            }
            SetButtonForExistingConsult();
        }

        PanListDown();
    }

    /// <summary>
    /// The button gets the booking label; an approved consultation or an edited one with a
    /// suggestion is checked for bookability, a rejected one hides the button, and every other
    /// status leaves it disabled.
    /// </summary>
    public void SetButtonForExistingConsult()
    {
        btnBook.Text = AppLocalization.Labels.appt_book;

        if (mConsultation.Status == ConsultationStatus.Approved || (mConsultation.Status == ConsultationStatus.Edited && mConsultation.SuggestedService != null))
        {
            CheckServiceForEnableBookButton();
        }
        else if (mConsultation.Status == ConsultationStatus.Rejected)
        {
            btnBook.DisableButton();
            btnBook.Visibility = ViewStates.Gone;
        }
        else
        {
            btnBook.DisableButton();
        }
    }

    /// <summary>
    /// A CanBeBooked of null counts as bookable, and only an explicit failure disables the button.
    /// Other statuses than approved, or edited with a suggested service, keep the button as
    /// SetData left it. The alert appears only when pShowMessage is set, so refreshing the button
    /// state does not keep repeating it.
    /// </summary>
    public void CheckServiceForEnableBookButton(bool pShowMessage = false)
    {
        bool enableBookButton = true;

        if (mConsultation.Status == ConsultationStatus.Approved)
        {
            if (mConsultation.Service.CanBeBooked != null && !mConsultation.Service.CanBeBooked.Success)
            {
                enableBookButton = false;

                if (pShowMessage)
                {
                    mActivity.Alert(AppLocalization.Labels.appt_unableToBook, mConsultation.Service.CanBeBooked.Message, null);
                }
            }
        }
        else if (mConsultation.Status == ConsultationStatus.Edited && mConsultation.SuggestedService != null)
        {
            // The label changes whether or not the suggested service turns out to be bookable.
            btnBook.Text = AppLocalization.Labels.svc_bookSuggestedService;

            if (mConsultation.SuggestedService.CanBeBooked != null && !mConsultation.SuggestedService.CanBeBooked.Success)
            {
                enableBookButton = false;

                if (pShowMessage)
                {
                    mActivity.Alert(AppLocalization.Labels.appt_unableToBook, mConsultation.SuggestedService.CanBeBooked.Message, null);
                }
            }
        }
        else
        {
            return;
        }

        if (enableBookButton)
        {
            btnBook.EnableButton();
        }
        else
        {
            btnBook.DisableButton();
        }
    }

    /// <summary>
    /// Makes the same choice as ClickContinue, without the wizard branch.
    /// </summary>
    public void ClickBookBtnForExistingConsultation(object sender, EventArgs e)
    {
        if (mResumingUpload)
        {
            ReuploadPhotos();
        }
        else
        {
            BookService();
        }
    }

    /// <summary>
    /// Shows an alert with ignore and refresh buttons; ignore does nothing, refresh fetches the
    /// consultation again behind a loading dialog.
    /// </summary>
    public void PromptRefreshConsultation(string pSubject, string pBody)
    {
        mActivity.Alert(pSubject, pBody, AppLocalization.Labels.common_ignore, AppLocalization.Labels.common_refreshPage,
            () => { return; },
            () =>
            {
                Android.App.ProgressDialog progress = StaticHelper.GetLoadingDialog(mActivity);

                ThreadPool.QueueUserWorkItem(async delegate
                {
                    var res = await WebHandler.Instance.GetInAppConsultation(BookItApp.Auth, this.mConsultation.ServiceConsultationId);

                    mActivity.RunOnUiThread(() =>
                    {
                        // The dialog is dismissed before the reply is examined, so it closes on
                        // every outcome.
                        progress.Dismiss();

                        if (res != null)
                        {
                            if (res.Success && res.Consultations.Count > 0)
                            {
                                // The whole consultation is replaced by the first one returned and
                                // the labels and button are bound again; the photo slots are not
                                // rebuilt.
                                mConsultation = res.Consultations[0];
                                SetData();
                            }
                            else
                            {
                                mActivity.ToastMessage(res.Message, ToastMessageStatus.Error, ToastLength.Short);
                            }
                        }
                        else
                        {
                            mActivity.ToastMessage(AppLocalization.Labels.common_connectionError, ToastMessageStatus.Error, ToastLength.Short);
                        }
                    });
                });
            });
    }

    /// <summary>
    /// Opens the appointment wizard for the service to book, prefilled from this consultation,
    /// after fetching that service again from the server.
    /// </summary>
    private void BookService()
    {
        btnBook.ShowLoading();

        ThreadPool.QueueUserWorkItem(async delegate
        {
            BIService selectedService = mConsultation.Service;
            // An edited consultation with a suggestion books the suggested service instead of the
            // original.
            if (mConsultation.Status == ConsultationStatus.Edited && mConsultation.SuggestedService != null)
            {
                selectedService = mConsultation.SuggestedService;
            }

            var getServiceReturn = await WebHandler.Instance.GetService(BookItApp.Auth, selectedService.ServiceId);

            mActivity.RunOnUiThread(() => 
            {
                btnBook.HideLoading();

                if (getServiceReturn != null)
                {
                    if (getServiceReturn.Success && getServiceReturn.Services.Count > 0)
                    {
                        WizardBundle bundle = new WizardBundle();
                        bundle.State = SharedCore.Enums.AWStates.CreateServiceAppointment;
                        // The wizard receives the first service of this reply, not the copy held
                        // in the consultation.
                        bundle.PreSelectedService = getServiceReturn.Services.First();
                        bundle.BookFromConsultId = mConsultation.ServiceConsultationId;

                        bundle.PreSelectedAppointment = new APPAppointmentItem(getServiceReturn.Services.First());
                        bundle.PreSelectedAppointment.IsMobile = mConsultation.IsMobileService;
                        // Mobile and store are exclusive: a mobile appointment carries the
                        // consultation's address and no location, a store appointment carries the
                        // location and no address.
                        bundle.PreSelectedAppointment.StoreLocation = mConsultation.IsMobileService ? null : mConsultation.Location;
                        bundle.PreSelectedAppointment.MobileAddress = mConsultation.IsMobileService ? new APPAddress(mConsultation.Address) : null;

                        // The service and the location are already decided, so the category,
                        // service and location pages are listed to be skipped.
                        bundle.SkipPages = new List<Type>();
                        bundle.SkipPages.Add(typeof(CategoriesFragment));
                        bundle.SkipPages.Add(typeof(ServicesFragment));
                        bundle.SkipPages.Add(typeof(AWLocationFragment));

                        // The application context is taken before Finish, so the wizard is opened
                        // from a context that outlives this activity.
                        Context context = Android.App.Application.Context;
                        mActivity.Finish();
                        AWHelper.OpenWizard(context, bundle);
                    }
                    else
                    {
                        mActivity.Alert(AppLocalization.Labels.common_requestFailed, getServiceReturn.Message);
                    }
                }
                else
                {
                    mActivity.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                }
            });
        });
    }

    /// <summary>
    /// Sends the new consultation and then its photos from a pool thread; on success it caches the
    /// item, opens the result screen and closes the wizard.
    /// </summary>
    private void SubmitRequest()
    {
        // Notifications stay held while the request and photos are sent, and are released once the
        // reply has come back, whatever it says.
        BookItApp.ShouldHoldNotications = true;

        btnBook.ShowLoading();

        SubmitInAppConsultationRequest request = CreateRequest();

        request.CustomerId = BookItApp.Auth.UserId;

        ThreadPool.QueueUserWorkItem(async delegate
        {
            var consultationReturn = await WebHandler.Instance.SubmitInAppConsultation(BookItApp.Auth, request);

            if (consultationReturn != null)
            {
                if (consultationReturn.Success && consultationReturn.Consultations.Count > 0)
                {
                    // mConsultation is replaced so that QueueUpload files the photos under the new
                    // consultation's id.
                    mConsultation = consultationReturn.Consultations[0];

                    //if there are photos, submit them as well
                    if (mPhotosToUpload != null && mPhotosToUpload.Length > 0)
                    {
                        // The upload is awaited before the UI step, and its outcome does not
                        // change the success path, because QueueUpload shows its toast only when
                        // resuming.
                        await QueueUpload();
                    }
                }
            }

            mActivity.RunOnUiThread(() => {

                btnBook.HideLoading();
                BookItApp.ShouldHoldNotications = false;

                if (consultationReturn != null)
                {
                    if (consultationReturn.Success)
                    {
                        if (consultationReturn.Consultations.Count > 0)
                        {
                            // Adds the new consultation to the cached schedule list.
                            APPScheduleListItem thisItem = new APPScheduleListItem(consultationReturn.Consultations[0]);

                            TelleLio.AndroidNS.Helpers.Data.AddScheduledItemToCache(BookItApp.Auth, thisItem);
                        }

                        ResultActivity.OpenActivity(mActivity, AppLocalization.Labels.consult_submitted_title, AppLocalization.Messages.consult_submitted_successMessage);
                        mActivity.Finish();
                    }
                    else
                    {
                        mActivity.Alert(AppLocalization.Labels.common_requestFailed, consultationReturn.Message);
                    }
                }
                else
                {
                    mActivity.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                }
            });
        });
    }

    /// <summary>
    /// Uploads the photos chosen for missing slots. Afterwards the button reverts to booking
    /// whether or not the upload succeeded, and the result is reported only by the toast in
    /// QueueUpload. Notifications are held while the photos upload, and the sent photos are cleared
    /// so a later re-upload sends only new picks.
    /// </summary>
    private void ReuploadPhotos()
    {
        BookItApp.ShouldHoldNotications = true;

        btnBook.ShowLoading();

        ThreadPool.QueueUserWorkItem(async delegate
        {
            //if there are photos, submit them as well
            if (mPhotosToUpload != null && mPhotosToUpload.Length > 0)
            {
                await QueueUpload();
                // Clearing sets every slot's bytes to null, while the bitmaps stay in mPhotos for
                // display.
                Array.Clear(mPhotosToUpload, 0, mPhotosToUpload.Length);
            }

            mActivity.RunOnUiThread(() => {

                btnBook.HideLoading();
                BookItApp.ShouldHoldNotications = false;

                // Leaving resume mode makes the next press book the service.
                mResumingUpload = false;

                SetButtonForExistingConsult();
            });
        });
    }

    /// <summary>
    /// Enables the button only when every slot has picked bytes; for example 2 of 3 slots picked
    /// leaves it disabled, and with zero slots 0 equals 0 and it is enabled. When resuming, a full
    /// mPhotos enables it instead, so 2 stored photos plus 1 new pick fill 3 slots even though only
    /// one has bytes.
    /// </summary>
    private void CheckIfAllowNext()
    {
        if (mPhotosToUpload.Where(x => x != null).Count() == mRequestPhotosAllowed)
        {
            btnBook.EnableButton();
        }
        else
        {
            btnBook.DisableButton();
        }

        if (mResumingUpload)
        {
            if (mPhotos.Where(x => x != null).Count() == mRequestPhotosAllowed)
            {
                btnBook.EnableButton();
            }
        }
    }

    private void SetRequestPhoto(object sender, EventArgs e)
    {
        // The Tag is the one-based slot number assigned in SetEmptyPhotoViews.
        mCurrentPickingViewTag = (int)((sender as ImageView).Tag);

        Android.App.AlertDialog dialog = new Android.App.AlertDialog.Builder(mActivity).Create();
        dialog.SetTitle(AppLocalization.Labels.common_sendAPhoto);
        dialog.SetMessage(AppLocalization.Labels.common_selectAnOption);

        dialog.SetButton(AppLocalization.Labels.common_takeAPhoto, (c, ev) =>
        {
            // With the permission already granted the camera starts at once; otherwise the grant
            // result arrives in OnRequestPermissionsResult.
            if (ContextCompat.CheckSelfPermission(mActivity, Android.Manifest.Permission.Camera) == Permission.Granted)
            {
                StartCameraIntent();
            }
            else
            {
                RequestPermissions(new[] { Android.Manifest.Permission.Camera }, RESULT_CAPTURE_CAMERA);
            }
        });

        dialog.SetButton2(AppLocalization.Labels.common_sendFromLibrary, (c, ev) =>
        {
            Intent photoIntent = new Intent();
            photoIntent.SetType("image/*");
            photoIntent.SetAction(Intent.ActionGetContent);

            StartActivityForResult(Intent.CreateChooser(photoIntent, AppLocalization.Labels.common_sendFromLibrary), RESULT_PICK_IMAGE);
        });

        dialog.SetButton3(AppLocalization.Labels.common_cancelBtn, (c, ev) =>
        {
            return;
        });

        dialog.Show();
    }

    /// <summary>
    /// The camera is started for this request code whatever the grant result; if starting fails,
    /// StartCameraIntent's alert points to the app settings.
    /// </summary>
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        if (requestCode == RESULT_CAPTURE_CAMERA)
        {
            StartCameraIntent();
        }
    }

    /// <summary>
    /// Creates an empty file for the camera to write into and launches the capture, keeping the
    /// file's Uri for OnActivityResult.
    /// </summary>
    public void StartCameraIntent()
    {
        try
        {
            Intent pictureIntent = new Intent(Android.Provider.MediaStore.ActionImageCapture);

            Java.IO.File baseDir = new Java.IO.File(mActivity.GetExternalFilesDir(null), "Consults");
            // Mkdir returns false when the directory already exists, and that result is ignored.
            baseDir.Mkdir();

            string fileName = Guid.NewGuid().ToString() + ".jpg";

            Java.IO.File image = new Java.IO.File(baseDir, fileName);
            image.CreateNewFile();

            // The file Uri is kept only so OnActivityResult can read the path; the camera gets a
            // FileProvider content Uri, because file Uris cannot be shared with other apps on
            // newer Android versions.
            mCurrentPicURI = Uri.FromFile(image);

            // The provider authority is the package name followed by ".FileProvider".
            Uri uri = FileProvider.GetUriForFile(mActivity, mActivity.PackageName + ".FileProvider", image);

            pictureIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, uri);

            // On KitKat and older the grant flag on the intent does not reach the camera app for
            // the output Uri, so write access is granted to each app that can handle the intent.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.Kitkat)
            {
                IList<ResolveInfo> resInfoList = Context.PackageManager.QueryIntentActivities(pictureIntent, PackageInfoFlags.MatchDefaultOnly);
                foreach (ResolveInfo resolveInfo in resInfoList)
                {
                    string packageName = resolveInfo.ActivityInfo.PackageName;
                    Context.GrantUriPermission(packageName, uri, ActivityFlags.GrantWriteUriPermission);
                }
            }
            else
            {
                pictureIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);
            }

            StartActivityForResult(pictureIntent, RESULT_CAPTURE_CAMERA);
        }
        catch (Exception e)
        {
            // Any failure is logged and shown as an alert whose action opens this app's settings
            // page.
            SharedCore.Helper.MasterLogger.LogMsg(e);

            mActivity.Alert(AppLocalization.Labels.common_could_not_start_camera, AppLocalization.Messages.common_allow_camera_storage_permission, () =>
            {
                Intent intent = new Intent();
                intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
                intent.SetData(Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                mActivity.StartActivity(intent);
            });
        }
    }

    /// <summary>
    /// Puts a captured or picked photo into the current slot, keeping both the bitmap and its JPEG
    /// bytes, then re-checks the button.
    /// </summary>
    public override void OnActivityResult(int requestCode, int resultCode, Intent data)
    {
        base.OnActivityResult(requestCode, resultCode, data);

        // A cancelled or failed result changes no slot but still runs the checks below.
        if (resultCode == (int)Android.App.Result.Ok)
        {
            Bitmap bmp;

            if (requestCode == RESULT_CAPTURE_CAMERA)
            {
                // The camera photo is loaded from the saved file and resized against the screen
                // size by the helper.
                int screenHeight = Resources.DisplayMetrics.HeightPixels;
                int screenWidth = Resources.DisplayMetrics.WidthPixels;

                using (bmp = StaticHelper.LoadAndResizeBitmap(mCurrentPicURI.Path, screenWidth, screenHeight))
                {
                    // The slot's image view is the child at Tag minus one, matching the order
                    // SetEmptyPhotoViews added them.
                    ImageView imageView = (ImageView)llPhotosStack.GetChildAt(mCurrentPickingViewTag - 1);
                    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                    imageView.SetImageBitmap(bmp);

                    byte[] bitmapData;

                    using (var stream = new MemoryStream())
                    {
                        // JPEG at quality 50 is what gets uploaded; the bitmap itself is only for
                        // display.
                        bmp.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                        bitmapData = stream.ToArray();
                    }

                    mPhotos[mCurrentPickingViewTag - 1] = bmp;
                    mPhotosToUpload[mCurrentPickingViewTag - 1] = bitmapData;
                }
            }
            else
            {
                // A library pick is decoded at full size for compression, while the image view
                // shows a copy scaled down to the screen size.
                Android.Net.Uri selectedImageUri = data.Data;

                using (System.IO.Stream input = Android.App.Application.Context.ContentResolver.OpenInputStream(selectedImageUri))
                {
                    using (bmp = BitmapFactory.DecodeStream(input))
                    {
                        byte[] bitmapData;

                        using (var stream = new MemoryStream())
                        {
                            bmp.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                            bitmapData = stream.ToArray();
                        }

                        ImageView imageView = (ImageView)llPhotosStack.GetChildAt(mCurrentPickingViewTag - 1);
                        imageView.SetScaleType(ImageView.ScaleType.CenterCrop);

                        int screenHeight = Resources.DisplayMetrics.HeightPixels;
                        int screenWidth = Resources.DisplayMetrics.WidthPixels;
                        imageView.SetImageBitmap(ImageHelper.ScaleDownBitmap(bmp, screenWidth, screenHeight));

                        mPhotos[mCurrentPickingViewTag - 1] = bmp;
                        mPhotosToUpload[mCurrentPickingViewTag - 1] = bitmapData;
                    }
                }
            }

            // An existing consultation, outside the wizard and with a status above zero, switches
            // to uploading the new photos instead of booking.
            if (mConsultation.Status > 0 && this.AWController == null)
            {
                mResumingUpload = true;
                btnBook.Text = AppLocalization.Labels.common_uploadPhotosBtn;
                btnBook.EnableButton();
            }
        }

        // UpdateRequest repeats this check.
        CheckIfAllowNext();

        UpdateRequest();
    }

    /// <summary>
    /// Rebuilds one tappable image view per slot, showing any known bitmap or a stored server
    /// photo, warns when stored photos are missing, and hides the row when there are no slots.
    /// </summary>
    private void SetEmptyPhotoViews()
    {
        if (llPhotosStack.ChildCount > 0)
        {
            llPhotosStack.RemoveAllViews();
        }

        int foundPhotos = 0;

        // Slots are numbered from 1, and that number is stored in each view's Tag.
        for (int i = 1; i <= mRequestPhotosAllowed; i++)
        {
            ImageView imageView = new ImageView(mActivity);

            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            // Each slot gets 5 px side margins and an equal weight, so the slots share the row's
            // width.
            layoutParams.SetMargins(5, 0, 5, 0);
            layoutParams.Weight = 1;

            imageView.LayoutParameters = layoutParams;
            imageView.Background = mActivity.GetDrawable(Resource.Drawable.gray_round_border);
            imageView.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.ic_camera));
            imageView.SetScaleType(ImageView.ScaleType.Center);
            imageView.Tag = i;
            imageView.Enabled = true;
            imageView.Clickable = true;

            // Bitmaps already in mPhotos are shown again, so a rebuild keeps photos picked
            // earlier.
            if (mPhotos != null)
            {
                if (mPhotos.ElementAtOrDefault(i - 1) != null)
                {
                    imageView.SetImageBitmap(mPhotos.ElementAt(i - 1));
                }
            }

            bool isPhotoEmpty = true;

            if (mConsultation != null)
            {
                // Stored photos fill the first Photos.Count slots only when the status is not
                // Sent; they are base64 text decoded into bitmaps.
                if (mConsultation.Status != ConsultationStatus.Sent)
                {
                    if (mConsultation.Photos != null)
                    {
                        if (i <= mConsultation.Photos.Count)
                        {
                            isPhotoEmpty = false;
                            foundPhotos++;

                            byte[] encodedBytes = System.Convert.FromBase64String(mConsultation.Photos[i - 1].Photo);

                            BitmapFactory.Options opts = new BitmapFactory.Options();

                            // The view was just created and not yet measured, so these measured
                            // sizes are 0 here.
                            int width = imageView.MeasuredWidth;

                            opts.OutHeight = imageView.MeasuredHeight;
                            opts.OutWidth = imageView.MeasuredWidth;

                            opts.InSampleSize = TelleLio.AndroidNS.Helpers.StaticHelper.CalculateInSampleSize(opts, width, width);

                            Bitmap decodedBitmap = BitmapFactory.DecodeByteArray(encodedBytes, 0, encodedBytes.Length, opts);

                            imageView.SetImageBitmap(decodedBitmap);

                            // The stored photo goes into mPhotos, so a preview and the resume
                            // check see it, but it has no upload bytes.
                            mPhotos[i - 1] = decodedBitmap;
                        }
                    }
                }
            }

            // isPhotoEmpty and imageView are declared inside the loop, so each handler keeps its
            // own slot's values. In the wizard or on an empty slot a tap picks a photo; otherwise
            // it opens the preview.
            imageView.Click += (s, e) =>
            {
                //In Wizard must pick photos or if the view has no photos
                if (this.AWController != null || isPhotoEmpty)
                {
                    SetRequestPhoto(imageView, null);
                }
                else
                {
                    ViewPhoto(imageView);
                }
            };

            llPhotosStack.AddView(imageView);
        }

        // Fewer stored photos than slots, when the consultation has a photo list, shows a long
        // warning toast.
        if (mConsultation.Status != ConsultationStatus.Sent)
        {
            if (mConsultation.Photos != null)
            {
                if (foundPhotos < mRequestPhotosAllowed)
                {
                    mActivity.ToastMessage(AppLocalization.Messages.consult_incomplete_warning, ToastMessageStatus.Warning, ToastLength.Long);
                }
            }
        }

        // With no slots the row is hidden entirely.
        if (mRequestPhotosAllowed == 0)
        {
            llPhotosStack.Visibility = ViewStates.Gone;
        }
    }

    /// <summary>
    /// Opens the preview over flSheetContainer with all slot bitmaps and the tapped slot's
    /// zero-based index; the back stack entry lets back return here.
    /// </summary>
    private void ViewPhoto(ImageView pImageView)
    {
        int index = (int)pImageView.Tag;

        if (mPhotos != null)
        {
            FragmentTransaction t = Activity.SupportFragmentManager.BeginTransaction();
            t.Replace(Resource.Id.flSheetContainer, new PreviewPhotosFragment(mPhotos.ToList(), index - 1), "Preview");
            t.AddToBackStack("photoPreviewFragment");
            t.Commit();
        }
    }

    /// <summary>
    /// A chat appears only when there is a real recipient: the staff chosen in the wizard, or the
    /// employee assigned to the consultation. An EmployeeId of 0 means none was chosen and gives no
    /// chat. Each call replaces the chat that flChat already holds.
    /// </summary>
    private void SetChatWindow()
    {
        APPUser recipient = new APPUser();
        if (AWController != null)
        {
            if (AWController.mRequestItem != null)
            {
                if (AWController.mRequestItem.Staff != null)
                {
                    if (AWController.mRequestItem.Staff.EmployeeId != 0)
                    {
                        recipient = new APPUser(AWController.mRequestItem.Staff);
                    }
                }
            }
        }
        else if (mConsultation.SelectedEmployee != null)
        {
            recipient = new APPUser(mConsultation.SelectedEmployee);
        }

        if (recipient != null)
        {
            if (recipient.UserId > 0)
            {
                // The chat gets the consultation id and its stored messages.
                mChatFragment = new ChatFragment(recipient, null, this.mConsultation.ServiceConsultationId, this.mConsultation.Messages, false);

                // The child fragment manager keeps the chat nested in this fragment, and Replace
                // drops any chat already in flChat.
                FragmentTransaction t = this.ChildFragmentManager.BeginTransaction();

                t.Replace(Resource.Id.flChat, mChatFragment, "ChatFragment");

                t.Commit();
            }
        }
    }

    //Only call when making changes to the selected service/location
    private void UpdateRequest()
    {
        CheckIfAllowNext();
    }

    /// <summary>
    /// Builds the submission from mConsultation and the chat's displayed messages, choosing an
    /// employee in wizard mode.
    /// </summary>
    public SubmitInAppConsultationRequest CreateRequest()
    {
        SubmitInAppConsultationRequest request = new SubmitInAppConsultationRequest();
        request.ServiceId = mConsultation.Service.ServiceId;
        // A consultation without a location sends 0 as the location id.
        request.LocationId = mConsultation.Location != null ? mConsultation.Location.LocationId : 0;
        request.Address = mConsultation.Address;
        request.IsMobile = mConsultation.IsMobileService;

        if (mChatFragment != null)
        {
            request.Messages = mChatFragment.GetDisplayedMessages();
        }

        if (this.AWController != null)
        {
            if (this.AWController.mRequestItem != null)
            {
                if (this.AWController.mRequestItem.Staff != null)
                {
                    // The staff picked in the wizard is used when its EmployeeId is not 0;
                    // otherwise the service's first consultation employee, if any, is sent.
                    if (this.AWController.mRequestItem.Staff.EmployeeId != 0)
                    {
                        request.SelectedEmployeeId = this.AWController.mRequestItem.Staff.EmployeeId;
                    }
                    else
                    {
                        if (AWController.mService.ConsultationEmployees != null && AWController.mService.ConsultationEmployees.Count > 0)
                        {
                            request.SelectedEmployeeId = AWController.mService.ConsultationEmployees.First().EmployeeId;
                        }
                    }
                }
            }
        }

        return request;
    }

    /// <summary>
    /// The single progress view is removed before being added, because a view can have only one
    /// parent and adding it a second time throws.
    /// </summary>
    public void ShowProgressBar()
    {
        if (llProgressContainer.ChildCount > 0)
        {
            llProgressContainer.RemoveAllViews();
        }

        llProgressContainer.AddView(mProgressView);
        llProgressContainer.Visibility = ViewStates.Visible;
    }

    /// <summary>
    /// Clears the shared progress view so the next ShowProgressBar can add it again.
    /// </summary>
    public void RemoveProgressBar()
    {
        if (llProgressContainer.ChildCount > 0)
        {
            llProgressContainer.RemoveAllViews();
        }

        llProgressContainer.Visibility = ViewStates.Gone;
    }

    /// <summary>
    /// Called from pool threads. Each progress-bar step is posted to the UI thread, and the worker
    /// waits on its TaskCompletionSource until the step has run, so the bar's states and the
    /// uploads happen in order.
    /// </summary>
    public async Task QueueUpload()
    {
        try
        {
            // Both fractions are reset so a second upload starts its bar from zero.
            mCurrentUploadProgress = 0;
            mCompletedUploadProgress = 0;

            TaskCompletionSource<bool> startProgressTCS = new TaskCompletionSource<bool>();

            mActivity.RunOnUiThread(() => {
                // The wizard's own progress bar is used when there is a controller, this
                // fragment's otherwise.
                if (AWController != null)
                {
                    AWController.ShowProgressBar();
                    AWController.mProgressView.ShowProgress(AppLocalization.Labels.common_preparingToSend);
                }
                else
                {
                    ShowProgressBar();
                    mProgressView.ShowProgress(AppLocalization.Labels.common_preparingToSend);
                }
                startProgressTCS.TrySetResult(true); ;
            });

            startProgressTCS.Task.Wait();

            int uploadSuccessCount = 0;
            int actualUploadAttempt = 0;

            TaskCompletionSource<bool> initiateUploadProgress = new TaskCompletionSource<bool>();

            mActivity.RunOnUiThread(() => {
                if (AWController != null)
                {
                    AWController.mProgressView.ShowProgress(AppLocalization.Labels.common_uploadPhotos);
                }
                else
                {
                    mProgressView.ShowProgress(AppLocalization.Labels.common_uploadPhotos);
                }
                initiateUploadProgress.TrySetResult(true); ;
            });

            initiateUploadProgress.Task.Wait();

            // Photos are sent one at a time in slot order, skipping empty slots; attempts and
            // successes are counted.
            foreach (byte[] bytes in mPhotosToUpload)
            {
                if (bytes != null)
                {
                    actualUploadAttempt++;

                    // The file name is made unique from the current tick count.
                    string fileName = "Lannenix_Appointment_" + string.Format("{0}.png", DateTime.Now.Ticks);
                    string mimeType = "image/png";

                    SvcReturn ret = await WebHandler.Instance.UploadPhotoFor(BookItApp.Auth, this, fileName, mimeType, bytes, null, this.mConsultation.ServiceConsultationId);

                    if (ret != null)
                    {
                        if (ret.Success)
                        {
                            uploadSuccessCount++;
                        }
                    }
                }
            }

            TaskCompletionSource<bool> finalUploadProgress = new TaskCompletionSource<bool>();

            mActivity.RunOnUiThread(() =>
            {
                if (AWController != null)
                {
                    AWController.mProgressView.FinishProgress();
                    AWController.RemoveProgressBar();
                }
                else
                {
                    mProgressView.FinishProgress();
                    RemoveProgressBar();
                }

                // The toast appears only when resuming: success when every attempt succeeded, so
                // zero attempts also counts as complete, and failure otherwise.
                if (mResumingUpload)
                {
                    if (actualUploadAttempt == uploadSuccessCount)
                    {
                        mActivity.ToastMessage(BookItCore.AppLocalization.Labels.common_uploadComplete, ToastMessageStatus.Success, ToastLength.Short);
                    }
                    else
                    {
                        mActivity.ToastMessage(BookItCore.AppLocalization.Labels.common_uploadFailed, ToastMessageStatus.Error, ToastLength.Short);
                    }
                }
                finalUploadProgress.TrySetResult(true); ;
            });

            finalUploadProgress.Task.Wait();
        }
        catch (Exception e)
        {
            // Any exception ends the upload with a generic alert on the UI thread.
            if (mActivity != null)
            {
                mActivity.RunOnUiThread(() => {

                    string content = "An error occurred attempting to upload your photos. Please try again later. ";

                    mActivity.Alert("Error", content);
                });
            }
        }
    }

    /// <summary>
    /// Receives the bytes sent so far for the current photo and turns them into a share of all
    /// bytes. With photos of 600 and 400 bytes, 300 gives 0.3 and 600 gives 0.6. The second photo's
    /// first report of 100 gives 0.1, below 0.6, so 0.6 is banked as completed. The next report of
    /// 200 then gives 0.2 + 0.6 = 0.8.
    /// </summary>
    public void UploadProgress(long bytesUploaded, long totalBytes)
    {
        double lastUploadProgress = bytesUploaded / ((double)this.mTotalBytesToStream);
        lastUploadProgress += mCompletedUploadProgress;

        if (lastUploadProgress > mCurrentUploadProgress)
        {
            // This sets the current value to the new total.
            mCurrentUploadProgress += (lastUploadProgress - mCurrentUploadProgress);
        }
        else
        {
            this.mCompletedUploadProgress = this.mCurrentUploadProgress;
        }

        TaskCompletionSource<bool> taskProgress = new TaskCompletionSource<bool>();

        mActivity.RunOnUiThread(() =>
        {
            if (AWController != null)
            {
                // The bar receives whole percent, for example 0.8 becomes 80.
                AWController.mProgressView.SetProgress((int)(mCurrentUploadProgress * 100), true);
            }
            else
            {
                mProgressView.SetProgress((int)(mCurrentUploadProgress * 100), true);
            }

            taskProgress.TrySetResult(true);
        });

        // The upload thread waits until the bar has been updated before continuing.
        taskProgress.Task.Wait();
    }

    public override void OnPause()
    {
        base.OnPause();

        // Leaving the page records the consultation as read, as OnResumeFragment does.
        TelleLio.AndroidNS.Helpers.Data.UpdateLastReadFor(0, this.mConsultation.ServiceConsultationId);
    }
}
