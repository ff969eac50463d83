/*
 * Lets an administrator write a new post or edit an existing one, then sends it to the server and
 * uploads the draft's picked media file. OnCreateView builds a BIUploadDraft from the fragment
 * arguments. OnViewCreated then loads the option lists and, when editing, the stored post, and
 * hands off to InitFields, InitHandlers and CommonInit in that order. The draft, mResourceList and
 * tvCurrentPicker are shared by every step. tvCurrentPicker must point at a text field before
 * OnDateSet or OnTimeSet runs, because those callbacks write into it. "Save draft" copies the form
 * into the local draft store, while the post button sends a create or update request and then
 * uploads pending files on a background thread, reporting progress through ProgressView.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using Google.Android.Material.DatePicker;
using Google.Android.Material.TextField;
using Google.Android.Material.TimePicker;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedCore;
using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.WebServices;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Acts as its own date and time picker listener, so every dialog opened here calls back into
    /// OnDateSet or OnTimeSet. It is also the WebServiceUploadCallbacks handed to UploadPostFile,
    /// which is how UploadProgress gets called.
    /// </summary>
    public class AdminPostFragment : Android.App.Fragment, DatePickerDialog.IOnDateSetListener, TimePickerDialog.IOnTimeSetListener, WebServiceUploadCallbacks


    {
        /// <summary>
        /// Taken from TelleLioApp.Auth in OnCreateView and passed to every WebHandler call, so it
        /// must be set before any server request.
        /// </summary>
        LocalAuth mAuth;
        TextView tvHeaderTitle;

        ScrollView svPage;
        private TextView tvDialogPost;

        Spinner spnSections, spnAlbums;
        ViewPager vpThumbnails;
        EditText txtTitle, txtContent, txtCode, txtLink;
        RadioButton rbtnPublic, rbtnPrivate;
        EditText txtPrice;
        TextInputLayout tilPrice;
        CheckBox chkPush, chkSms;
        EditText txtPushContent;
        Spinner spnRecipients;
        CheckBox chkDelayed;
        LinearLayout llAutoUpload, llDatePick, llTimePick;
        TextView tvDatePick, tvTimePick;
        Button btnSaveDraft;
        TextView tvExpiryDatePick, tvExpiryTimePick;
        LinearLayout llExpiryTimePick, llExpiryDatePick, llExpiry;
        CheckBox chkExpiry;
        LinearLayout llExpiryMaster;
        LinearLayout llRecipientsMaster;
        EditText txtPromoPrice;
        TextInputLayout tilPromoPrice;
        LinearLayout llLandingMaster, llLanding;
        Spinner spnLandingPage;
        LinearLayout llManualDateMaster, llManualDate;
        TextView tvManualDatePick;
        LinearLayout llManualDateRangeMaster, llManualDateRange;
        LinearLayout llRangeDatePickStart;
        TextView tvRangeDatePickStart;
        LinearLayout llRangeDatePickEnd;
        private TextView tvRangeDatePickEnd;
        Spinner spnActionButton, spnService;
        RadioGroup rgDiscount;
        RadioButton rbtnDiscountD, rbtnDiscountP;
        TextInputLayout tilDiscount;
        EditText txtDiscount;
        TextInputLayout tilDiscountCode;
        EditText txtDiscountCode;
        LinearLayout llPublicPrivateMaster;
        RadioGroup rgVisibility;
        private TextInputLayout tilContent, tilPushContent;
        private LinearLayout llNotificationMaster;

        private LinearLayout llPreview;

        /// <summary>
        /// Wrapper rows around the spinners; the section init methods show or hide these rows
        /// rather than the spinners themselves.
        /// </summary>
        LinearLayout llspnAlbums, llspnService, llspnPostSection, llspnPostRecipients, llspnRecipientPart2, llspnActionButton;

        /// <summary>
        /// Created in OnViewCreated and driven from QueueUpload, which runs off the UI thread and
        /// therefore reaches it only through Activity.RunOnUiThread.
        /// </summary>
        ProgressContainerView ProgressView;

        /// <summary>
        /// Working copy of the form. It is filled from the arguments, then from the server post
        /// when editing, then from the controls on save or post, and the same object is passed on
        /// to the uploads.
        /// </summary>
        private BIUploadDraft draft;
        /// <summary>
        /// Holds the single entry built in OnViewCreated. ResourceId 0 means the file is waiting to
        /// be uploaded, 1 means there is no file, and -1 is set after a successful upload so a
        /// later count skips the entry.
        /// </summary>
        private List<ResourceInfo> mResourceList;
        /// <summary>
        /// Filled in OnViewCreated and bound to the spinners in InitFields. SaveDraft and the
        /// action-button handler use spinner positions as indexes into these same lists, so each
        /// list and its spinner must stay in step.
        /// </summary>
        private List<string> sections, albums, recipientOptions,
            loyaltyLevels, clients, services, appointmentActivity, landingPages, actionButtons;

        /// <summary>
        /// The text field the next OnDateSet or OnTimeSet call writes into. Click handlers and
        /// InitFields set it just before opening a picker or calling a callback, so a stale value
        /// would send the text to the wrong field.
        /// </summary>
        private TextView tvCurrentPicker;
        /// <summary>
        /// Totals rebuilt from scratch by CalculateUploadInfo on every call; the resource count
        /// appears in the upload progress text and in the final dialog.
        /// </summary>
        private long mTotalBytesToStream = 0L;
        private int mTotalResourceToUpload = 0;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// A public parameterless constructor lets Android re-create the fragment by reflection.
        /// </summary>
        public AdminPostFragment() { }

        public override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Builds the draft from the arguments and inflates the layout. The view is returned
        /// without data; filling it is left to OnViewCreated.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
                                         Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            mAuth = TelleLioApp.Auth;
            // The upload popup hands on its choice as "draft", the post history the post to edit as "postId".
            draft = Arguments?.GetString("draft") is string json ? JsonConvert.DeserializeObject<BIUploadDraft>(json) : new BIUploadDraft();
            // long.Parse throws on text that is not a number. A postId argument replaces any
            // PostId carried in the draft JSON, and a PostId above zero later switches the
            // fragment into edit mode.
            if (Arguments?.GetString("postId") is string postId)
                draft.PostId = long.Parse(postId);

            // Inflating through a cloned inflater gives this layout the Theme_Design_Light style
            // without changing the hosting activity's theme.
            Context contextThemeWrapper = new ContextThemeWrapper(Activity, Resource.Style.Theme_Design_Light);
            LayoutInflater localInflater = inflater.CloneInContext(contextThemeWrapper);

            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            return localInflater.Inflate(Resource.Layout.admin_post_base_layout, container, false);
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it. Every view field is looked up only after
        /// the server calls finish, which means nothing that reads those fields may run before
        /// InitFields at the end.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            tvHeaderTitle = view.FindViewById<TextView>(Resource.Id.tvHeaderTitle);

            tvDialogPost = view.FindViewById<TextView>(Resource.Id.tvDialogPost);

            tvDialogPost.Click += TvDialogPost_Click;
            var ivHeaderLogo = view.FindViewById<TextView>(Resource.Id.tvClose);

            // The close label reuses HomeActivity's menu-logo handler; the cast throws
            // InvalidCastException if another activity hosts this fragment.
            ivHeaderLogo.Click += ((HomeActivity)Activity).IvMenuLogo_Click;

            // The draft's picked file goes in with ResourceId 0, so it is uploaded with the post;
            // a draft without a file (a text post, a post being edited) has nothing to send (1).
            mResourceList = new List<ResourceInfo>();
            //Adding the old resource first
            mResourceList.Add(new ResourceInfo()
            {
                LocalPath = draft.FileUrl,
                ResourceType = draft.MediaType,
                ResourceId = draft.FileUrl == null ? 1 : 0
            });

            // The pager shows mResourceList through UploadMediaAdapter; the upload code later
            // changes ResourceId on the same entries.
            vpThumbnails = view.FindViewById<ViewPager>(Resource.Id.vpThumbnails);
            vpThumbnails.NestedScrollingEnabled = true;
            UploadMediaAdapter uMediaAdapter = new UploadMediaAdapter(Activity, mResourceList);
            vpThumbnails.Adapter = uMediaAdapter;

            //content related information
            var progress = StaticHelper.GetLoadingDialog(Context);
            // The lists are fetched one after another while the loading dialog is up. The order of
            // the sections list matters, because its positions are used as section numbers in
            // CommonInit and as PostType in the post request.
            SharedCore.Core core = new Core();
            sections = await core.GetSections();

            albums = await core.GetGalleries();

            recipientOptions = await core.GetRecipientOptions();

            loyaltyLevels = await core.GetRecipientsByLoyalty();
            appointmentActivity = await core.GetRecipientsByAppointment();
            services = await core.GetRecipientsByService();
            clients = await core.GetRecipientsByName();

            landingPages = await core.GetLandingPages();

            actionButtons = await core.GetActionButtons();

            // A post opened from the post history is loaded into the draft the form shows (the
            // section is the post type).
            if (draft.PostId > 0 && (await WebHandler.Instance.GetPost(mAuth, draft.PostId, 0))?.Posts?.FirstOrDefault() is BIPost post)
            {
                draft.Title = post.Title;
                draft.Content = post.Body;
                draft.Code = post.Code;
                draft.Link = post.Link;
                draft.Section = (int)post.PostType;
                draft.PublicContent = post.IsPublic;
                draft.ContentPrice = post.Price;
                draft.AlbumId = post.GalleryId;
                draft.Album = post.GalleryName;
                // A post counts as expiring exactly when it has an ExpireOn value; that value
                // becomes the expiry InitFields shows.
                draft.Expires = post.ExpireOn != null;
                draft.Expiry = post.ExpireOn;
                // PromoDiscountDollar is a nullable flag; null is treated as a percentage
                // discount, and a null PromoDiscount becomes 0.
                draft.DiscountIsDollarValue = post.PromoDiscountDollar == true;
                draft.Discount = post.PromoDiscount ?? 0;
            }
            // Dismissed only after the post lookup, so the dialog covers the whole loading phase
            // before any field is bound.
            progress.Dismiss();

            // Every id must exist in admin_post_base_layout; FindViewById returns null for a
            // missing id, which would make the later Init methods throw.
            spnSections = view.FindViewById<Spinner>(Resource.Id.spnSections);
            spnAlbums = view.FindViewById<Spinner>(Resource.Id.spnAlbums);
            spnRecipients = view.FindViewById<Spinner>(Resource.Id.spnRecipients);
            txtTitle = view.FindViewById<EditText>(Resource.Id.txtTitle);
            txtContent = view.FindViewById<EditText>(Resource.Id.txtContent);
            txtCode = view.FindViewById<EditText>(Resource.Id.txtCode);
            txtLink = view.FindViewById<EditText>(Resource.Id.txtLink);
            rbtnPrivate = view.FindViewById<RadioButton>(Resource.Id.rbtnPrivate);
            rbtnPublic = view.FindViewById<RadioButton>(Resource.Id.rbtnPublic);
            txtPrice = view.FindViewById<EditText>(Resource.Id.txtPrice);
            tilPrice = view.FindViewById<TextInputLayout>(Resource.Id.tilPrice);
            chkPush = view.FindViewById<CheckBox>(Resource.Id.chkPush);
            chkSms = view.FindViewById<CheckBox>(Resource.Id.chkSms);
            txtPushContent = view.FindViewById<EditText>(Resource.Id.txtPushContent);
            chkDelayed = view.FindViewById<CheckBox>(Resource.Id.chkDelayed);
            llAutoUpload = view.FindViewById<LinearLayout>(Resource.Id.llAutoUpload);
            llDatePick = view.FindViewById<LinearLayout>(Resource.Id.llDatePick);
            llTimePick = view.FindViewById<LinearLayout>(Resource.Id.llTimePick);
            tvDatePick = view.FindViewById<TextView>(Resource.Id.tvDatePick);
            tvTimePick = view.FindViewById<TextView>(Resource.Id.tvTimePick);
            btnSaveDraft = view.FindViewById<Button>(Resource.Id.btnSaveDraft);
            tvExpiryDatePick = view.FindViewById<TextView>(Resource.Id.tvExpiryDatePick);
            tvExpiryTimePick = view.FindViewById<TextView>(Resource.Id.tvExpiryTimePick);
            llExpiryTimePick = view.FindViewById<LinearLayout>(Resource.Id.llExpiryTimePick);
            llExpiryDatePick = view.FindViewById<LinearLayout>(Resource.Id.llExpiryDatePick);
            llExpiry = view.FindViewById<LinearLayout>(Resource.Id.llExpiry);
            chkExpiry = view.FindViewById<CheckBox>(Resource.Id.chkExpiry);
            llExpiryMaster = view.FindViewById<LinearLayout>(Resource.Id.llExpiryMaster);
            llRecipientsMaster = view.FindViewById<LinearLayout>(Resource.Id.llRecipientsMaster);
            txtPromoPrice = view.FindViewById<EditText>(Resource.Id.txtPromoPrice);
            tilPromoPrice = view.FindViewById<TextInputLayout>(Resource.Id.tilPromoPrice);
            llLandingMaster = view.FindViewById<LinearLayout>(Resource.Id.llLandingMaster);
            llLanding = view.FindViewById<LinearLayout>(Resource.Id.llLanding);
            spnLandingPage = view.FindViewById<Spinner>(Resource.Id.spnLandingPage);
            llManualDateMaster = view.FindViewById<LinearLayout>(Resource.Id.llManualDateMaster);
            llManualDate = view.FindViewById<LinearLayout>(Resource.Id.llManualDate);
            llManualDateRangeMaster = view.FindViewById<LinearLayout>(Resource.Id.llManualDateRangeMaster);
            llManualDateRange = view.FindViewById<LinearLayout>(Resource.Id.llManualDateRange);
            tvManualDatePick = view.FindViewById<TextView>(Resource.Id.tvManualDatePick);

            llRangeDatePickStart = view.FindViewById<LinearLayout>(Resource.Id.llRangeDatePickStart);
            tvRangeDatePickStart = view.FindViewById<TextView>(Resource.Id.tvRangeDatePickStart);
            llRangeDatePickEnd = view.FindViewById<LinearLayout>(Resource.Id.llRangeDatePickEnd);
            tvRangeDatePickEnd = view.FindViewById<TextView>(Resource.Id.tvRangeDatePickEnd);

            spnActionButton = view.FindViewById<Spinner>(Resource.Id.spnActionButton);
            spnService = view.FindViewById<Spinner>(Resource.Id.spnService);
            rgDiscount = view.FindViewById<RadioGroup>(Resource.Id.rgDiscount);
            rbtnDiscountD = view.FindViewById<RadioButton>(Resource.Id.rbtnDiscountD);
            rbtnDiscountP = view.FindViewById<RadioButton>(Resource.Id.rbtnDiscountP);
            tilDiscount = view.FindViewById<TextInputLayout>(Resource.Id.tilDiscount);
            txtDiscount = view.FindViewById<EditText>(Resource.Id.txtDiscount);
            tilDiscountCode = view.FindViewById<TextInputLayout>(Resource.Id.tilDiscountCode);
            txtDiscountCode = view.FindViewById<EditText>(Resource.Id.txtDiscountCode);
            llPublicPrivateMaster = view.FindViewById<LinearLayout>(Resource.Id.llPublicPrivateMaster);
            rgVisibility = view.FindViewById<RadioGroup>(Resource.Id.rgVisibility);
            tilContent = view.FindViewById<TextInputLayout>(Resource.Id.tilContent);
            tilPushContent = view.FindViewById<TextInputLayout>(Resource.Id.tilPushContent);
            llNotificationMaster = view.FindViewById<LinearLayout>(Resource.Id.llNotificationMaster);

            llPreview = view.FindViewById<LinearLayout>(Resource.Id.llPreview);

            llspnAlbums = view.FindViewById<LinearLayout>(Resource.Id.llspnAlbums);
            llspnPostSection = view.FindViewById<LinearLayout>(Resource.Id.llspnPostSection);
            llspnService = view.FindViewById<LinearLayout>(Resource.Id.llspnService);
            llspnPostRecipients = view.FindViewById<LinearLayout>(Resource.Id.llspnPostRecipients);
            llspnRecipientPart2 = view.FindViewById<LinearLayout>(Resource.Id.llspnRecipientPart2);
            llspnActionButton = view.FindViewById<LinearLayout>(Resource.Id.llspnActionButton);

            ProgressView = new ProgressContainerView(Context);

            // InitFields sets values and selections before InitHandlers attaches listeners, so
            // filling the form does not trigger the toggles. CommonInit then lays out the form
            // once for the current section.
            InitFields();
            InitHandlers();
            CommonInit();
        }

        private void DisabledPostButtons()
        {
            tvDialogPost.Enabled = false;
            btnSaveDraft.Enabled = false;
        }

        /// <summary>
        /// Called after every outcome of the post button, including failures and uploads that are
        /// still running in the background.
        /// </summary>
        private void EnabledPostButtons()
        {
            tvDialogPost.Enabled = true;
            btnSaveDraft.Enabled = true;
        }

        /// <summary>
        /// Binds the six option spinners, copies the draft into the controls, selects saved
        /// options, and fills every date and time text through the picker callbacks so the texts
        /// are in the formats SaveDraft parses back.
        /// </summary>
        private void InitFields()
        {
            // Each of the six blocks follows the same pattern: an ArrayAdapter over one of the
            // lists loaded in OnViewCreated, using the platform's simple drop-down item layout.
            Spinner spinner1 = spnSections;
            Activity activity3 = Activity;
            int resource3 = Android.Resource.Layout.SimpleSpinnerDropDownItem;
            List<string> objects3 = sections;
            spinner1.Adapter = new ArrayAdapter<String>((Context)activity3, resource3, objects3);
            Spinner spinner2 = spnAlbums;
            Activity activity1 = Activity;
            int resource1 = Android.Resource.Layout.SimpleSpinnerDropDownItem;
            List<string> objects1 = albums;
            spinner2.Adapter = new ArrayAdapter<String>((Context)activity1, resource1, objects1);
            Spinner spinner3 = spnRecipients;
            Activity activity2 = Activity;
            int resource2 = Android.Resource.Layout.SimpleSpinnerDropDownItem;
            List<string> objects2 = recipientOptions;
            spinner3.Adapter = new ArrayAdapter<String>((Context)activity2, resource2, objects2);
            Spinner spinner4 = spnActionButton;
            Activity activity4 = Activity;
            int resource4 = Android.Resource.Layout.SimpleSpinnerDropDownItem;
            List<string> objects4 = actionButtons;
            spinner4.Adapter = new ArrayAdapter<String>((Context)activity4, resource4, objects4);
            Spinner spinner5 = spnLandingPage;
            Activity activity5 = Activity;
            int resource5 = Android.Resource.Layout.SimpleSpinnerDropDownItem;
            List<string> objects5 = landingPages;
            spinner5.Adapter = new ArrayAdapter<String>((Context)activity5, resource5, objects5);
            Spinner spinner6 = spnService;
            Activity activity6 = Activity;
            int resource6 = Android.Resource.Layout.SimpleSpinnerDropDownItem;
            List<string> objects6 = services;
            spinner6.Adapter = new ArrayAdapter<String>((Context)activity6, resource6, objects6);

            //the standard params are for maximum draft recovery
            //users should be able to go back and forth and we should keep their text
            txtTitle.Text = !string.IsNullOrEmpty(draft.Title) ? draft.Title : "";
            txtContent.Text = !string.IsNullOrEmpty(draft.Content) ? draft.Content : "";
            txtCode.Text = !string.IsNullOrEmpty(draft.Code) ? draft.Code : "";
            txtLink.Text = !string.IsNullOrEmpty(draft.Link) ? draft.Link : "";
            // Both radio buttons are set explicitly. No listener is attached yet, so
            // PublicPrivateToggle does not run here, which is why the price field's visibility is
            // set by hand just below.
            rbtnPrivate.Checked = !draft.PublicContent;
            rbtnPublic.Checked = draft.PublicContent;
            // ContentPrice and PromoPrice are nullable; a new draft has none and shows 0.00.
            txtPrice.Text = draft.ContentPrice.GetValueOrDefault().ToString("0.00");
            chkPush.Checked = draft.PushEnabled;
            chkSms.Checked = draft.SmsEnabled;
            txtPushContent.Text = !string.IsNullOrEmpty(draft.PushContent) ? draft.PushContent : "";
            chkDelayed.Checked = draft.DelayedUpload;
            chkExpiry.Checked = draft.Expires;
            txtPromoPrice.Text = draft.PromoPrice.GetValueOrDefault().ToString("0.00");

            // Dollar discounts show two decimals, for example 5 becomes "5.00". Percentages use
            // the default format, and because SaveDraft stores a percentage divided by 100, a
            // typed 15 comes back as "0.15".
            txtDiscount.Text = !draft.DiscountIsDollarValue ? draft.Discount.ToString() : draft.Discount.ToString("0.00");
            // Only shows the price field; for public content it keeps the visibility the layout
            // gives it.
            if (rbtnPrivate.Checked)
            {
                tilPrice.Visibility = ViewStates.Visible;
            }
            // The saved section number is used directly as the spinner position; 0 keeps the
            // spinner's default first item.
            if (draft.Section != 0)
            {
                spnSections.SetSelection(draft.Section);
            }
            if (!string.IsNullOrEmpty(draft.Album))
            {
                // The album is matched by its name, the same text SaveDraft stores from
                // albums[position].
                spnAlbums.SetSelection(albums.FindIndex(s => s == draft.Album));
            }
            if (!string.IsNullOrEmpty(draft.RecipientOption))
            {
                spnRecipients.SetSelection(recipientOptions.FindIndex(s => s == draft.RecipientOption));
            }
            // Only hides the scheduling row; when delayed upload is on, the layout's own
            // visibility stands.
            if (!chkDelayed.Checked)
            {
                llAutoUpload.Visibility = ViewStates.Gone;
            }
            llExpiry.Visibility = chkExpiry.Checked ? ViewStates.Visible : ViewStates.Gone;

            // A stored upload time is shown; otherwise the current time is. The callbacks are
            // called directly with a null picker after pointing tvCurrentPicker at each field.
            // Java Calendar months start at 0, and OnDateSet adds 1, so month field 2 is shown as
            // March.
            if (draft.UploadDateTime != null && draft.UploadDateTime != DateTime.MinValue)
            {
                var cal = StaticHelper.GetJavaCalendarForDate(draft.UploadDateTime.Value);
                tvCurrentPicker = tvTimePick;
                OnTimeSet(null,
                    cal.Get(Java.Util.CalendarField.HourOfDay),
                    cal.Get(Java.Util.CalendarField.Minute));
                tvCurrentPicker = tvDatePick;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }
            else
            {
                var cal = Java.Util.Calendar.Instance;
                tvCurrentPicker = tvTimePick;
                OnTimeSet(null,
                    cal.Get(Java.Util.CalendarField.HourOfDay),
                    cal.Get(Java.Util.CalendarField.Minute));
                tvCurrentPicker = tvDatePick;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }

            // Expiry follows the same pattern as the upload time: the stored value if there is
            // one, otherwise now.
            if (draft.Expiry != null && draft.Expiry != DateTime.MinValue)
            {
                var cal = StaticHelper.GetJavaCalendarForDate(draft.Expiry.Value);
                tvCurrentPicker = tvExpiryTimePick;
                OnTimeSet(null,
                    cal.Get(Java.Util.CalendarField.HourOfDay),
                    cal.Get(Java.Util.CalendarField.Minute));
                tvCurrentPicker = tvExpiryDatePick;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }
            else
            {
                var cal = Java.Util.Calendar.Instance;
                tvCurrentPicker = tvExpiryTimePick;
                OnTimeSet(null,
                    cal.Get(Java.Util.CalendarField.HourOfDay),
                    cal.Get(Java.Util.CalendarField.Minute));
                tvCurrentPicker = tvExpiryDatePick;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }

            // ManualDate is not nullable, so DateTime.MinValue stands for "not set" and today's
            // date is shown instead. Only the date is written, because this field has no time
            // part.
            if (draft.ManualDate != DateTime.MinValue)
            {
                var cal = StaticHelper.GetJavaCalendarForDate(draft.ManualDate);
                tvCurrentPicker = tvManualDatePick;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }
            else
            {
                var cal = Java.Util.Calendar.Instance;
                tvCurrentPicker = tvManualDatePick;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }

            // The range start uses the same MinValue-means-unset rule as ManualDate.
            if (draft.ManualDateRangeStart != DateTime.MinValue)
            {
                var cal = StaticHelper.GetJavaCalendarForDate(draft.ManualDateRangeStart);
                tvCurrentPicker = tvRangeDatePickStart;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }
            else
            {
                var cal = Java.Util.Calendar.Instance;
                tvCurrentPicker = tvRangeDatePickStart;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }

            // The range end follows the same rule as the range start.
            if (draft.ManualDateRangeEnd != DateTime.MinValue)
            {
                var cal = StaticHelper.GetJavaCalendarForDate(draft.ManualDateRangeEnd);
                tvCurrentPicker = tvRangeDatePickEnd;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }
            else
            {
                var cal = Java.Util.Calendar.Instance;
                tvCurrentPicker = tvRangeDatePickEnd;
                OnDateSet(null,
                    cal.Get(Java.Util.CalendarField.Year),
                    cal.Get(Java.Util.CalendarField.Month),
                    cal.Get(Java.Util.CalendarField.Date));
            }
        }

        /// <summary>
        /// The base layout for sections 0 to 4. It moves the notification block to child index 16
        /// and the push text to 17 in their shared parent, and shows album, visibility, content,
        /// recipients and preview. Promo, expiry, landing, manual-date, action, service and
        /// discount groups are hidden.
        /// </summary>
        private void InitPhotoVideo()
        {
            var notifCard = llNotificationMaster.Parent as ViewGroup;
            // AddView throws if the index is greater than the parent's child count, so the parent
            // must hold at least 16 other children. The block is removed first, so re-running this
            // method moves it rather than adding it twice.
            notifCard.RemoveView(llNotificationMaster);
            notifCard.AddView(llNotificationMaster, 16);
            // The push text is placed right after the notification block. This must follow the
            // block's move, since index 17 counts the block that now sits at 16.
            notifCard.RemoveView(tilPushContent); notifCard.AddView(tilPushContent, 17);

            llspnPostSection.Visibility = ViewStates.Gone;
            llspnAlbums.Visibility = ViewStates.Visible;

            rgVisibility.Visibility = ViewStates.Visible;
            llPublicPrivateMaster.Visibility = ViewStates.Visible;
            tilContent.Visibility = ViewStates.Visible;

            llExpiry.Visibility = ViewStates.Gone;
            llExpiryMaster.Visibility = ViewStates.Gone;

            tilPromoPrice.Visibility = ViewStates.Gone;

            llLandingMaster.Visibility = ViewStates.Gone;
            llLanding.Visibility = ViewStates.Gone;

            llManualDateMaster.Visibility = ViewStates.Gone;
            llManualDate.Visibility = ViewStates.Gone;
            llManualDateRangeMaster.Visibility = ViewStates.Gone;
            llManualDateRange.Visibility = ViewStates.Gone;

            llspnActionButton.Visibility = ViewStates.Gone;
            llspnService.Visibility = ViewStates.Gone;

            rgDiscount.Visibility = ViewStates.Gone;
            tilDiscount.Visibility = ViewStates.Gone;
            tilDiscountCode.Visibility = ViewStates.Gone;

            llRecipientsMaster.Visibility = ViewStates.Visible;
            llspnPostRecipients.Visibility = ViewStates.Visible;

            llPreview.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Applied after InitPhotoVideo for the blog section. It hides the album and recipient rows
        /// and shows the landing-page chooser.
        /// </summary>
        private void InitBlog()
        {
            llspnAlbums.Visibility = ViewStates.Gone;

            llLandingMaster.Visibility = ViewStates.Visible;
            llLanding.Visibility = ViewStates.Visible;

            llRecipientsMaster.Visibility = ViewStates.Gone;
            llspnPostRecipients.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Applied after InitPhotoVideo for promotions. It adds the promo price and the expiry
        /// section, whose inner row follows the expiry checkbox.
        /// </summary>
        private void InitPromo()
        {
            llspnAlbums.Visibility = ViewStates.Gone;

            tilPromoPrice.Visibility = ViewStates.Visible;
            llExpiryMaster.Visibility = ViewStates.Visible;
            llExpiry.Visibility = chkExpiry.Checked ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Layout for the reminder section. The notification block moves to the top (index 0) and
        /// the push text to index 2. Content and visibility are hidden, while landing, action
        /// button, service, discount and recipients are shown. The manual-date groups are left as
        /// they are, for the action-button handler to set.
        /// </summary>
        private void InitPush()
        {
            var notifCard = llNotificationMaster.Parent as ViewGroup;
            notifCard.RemoveView(llNotificationMaster);
            notifCard.AddView(llNotificationMaster, 0);
            notifCard.RemoveView(tilPushContent); notifCard.AddView(tilPushContent, 2);

            llspnPostSection.Visibility = ViewStates.Gone;
            llspnAlbums.Visibility = ViewStates.Gone;

            rgVisibility.Visibility = ViewStates.Gone;
            llPublicPrivateMaster.Visibility = ViewStates.Gone;
            tilContent.Visibility = ViewStates.Gone;

            llExpiryMaster.Visibility = ViewStates.Visible;

            tilPromoPrice.Visibility = ViewStates.Gone;

            llLandingMaster.Visibility = ViewStates.Visible;
            llLanding.Visibility = ViewStates.Visible;


            llspnActionButton.Visibility = ViewStates.Visible;
            llspnService.Visibility = ViewStates.Visible;

            rgDiscount.Visibility = ViewStates.Visible;
            tilDiscount.Visibility = ViewStates.Visible;
            tilDiscountCode.Visibility = ViewStates.Visible;

            llRecipientsMaster.Visibility = ViewStates.Visible;
            llspnPostRecipients.Visibility = ViewStates.Visible;

            llPreview.Visibility = ViewStates.Gone;

            llExpiry.Visibility = chkExpiry.Checked ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Sets the header title and layout for the current section position. A position above 5
        /// matches no case and leaves both unchanged. Each method sets visibility explicitly rather
        /// than toggling it, so the method can run again every time the section changes.
        /// </summary>
        private void CommonInit()
        {
            switch (spnSections.SelectedItemPosition)
            {
                // Position 0 is a general post: its header is new_post and it uses the base photo
                // and video layout.
                case 0:
                    //post
                    tvHeaderTitle.Text = GetString(Resource.String.new_post);
                    InitPhotoVideo();
                    break;
                case 1:
                    //photo
                    tvHeaderTitle.Text = GetString(Resource.String.new_photo);
                    InitPhotoVideo();
                    break;
                case 2:
                    //video
                    tvHeaderTitle.Text = GetString(Resource.String.new_video);
                    InitPhotoVideo();
                    break;
                case 3:
                    //blog
                    tvHeaderTitle.Text = GetString(Resource.String.new_blog);
                    // Blog and promo build on the base layout, so the order matters:
                    // InitPhotoVideo first, then the section's own changes on top.
                    InitPhotoVideo();
                    InitBlog();
                    break;
                case 4:
                    //promo
                    tvHeaderTitle.Text = GetString(Resource.String.new_promotion);
                    InitPhotoVideo();
                    InitPromo();
                    break;
                case 5:
                    //notif
                    tvHeaderTitle.Text = GetString(Resource.String.new_reminder);
                    InitPush();
                    break;
            }

            // The section chooser row stays visible only when the draft arrived without a section
            // (0). This overrides the hiding done by InitPhotoVideo and InitPush above.
            if (draft.Section == 0)
                llspnPostSection.Visibility = ViewStates.Visible;
            else
                llspnPostSection.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Attaches every listener. Each date or time row first points tvCurrentPicker at its text
        /// and then opens a dialog, whose callback writes into that text.
        /// </summary>
        private void InitHandlers()
        {
            // isPost false means that on a successful save, SaveDraft leaves the page through the
            // menu-logo handler.
            btnSaveDraft.Click += (sender, ea) => SaveDraft(false);
            llExpiryDatePick.Click += (sender, ea) =>
            {
                tvCurrentPicker = tvExpiryDatePick;
                OpenDatePicker();
            };
            llExpiryTimePick.Click += (sender, ea) =>
            {
                tvCurrentPicker = tvExpiryTimePick;
                OpenTimePicker();
            };
            llDatePick.Click += (sender, ea) =>
            {
                tvCurrentPicker = tvDatePick;
                OpenDatePicker();
            };
            llTimePick.Click += (sender, ea) =>
            {
                tvCurrentPicker = tvTimePick;
                OpenTimePicker();
            };
            llManualDate.Click += (sender, ea) =>
            {
                tvCurrentPicker = tvManualDatePick;
                OpenDatePicker();
            };
            llRangeDatePickStart.Click += (sender, ea) =>
            {
                tvCurrentPicker = tvRangeDatePickStart;
                OpenDatePicker();
            };
            llRangeDatePickEnd.Click += (sender, ea) =>
            {
                tvCurrentPicker = tvRangeDatePickEnd;
                OpenDatePicker();
            };
            // Delayed upload and expiry each show their detail row only while their checkbox is
            // checked.
            chkDelayed.CheckedChange += (sender, ea) =>
            {
                llAutoUpload.Visibility = ea.IsChecked ? ViewStates.Visible : ViewStates.Gone;
            };
            rbtnPublic.CheckedChange += PublicPrivateToggle;
            rbtnPrivate.CheckedChange += PublicPrivateToggle;
            rbtnDiscountD.CheckedChange += DiscountTypeToggle;
            rbtnDiscountP.CheckedChange += DiscountTypeToggle;
            // Picking another section re-runs the whole section layout.
            spnSections.ItemSelected += (sender, ea) =>
            {
                CommonInit();
            };
            spnRecipients.ItemSelected += SpnRecipients_ItemSelected;
            chkExpiry.CheckedChange += (sender, ea) =>
            {
                llExpiry.Visibility = ea.IsChecked ? ViewStates.Visible : ViewStates.Gone;
            };
            // Matches on the label text. Any label other than "Book New Appointment" hides all
            // four manual-date groups; ea.Position indexes actionButtons, the list bound to this
            // spinner.
            spnActionButton.ItemSelected += (sender, ea) =>
            {
                var chosenIsBookANewAppointment = actionButtons[ea.Position] == "Book New Appointment" ? ViewStates.Visible : ViewStates.Gone;
                llManualDateMaster.Visibility = chosenIsBookANewAppointment;
                llManualDate.Visibility = chosenIsBookANewAppointment;
                llManualDateRangeMaster.Visibility = chosenIsBookANewAppointment;
                llManualDateRange.Visibility = chosenIsBookANewAppointment;
            };
            // Both checkboxes share one handler that reads the state of both.
            chkSms.CheckedChange += PushContentNeeded;
            chkPush.CheckedChange += PushContentNeeded;
        }

        /// <summary>
        /// The push text field is shown when at least one of SMS or push is checked; for example,
        /// push on and SMS off shows it, and both off hides it.
        /// </summary>
        private void PushContentNeeded(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var visibility = chkSms.Checked || chkPush.Checked ? ViewStates.Visible : ViewStates.Gone;
            tilPushContent.Visibility = visibility;
        }

        /// <summary>
        /// Position 0 hides the second recipient row. Any other position shows it and picks a
        /// multiple-choice list to match.
        /// </summary>
        private void SpnRecipients_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (spnRecipients.SelectedItemPosition != 0)
            {
                llspnRecipientPart2.Visibility = ViewStates.Visible;
                var pos = spnRecipients.SelectedItemPosition;
                ArrayAdapter<String> adapter;
                // Position 1 uses loyalty levels, 2 services and 3 clients; 4 and above fall
                // through to appointment activity.
                switch (pos)
                {
                    case 1:
                        adapter = new ArrayAdapter<String>(Context, Android.Resource.Layout.SimpleSpinnerMultipleChoice, loyaltyLevels);
                        break;
                    case 2:
                        adapter = new ArrayAdapter<String>(Context, Android.Resource.Layout.SimpleSpinnerMultipleChoice, services);
                        break;
                    case 3:
                        adapter = new ArrayAdapter<String>(Context, Android.Resource.Layout.SimpleSpinnerMultipleChoice, clients);
                        break;
                    default:
                        adapter = new ArrayAdapter<String>(Context, Android.Resource.Layout.SimpleSpinnerMultipleChoice, appointmentActivity);
                        break;
                }
                //Init draft selections
                if (!string.IsNullOrEmpty(draft.RecipientLoyaltiesJson) && spnRecipients.SelectedItemPosition == 1)
                {
                    var list = JsonConvert.DeserializeObject<List<string>>(draft.RecipientLoyaltiesJson);
                    if (list.Count > 0)
                        foreach (var l in list) { }
                }
                if (!string.IsNullOrEmpty(draft.RecipientServicesJson) && spnRecipients.SelectedItemPosition == 2)
                {
                    var list = JsonConvert.DeserializeObject<List<string>>(draft.RecipientServicesJson);
                    if (list.Count > 0)
                        foreach (var l in list) { }
                }
                if (!string.IsNullOrEmpty(draft.RecipientNamesJson) && spnRecipients.SelectedItemPosition == 3)
                {
                    var list = JsonConvert.DeserializeObject<List<string>>(draft.RecipientNamesJson);
                    if (list.Count > 0)
                        foreach (var l in list) { }
                }
                if (!string.IsNullOrEmpty(draft.RecipientAppointmentsJson) && spnRecipients.SelectedItemPosition == 4)
                {
                    var list = JsonConvert.DeserializeObject<List<string>>(draft.RecipientAppointmentsJson);
                    if (list.Count > 0)
                        foreach (var l in list) { }
                }
            }
            else
                llspnRecipientPart2.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Both discount radio buttons call this, so switching type runs it twice, once for the
        /// button turning off and once for the one turning on. Only the hint differs between the
        /// branches; the input type is the same decimal number type. The entered value is reset to
        /// "0" each time.
        /// </summary>
        private void DiscountTypeToggle(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (rbtnDiscountD.Checked)
            {
                tilDiscount.Hint = GetString(Resource.String.discount_amount);
                txtDiscount.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
            }
            else
            {
                tilDiscount.Hint = GetString(Resource.String.discount_percent);
                txtDiscount.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
            }
            txtDiscount.Text = "0";
        }

        /// <summary>
        /// The price field is shown only for private content.
        /// </summary>
        private void PublicPrivateToggle(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            tilPrice.Visibility = rbtnPrivate.Checked ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Opens at the current time in 12-hour mode, whatever the target field shows; the result
        /// arrives in OnTimeSet.
        /// </summary>
        private void OpenTimePicker()
        {
            var cal = Java.Util.Calendar.Instance;
            var timePicker = new TimePickerDialog(Activity, this, cal.Get(Java.Util.CalendarField.HourOfDay), cal.Get(Java.Util.CalendarField.Minute), false);
            timePicker.Show();
        }

        /// <summary>
        /// Opens at today's date; the chosen date arrives in OnDateSet with a 0-based month.
        /// </summary>
        private void OpenDatePicker()
        {
            var cal = Java.Util.Calendar.Instance;
            var datePicker = new DatePickerDialog(Activity, this, cal.Get(Java.Util.CalendarField.Year), cal.Get(Java.Util.CalendarField.Month), cal.Get(Java.Util.CalendarField.Date));
            datePicker.Show();
        }

        /// <summary>
        /// Copies every control into the draft and then writes it to the local draft store: Update
        /// when the draft already has an Id, Insert when Id is 0. A result above zero counts as
        /// success. The only caller passes false, so a successful save leaves the page.
        /// </summary>
        private async void SaveDraft(bool isPost)
        {
            var progress = StaticHelper.GetLoadingDialog(Context);
            draft.Title = txtTitle.Text;
            draft.Content = txtContent.Text;
            draft.Code = txtCode.Text;
            draft.Link = txtLink.Text;
            draft.Section = spnSections.SelectedItemPosition;
            // The spinner positions index straight into the lists. An empty list gives position
            // -1, and the index throws ArgumentOutOfRangeException, so every list must have at
            // least one entry.
            draft.Album = albums[spnAlbums.SelectedItemPosition];
            draft.PublicContent = rbtnPublic.Checked;
            // The price is stored only for private content; a public draft keeps whatever
            // ContentPrice it had before.
            if (!draft.PublicContent)
            {
                decimal price = 0;
                // A failed TryParse leaves the out value at 0, and the text is read with the
                // current culture's decimal separator.
                decimal.TryParse(txtPrice.Text, out price);
                draft.ContentPrice = price;
            }
            decimal promoPrice = 0;
            decimal.TryParse(txtPromoPrice.Text, out promoPrice);
            draft.PromoPrice = promoPrice;

            draft.PushEnabled = chkPush.Checked;
            draft.SmsEnabled = chkSms.Checked;
            draft.PushContent = txtPushContent.Text;

            draft.RecipientOption = recipientOptions[spnRecipients.SelectedItemPosition];
            draft.LandingPage = landingPages[spnLandingPage.SelectedItemPosition];

            draft.ActionButton = actionButtons[spnActionButton.SelectedItemPosition];
            draft.Service = services[spnService.SelectedItemPosition];
            decimal discount = 0;
            decimal.TryParse(txtDiscount.Text, out discount);
            // A dollar discount is stored as typed, while a percentage is stored as a fraction: a
            // typed 15 becomes 0.15.
            if (rbtnDiscountD.Checked)
            {
                draft.Discount = discount;
            }
            else
            {
                draft.Discount = discount / 100;
            }
            draft.DiscountCode = txtDiscountCode.Text;

            draft.DelayedUpload = chkDelayed.Checked;
            // The DateTime.Now starting values do not survive a failed parse, because a failed
            // TryParse sets its out value to DateTime.MinValue; the stored time would then fall on
            // the first day of year 1.
            DateTime draftDate = DateTime.Now;
            DateTime draftTime = DateTime.Now;
            TryParsePickedDate(tvDatePick.Text, out draftDate);
            // The time text is in the "hh:mm tt" form OnTimeSet writes; only its hour and minute
            // are used, combined with the picked date.
            DateTime.TryParse(tvTimePick.Text, out draftTime);
            draft.UploadDateTime = new DateTime(draftDate.Year, draftDate.Month, draftDate.Day,
                                                draftTime.Hour, draftTime.Minute, 0);

            // The expiry is built and stored even when the checkbox is off; the Expires flag
            // records whether it applies.
            draft.Expires = chkExpiry.Checked;
            DateTime expiryDate = DateTime.Now;
            DateTime expiryTime = DateTime.Now;
            TryParsePickedDate(tvExpiryDatePick.Text, out expiryDate);
            DateTime.TryParse(tvExpiryTimePick.Text, out expiryTime);
            draft.Expiry = new DateTime(expiryDate.Year, expiryDate.Month, expiryDate.Day,
                                        expiryTime.Hour, expiryTime.Minute, 0);

            // Manual dates keep the whole parsed value, which is a date at midnight, since their
            // texts carry no time.
            DateTime manualDate = DateTime.Now;
            DateTime manualStartDate = DateTime.Now;
            DateTime manualEndDate = DateTime.Now;
            TryParsePickedDate(tvManualDatePick.Text, out manualDate);
            TryParsePickedDate(tvRangeDatePickStart.Text, out manualStartDate);
            TryParsePickedDate(tvRangeDatePickEnd.Text, out manualEndDate);
            draft.ManualDate = manualDate;
            draft.ManualDateRangeStart = manualStartDate;
            draft.ManualDateRangeEnd = manualEndDate;

            // The recipient selections are serialized to JSON strings, the form in which the draft
            // store keeps them.
            draft.RecipientLoyaltiesJson = JsonConvert.SerializeObject(draft.RecipientLoyalties);
            draft.RecipientServicesJson = JsonConvert.SerializeObject(draft.RecipientServices);
            draft.RecipientNamesJson = JsonConvert.SerializeObject(draft.RecipientNames);
            draft.RecipientAppointmentsJson = JsonConvert.SerializeObject(draft.RecipientAppointments);

            var draftService = await BIUploadDraftService.NewService();
            var result = -1;

            // Id 0 means the draft has not yet been stored locally.
            if (draft.Id != 0)
                result = await draftService.Update(draft);
            else
                result = await draftService.Insert(draft);

            progress.Dismiss();
            // On failure the page stays open, and the toast reuses the failed_load_upload_server
            // string.
            if (result > 0)
            {
                if (!isPost)
                    ((HomeActivity)Activity).IvMenuLogo_Click(null, null);
            }
            else
            {
                Toast.MakeText(Activity, Resource.String.failed_load_upload_server, ToastLength.Short).Show();
            }
        }

        //Callback methods for Time Picker
        public void OnTimeSet(Android.Widget.TimePicker timepicker, int hourOfDay, int minute)
        {
            DateTime dt = new DateTime(2017, 1, 1, hourOfDay, minute, 0);
            tvCurrentPicker.Text = dt.ToString("hh:mm tt");
        }

        //Callback methods for Date Picker
        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Android pickers and Java Calendar count months from 0 and DateTime counts from 1, so
            // 0 (January) becomes 1.
            monthOfYear++;

            DateTime dt = new DateTime(year, monthOfYear, dayOfMonth);
            // Written in the same pattern TryParsePickedDate reads back.
            tvCurrentPicker.Text = dt.ToString(PICKED_DATE_FORMAT);
        }

        /// <summary>
        /// The date fields hold the text that OnDateSet writes, so they are read back in that same
        /// format.
        /// </summary>
        const string PICKED_DATE_FORMAT = "MM/dd/yyyy";
        /// <summary>
        /// In a custom format, "/" stands for the current culture's date separator. Both writing
        /// and reading use the current culture, so the text round-trips as long as the culture does
        /// not change between them.
        /// </summary>
        static bool TryParsePickedDate(string pText, out DateTime pDate) => DateTime.TryParseExact(pText, PICKED_DATE_FORMAT, CultureInfo.CurrentCulture, DateTimeStyles.None, out pDate);

        /// <summary>
        /// Sends the form to the server. It calls UpdatePost when the draft has a PostId and
        /// CreatePost otherwise, then hands any pending file to the upload path. Unlike SaveDraft,
        /// it does not write the draft to local storage. The discount is converted the same way
        /// SaveDraft converts it.
        /// </summary>
        private async void TvDialogPost_Click(object sender, EventArgs e)
        {
            var progress = StaticHelper.GetLoadingDialog(Context);
            var webHandler = new WebHandler();

            decimal discount = 0;
            decimal.TryParse(txtDiscount.Text, out discount);
            if (rbtnDiscountD.Checked)
            {
                draft.Discount = discount;
            }
            else
            {
                draft.Discount = discount / 100;
            }
            // The price is parsed whatever the visibility, but the request sends null for public
            // posts. The expiry sent is only the picked date at midnight, and only when the
            // checkbox is on and the text parses.
            decimal price = 0;
            decimal.TryParse(txtPrice.Text, out price);
            // The sections list is ordered as the PostTypes numbers (1 photo ... 5 push).
            var request = new ManagePostRequest { PostId = draft.PostId > 0 ? draft.PostId : null, Title = txtTitle.Text, Body = txtContent.Text, PostType = spnSections.SelectedItemPosition,
                IsPublic = rbtnPublic.Checked, Price = rbtnPublic.Checked ? null : price, Code = txtCode.Text, Link = txtLink.Text, PromoDiscount = draft.Discount, PromoDiscountIsDollar = rbtnDiscountD.Checked,
                ExpireOn = chkExpiry.Checked && TryParsePickedDate(tvExpiryDatePick.Text, out var expiry) ? expiry : null, GalleryId = draft.AlbumId, GalleryName = draft.Album };
            // An existing post is updated in place; the upload, if any, attaches to draft.PostId
            // as it already stands.
            if (draft.PostId > 0)
            {
                var response = await webHandler.UpdatePost(mAuth, request);
                if (response != null && response.Success)
                {
                    //upload the file
                    PrepareUpload(response, draft);
                }
                else
                {
                    EnabledPostButtons();
                    Toast.MakeText(Context, "An error occured. Please try again later.", ToastLength.Long).Show();
                }
            }
            else
            {
                // A new post is created first, so the server returns the id and gallery the file
                // upload needs.
                var response = await webHandler.CreatePost(mAuth, request);

                if (response != null && response.Success)
                {
                    // A successful create is expected to return at least one post. Its id, gallery
                    // and draft state are copied into the draft so the uploads attach to the new post.
                    draft.PostId = response.Posts[0].PostId;
                    draft.Album = response.Posts[0].GalleryName;
                    draft.AlbumId = response.Posts[0].GalleryId;
                    draft.IsDraft = response.Posts[0].IsDraft;

                    //upload the file
                    CalculateUploadInfo();
                    // The upload runs on a new thread so the UI thread stays free. QueueUpload
                    // reaches the UI only through RunOnUiThread, and the buttons are re-enabled
                    // before the upload finishes.
                    if (mTotalResourceToUpload > 0)
                    {
                        new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                        {
                            await QueueUpload(draft);
                        })).Start();
                        EnabledPostButtons();
                    }
                    else
                    {
                        EnabledPostButtons();
                        DisplaySuccessMessage(response.Posts[0]);
                    }
                }
                else
                {
                    EnabledPostButtons();
                    Toast.MakeText(Context, "An error occured. Please try again later.", ToastLength.Long).Show();
                }
            }

            // Dismissed after every branch; a background upload started above may still be
            // running.
            progress.Dismiss();
        }

        /// <summary>
        /// The upload step after an update, matching the create path. When nothing is pending, it
        /// shows the success message for the first returned post, if there is one.
        /// </summary>
        public void PrepareUpload(BIPostReturn pReturn, BIUploadDraft pPost)
        {
            CalculateUploadInfo();
            if (mTotalResourceToUpload > 0)
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                {
                    await QueueUpload(pPost);
                })).Start();
                EnabledPostButtons();

            }
            else
            {
                if (pReturn.Posts.Count > 0)
                    DisplaySuccessMessage(pReturn.Posts[0]);
                EnabledPostButtons();
            }
        }

        /// <summary>
        /// Resets both totals and counts each entry with ResourceId 0, opening its file to read its
        /// length. For example, one pending 2,097,152-byte image gives 1 resource and 2,097,152
        /// bytes. File.OpenRead throws if the file is gone.
        /// </summary>
        public void CalculateUploadInfo()
        {
            mTotalBytesToStream = 0;
            mTotalResourceToUpload = 0;
            foreach (var resource in mResourceList)
            {
                if (resource.ResourceId == 0)
                {
                    // LocalPath is the file:// Uri the image loader shows; the file is read from its path.
                    var fileName = Android.Net.Uri.Parse(resource.LocalPath).Path;
                    using (var stream = System.IO.File.OpenRead(fileName))
                    {
                        if (stream != null)
                        {
                            var fileData = new byte[stream.Length];
                            mTotalBytesToStream += fileData.Length;
                            mTotalResourceToUpload += 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread started by the post button. It recounts the pending files,
        /// shows progress, reads each pending file whole into memory and uploads it. A success is
        /// marked by setting ResourceId to -1, while a failed file keeps 0 and would be sent again
        /// by a later call. The closing dialog's OK pops the back stack.
        /// </summary>
        public async System.Threading.Tasks.Task QueueUpload(BIUploadDraft post)
        {
            CalculateUploadInfo();
            Activity.RunOnUiThread(() =>
                    {
                        ProgressView.ShowProgress("Preparing to upload..");
                    });

            int uploadSuccessCount = 0;
            int actualUploadAttempt = 0;
            foreach (var resource in mResourceList)
            {
                if (resource.ResourceId == 0)
                {
                    // Counts attempts, not successes, for the "Uploading n of m" text; for
                    // example, the first file shows "Uploading 1 of 1".
                    actualUploadAttempt++;
                    var fileName = Android.Net.Uri.Parse(resource.LocalPath).Path;
                    using (var stream = System.IO.File.OpenRead(fileName))
                    {
                        if (stream != null)
                        {
                            byte[] fileData = new byte[stream.Length];
                            using (BinaryReader br = new BinaryReader(stream))
                            {
                                // The whole file is held in one byte array before the upload call.
                                fileData = br.ReadBytes((int)stream.Length);
                            }
                            // IsImage picks the branch: every image is sent as .png with
                            // image/png, and anything else as .mp4 with video/mp4.
                            if (resource.IsImage())
                            {
                                // The name is built from the current tick count, for example
                                // "Tellelio_638400000000000000.png".
                                string fileNameToUpload = "Tellelio_" + string.Format("{0}.png", DateTime.Now.Ticks);
                                string mimeType = "image/png";
                                Activity.RunOnUiThread(() =>
                                   {
                                       ProgressView.ChangeProgressText(string.Format("Uploading {0} of {1}", actualUploadAttempt, mTotalResourceToUpload));
                                   });
                                var taskResponse = await CreateImageUploadTask(post, fileData, fileNameToUpload, mimeType);
                                if (taskResponse.Success)
                                {
                                    uploadSuccessCount++;
                                    // Marking the entry as -1 keeps a later CalculateUploadInfo
                                    // from counting it again.
                                    resource.ResourceId = -1;
                                }
                            }
                            else
                            {
                                string fileNameToUpload = "Tellelio_" + string.Format("{0}.mp4", DateTime.Now.Ticks);
                                string mimeType = "video/mp4";
                                Activity.RunOnUiThread(() =>
                                   {
                                       ProgressView.ChangeProgressText(string.Format("Uploading {0} of {1}", actualUploadAttempt, mTotalResourceToUpload));
                                   });
                                var taskResponse = await CreateImageUploadTask(post, fileData, fileNameToUpload, mimeType);
                                if (taskResponse.Success)
                                {
                                    uploadSuccessCount++;
                                    resource.ResourceId = -1;
                                }
                            }
                        }
                    }
                }
            }

            // Shows the final count, such as "1 out of 1 Uploaded!", and ends the progress display
            // before the dialog appears.
            Activity.RunOnUiThread(() =>
            {

                ProgressView.ChangeProgressText(string.Format("{0} out of {1} Uploaded!", uploadSuccessCount, mTotalResourceToUpload));
                ProgressView.FinishProgress();
                // The dialog text depends on IsDraft. OK closes this page and returns to the one it was opened from.
                if (post.IsDraft)
                {
                    var builder = new Android.App.AlertDialog.Builder(Context);
                    builder.SetTitle("Complete");
                    builder.SetMessage(string.Format("Draft Saved Successfully!"));
                    builder.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        FragmentManager.PopBackStack();
                    });
                    //Create and show the alert
                    builder.Show();
                }
                else
                {
                    var builder = new Android.App.AlertDialog.Builder(Context);
                    builder.SetTitle("Upload Complete");
                    builder.SetMessage(string.Format("{0}/{1} Uploaded!", uploadSuccessCount, mTotalResourceToUpload));
                    builder.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        FragmentManager.PopBackStack();
                    });
                    //Create and show the alert
                    builder.Show();
                }
            });
        }

        /// <summary>
        /// Uploads one file for the post. The section sent is 1 unless the section spinner is at
        /// position 0 and the MIME type has no "image" in it, which gives 2. For example, position
        /// 0 with "video/mp4" sends 2, and position 2 with the same video sends 1. It passes this
        /// fragment as the progress callback, along with the draft's album, album id and post id.
        /// </summary>
        public async Task<SvcReturn> CreateImageUploadTask(BIUploadDraft post, byte[] dataBytes, string filename, string mimeType)
        {
            int section = 1;
            if (spnSections.SelectedItemPosition == 0)
            {
                if (mimeType.Contains("image"))
                {
                    section = 1;
                }
                else
                {
                    section = 2;
                }
            }

            var uploadFileResult = await WebHandler.Instance.UploadPostFile(mAuth, this, filename, mimeType, dataBytes, section, post.Album, post.AlbumId, post.PostId);
            return uploadFileResult;
        }

        /// <summary>
        /// Picks the message from PostId and IsDraft. bPost is fixed at false, so a draft gives
        /// "Draft saved successfully!", a non-draft with PostId above 0 gives the "updated" text,
        /// and a non-draft without one gives "published".
        /// </summary>
        public void DisplaySuccessMessage(BIPost post)
        {
            var bPost = false;
            var s = "";
            if (post.PostId > 0)
            {
                if (bPost && !post.IsDraft)
                    s = "Post has been successfully published!";
                else if (!bPost && !post.IsDraft)
                    s = "Post has been successfully updated!";
                else if (post.IsDraft)
                    s = "Draft saved successfully!";
            }
            else if (post.IsDraft)
                s = "Draft saved successfully!";
            else if (!bPost && !post.IsDraft)
                s = "Post has been successfully published!";

            Toast toast = Toast.MakeText(Context, s, ToastLength.Long);
        }

        /// <summary>
        /// Converts uploaded bytes to a percentage; for example, 512 of 2048 gives 25. A totalBytes
        /// of 0 throws DivideByZeroException for decimal division.
        /// </summary>
        public void UploadProgress(long bytesUploaded, long totalBytes)
        {
            decimal progress = ((decimal)bytesUploaded / (decimal)totalBytes) * 100;
        }
    }
}
