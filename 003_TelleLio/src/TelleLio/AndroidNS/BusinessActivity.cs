/*
 * Lets the user find a business by name, then either opens the login screen for it or, in
 * add-business mode, registers the signed-in account with it. Typing at least three characters and
 * pressing Done sends a search. The search includes the device location once permission is granted
 * and a location has been fetched. The first five results fill the list and the rest go to a
 * separate screen. A pick, from the list or from that screen, sets mCompanyID, which the
 * registration, account-link and reset calls read. Those calls run on thread-pool workers and post
 * their view changes back through RunOnUiThread, and ShowPopup must build the bottom sheet before
 * registration or linking runs because both use its button.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Animations;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using Google.Android.Material.BottomNavigation;
using Newtonsoft.Json;
using SharedCore.AuthServices;
using SharedCore.Domain;
using SharedCore.WebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TelleLio.AndroidNS
{
    /// <summary>
    /// The activity is not exported, so only this app's own intents can start it. It is
    /// portrait-only, the soft keyboard starts hidden, and the window resizes when the keyboard
    /// opens.
    /// </summary>
    [Activity(Label = "Lannenix Client", Theme = "@style/MyAppTheme", WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize, ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class BusinessActivity : BaseActivity, TextView.IOnEditorActionListener
    {
        /// <summary>
        /// Rows bound to the list adapter: at most the first five results of the last search. A
        /// search replaces the list rather than clearing it, so the adapter built afterwards and
        /// LvCompanies_ItemClick index the same list object.
        /// </summary>
        List<CompanyView> companyViews = new List<CompanyView>();
        /// <summary>
        /// Full result of the last search, sorted by distance when location is allowed; More_Click
        /// passes the rows past the fifth on as JSON.
        /// </summary>
        List<CompanyDto> companies = new List<CompanyDto>();
        bool triedWrite = false;
        bool triedRead = false;

        /// <summary>
        /// Starts true and is set false by LoadNearestLocation when either location permission is
        /// missing. It decides whether searches send the location, whether results are sorted by
        /// distance, and which wording the more-results label uses.
        /// </summary>
        bool hasLocationPermission = true;
        bool mInitLoadDone;
        bool mShowSocial;
        int mllLoginHeight;

        public EditText txtCompany;
        ProgressBar pbLoader;
        LoadingButton btnLogin;
        CustomListView lvCompanies;
        CompaniesAdapter companiesAdapter;
        LinearLayout companiesListLayout;
        LinearLayout mMoreLayout;
        ThemeTextView mMoreThemeTextView;
        ThemeTextView mOtherCompanies;

        EditText etPassword;
        LoadingButton btnAdd;
        LinearLayout llBottomLayout;
        LinearLayout llExistingAccount;
        ThemeTextView tvExistingAcctPrompt;
        EditText etUsername;
        Button btnForgotPassword;


        ViewMarginAnimation mFloatingViewAnimation;
        View vwAccountsOverlay;
        Google.Android.Material.BottomSheet.BottomSheetDialog sectionDialog;

        /// <summary>
        /// REQUEST_PERMISSION_LOCATION tags the permission request. LAUNCH_SECOND_ACTIVITY is the
        /// code OnActivityResult checks for a pick made on BusinessCompaniesActivity.
        /// </summary>
        private const int REQUEST_PERMISSION_LOCATION = 102;
        private const int LAUNCH_SECOND_ACTIVITY = 1002;
        /// <summary>
        /// Device location written by the background task in LocationPermissionGrantedCallback; it
        /// stays null until that task completes.
        /// </summary>
        public APPAddress address;
        /// <summary>
        /// Business picked in the list or on the more-results screen; AddBusiness, LinkAccount and
        /// ForgotPassword all send it.
        /// </summary>
        long mCompanyID;
        /// <summary>
        /// Selects what the Add button does: false registers with the business, true links an
        /// existing account using mFoundUsername and the typed password. It becomes true only after
        /// the server reports AccountAlreadyExists.
        /// </summary>
        bool mNeedPassword;
        /// <summary>
        /// Username the server returned with AccountAlreadyExists. The link call and the password
        /// reset send it, and in link mode the Add button stays disabled while it is empty.
        /// </summary>
        string mFoundUsername;
        /// <summary>
        /// Read from the launching intent; chooses between registering with a picked business and
        /// opening the login screen for it.
        /// </summary>
        bool isFromAddBusiness = false;
        /// <summary>
        /// Binds views, applies the login theme, starts the location permission check and reads the
        /// launch mode. The list section and the more-results row start hidden until a search
        /// returns.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterSubclass(this);
            SetContentView(Resource.Layout.activity_business);
            ThemeHelper.SetCustomFont(FindViewById<ViewGroup>(Resource.Id.cl_root), this);

            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            txtCompany = FindViewById<EditText>(Resource.Id.et_company);

            LinearLayout cl_company = FindViewById<LinearLayout>(Resource.Id.cl_root);
            cl_company.SetBackgroundColor(Color.White);

            lvCompanies = FindViewById<CustomListView>(Resource.Id.lv_companies);
            lvCompanies.ItemClick += LvCompanies_ItemClick;
            ThemeTextView tvMore = FindViewById<ThemeTextView>(Resource.Id.tv_more);
            tvMore.Click += More_Click;
            companiesListLayout = FindViewById<LinearLayout>(Resource.Id.ll_listCompanies);
            companiesListLayout.Visibility = Android.Views.ViewStates.Gone;

            companiesAdapter = new CompaniesAdapter(this, companyViews, false, txtCompany.Text);
            lvCompanies.Adapter = companiesAdapter;
            
            FindViewById<ImageView>(Resource.Id.iv_logo).SetImageDrawable(GetDrawable(Resource.Drawable.logo2));
            FindViewById<ImageView>(Resource.Id.iv_logo).SetScaleType(ImageView.ScaleType.FitCenter);

            mMoreLayout = FindViewById<LinearLayout>(Resource.Id.ll_more);
            mMoreLayout.Visibility = ViewStates.Gone;

            mMoreThemeTextView = FindViewById<ThemeTextView>(Resource.Id.tv_more);

            mOtherCompanies = FindViewById<ThemeTextView>(Resource.Id.tv_otherCompanies);

            ThemeTextView tvBusinessPrompt = FindViewById<ThemeTextView>(Resource.Id.tv_businessPrompt);
            tvBusinessPrompt.Type = LabelType.SubtitleText;
            DisplayMetrics metrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(metrics);
            int height = metrics.HeightPixels;
            int width = metrics.WidthPixels;

            if (theme.HasLoginBackgroundImage)
            {
                // Made transparent so the window background image set below shows through the root
                // layout.
                cl_company.SetBackgroundColor(Color.Transparent);
                int id = Resource.Drawable.client_demo_background;
                DisplayMetrics displayMetrics = Android.Content.Res.Resources.System.DisplayMetrics;
                // Screen pixels are divided by density and truncated to whole dp, then converted
                // back to pixels with the application's display metrics. The crop target is
                // therefore the screen size less rounding: for example, 2400 px at density 2.75
                // gives 872 dp, which converts back to 2398 px.
                float dpHeight = (int)(displayMetrics.HeightPixels / displayMetrics.Density);
                float dpWidth = (int)(displayMetrics.WidthPixels / displayMetrics.Density);
                DisplayMetrics displayMetrics1 = new DisplayMetrics();

                var newHeight1 = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dpHeight, Android.App.Application.Context.Resources.DisplayMetrics);
                var newWidth1 = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dpWidth, Android.App.Application.Context.Resources.DisplayMetrics);

                // The resource is decoded, center-cropped by ImageHelper to the computed height
                // and width, and set as the window background.
                Bitmap myBitmap = BitmapFactory.DecodeResource(this.Resources, id);
                Drawable d = new BitmapDrawable(this.Resources, ImageHelper.scaleCenterCrop(myBitmap, newHeight1, newWidth1));
                this.Window.SetBackgroundDrawable(d);
            }
            else
            {
                cl_company.SetBackgroundColor(theme.LoginBackgroundColor);
            }

            txtCompany.SetTextColor(theme.LoginTextColor);
            // The hint and the field background are the login text color passed with alpha factors
            // 0.4 and 0.3, so both follow the theme color.
            txtCompany.SetHintTextColor(ThemeHelper.GetColorWithAlpha(theme.LoginTextColor, 0.4f));
            txtCompany.SetBackgroundColor(ThemeHelper.GetColorWithAlpha(theme.LoginTextColor, 0.3f));

            txtCompany.SetOnTouchListener(new EditTextDrawableListener(this));

            // Done on the keyboard reaches OnEditorAction, which is the only caller of
            // SearchCompanies in this class.
            txtCompany.ImeOptions = ImeAction.Done;
            txtCompany.SetOnEditorActionListener(this);

            // Runs before isFromAddBusiness is read; the flag is only consulted later, from click
            // handlers and the activity result.
            LoadNearestLocation();
            isFromAddBusiness = Intent.GetBooleanExtra("isFromAddBusiness",false);
        }

        /// <summary>
        /// Hands the results past the first five to BusinessCompaniesActivity as JSON. In
        /// add-business mode it waits for a result, so the pick returns through OnActivityResult;
        /// otherwise no result is awaited here.
        /// </summary>
        private void More_Click(object sender, EventArgs e)
        {
            if (isFromAddBusiness)
            {
                Intent intent = new Intent(this, typeof(BusinessCompaniesActivity));
                // Skip(5) matches the five rows shown, so 12 results send 7. After a search with
                // location the list was already sorted by distance, which makes these the farther
                // ones.
                intent.PutExtra("mCompaniesJson", JsonConvert.SerializeObject(companies.Skip(5).ToList()));
                intent.PutExtra("mHasLocation", hasLocationPermission);
                intent.PutExtra("isFromAddBusiness", true);
                StartActivityForResult(intent, LAUNCH_SECOND_ACTIVITY);
            }
            else
            {
                BusinessCompaniesActivity.OpenActivity(this, JsonConvert.SerializeObject(companies.Skip(5).ToList()), hasLocationPermission);
            }
        }
        /// <summary>
        /// Handles only the more-results screen's code. The pick arrives as CompanyView JSON under
        /// the "data" extra, and outside add-business mode it only updates mCompanyID.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == LAUNCH_SECOND_ACTIVITY)
            {
                // Check if result comes from the correct activity
                if (resultCode == Result.Ok)
                {
                    CompanyView selectedCompany = JsonConvert.DeserializeObject<CompanyView>(data.GetStringExtra("data"));
                    if (selectedCompany != null)
                    {
                        mCompanyID = selectedCompany.Id;
                        if (isFromAddBusiness)
                        {
                            // As a tap in the visible list, a pick restarts the add flow as a plain registration.
                            mNeedPassword = false;
                            AddBusiness(null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The tapped position indexes companyViews, the list the current adapter was built from.
        /// </summary>
        private void LvCompanies_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            CompanyView selectedCompany = companyViews[e.Position];
            mCompanyID = selectedCompany.Id;
            if (isFromAddBusiness)
            {
                mNeedPassword  = false ;
                AddBusiness(sender, e);
            }
            else
            {
                // Stored credentials for the currently active business are deleted before moving
                // to another one; this step is skipped when CompanyId is 0 or less.
                if (BookItApp.Auth.CompanyId > 0)
                {
                    BookItApp.Auth.DeleteCredentials(BookItApp.Auth.CompanyId, BookItApp.Auth.UserName);
                }
                
                // The login screen receives "Name (Location)" when a location is known, for
                // example "Studio (High St)". Otherwise it receives the name alone, or an empty
                // string when the name is null.
                if (!string.IsNullOrEmpty(selectedCompany.Location))
                {
                    LoginActivity.OpenActivity(this, selectedCompany.Id, selectedCompany.Name + " (" + selectedCompany.Location + ")", selectedCompany.Country);
                    return;
                }
                
                LoginActivity.OpenActivity(this, selectedCompany.Id, selectedCompany.Name ?? "", selectedCompany.Country);
            }
        }

        /// <summary>
        /// Entry point for other screens; the boolean becomes the isFromAddBusiness extra that
        /// OnCreate reads.
        /// </summary>
        public static void OpenActivity(Context pCtx, bool pIsAddBusiness)
        {
            Intent i = new Intent(pCtx, typeof(BusinessActivity));
            i.PutExtra("isFromAddBusiness", pIsAddBusiness);

            pCtx.StartActivity(i);
        }

        /// <summary>
        /// Empty text clears and hides the list. Fewer than three characters sends nothing, and
        /// three or more sends the search behind a loading dialog. As async void, it cannot be
        /// awaited by callers; request failures are caught below and only dismiss the dialog.
        /// </summary>
        public async void SearchCompanies()
        {
            if (string.IsNullOrEmpty(txtCompany.Text))
            {
                RunOnUiThread(() =>
                {
                    companyViews.Clear();
                    companiesAdapter = new CompaniesAdapter(this, companyViews, false, txtCompany.Text);
                    lvCompanies.Adapter = companiesAdapter;
                    companiesListLayout.Visibility = ViewStates.Gone;
                });
            }
            // Count() counts characters, so "abc" triggers a search and "ab" does not.
            if (txtCompany.Text.Count() > 2)
            {
                ProgressDialog progress = null;
                RunOnUiThread(() =>
                {
                    progress = StaticHelper.GetLoadingDialog(this);
                });
                try
                {
                    if (hasLocationPermission && address != null)
                    {
                        // The location search uses address, which is set in the background after
                        // permission is granted. A search made before that finishes, or when the
                        // device has no location, runs without it.
                        var a = await WebHandler.Instance.GetCompanies(txtCompany.Text.ToString(), address.City, address.CountryCode, (double)address.Latitude, (double)address.Longitude);
                        companies = a;
                    }
                    else
                    {
                        // Without location, the request sends null city and country and zero
                        // coordinates.
                        var a = await WebHandler.Instance.GetCompanies(txtCompany.Text.ToString(), null, null, 0, 0);
                        companies = a;

                    }
                    companyViews = new List<CompanyView>();
                    int count = 0;
                    // Counted before the list is cut to five: 12 results give 7, and 3 results
                    // give 0.
                    int moreCompanies = companies.Skip(5).ToList().Count;

                    RunOnUiThread(() =>
                    {
                        companiesListLayout.Visibility = ViewStates.Visible;
                        if (companies.Count > 0)
                        {
                            // With location, the list is sorted by distance, so the first five are
                            // the closest and the label calls the rest not nearby. Without
                            // permission, the label only states the count.
                            string str = $"{moreCompanies} other businesses found, not nearby. ";
                            if (!hasLocationPermission)
                            {
                                str = $"{moreCompanies} other businesses found.";
                            }
                            else
                            {
                                companies = companies.OrderBy(x => x.Distance).ToList();
                            }

                            // Stops once count reaches 5, so at most five rows are built.
                            foreach (var a in companies)
                            {
                                count++;
                                companyViews.Add(new CompanyView { Id = a.CompanyId, Name = a.CompanyName, Location = a.Address1, Distance = a.Distance, Country = a.Country });
                                if (count == 5) { break; }
                            }

                            companiesAdapter = new CompaniesAdapter(this, companyViews, hasLocationPermission, txtCompany.Text);
                            lvCompanies.Adapter = companiesAdapter;
                            mMoreLayout.Visibility = ViewStates.Visible;

                            SpannableString sp = new SpannableString(str);
                            // Bolds only the leading number: for 7 the span covers one character,
                            // and for 12 it covers two.
                            sp.SetSpan(new StyleSpan(BookItApp.Theme.TitleFont.Style), 0, moreCompanies.ToString().Length, SpanTypes.ExclusiveExclusive);
                            mOtherCompanies.TextFormatted = sp;
                            mOtherCompanies.Type = LabelType.TitleText;

                            // The row was made visible above; it is hidden again when nothing lies
                            // past the fifth result.
                            if (moreCompanies > 0)
                            {
                                mMoreLayout.Visibility = ViewStates.Visible;
                                mMoreThemeTextView.Text = "View more";
                            }
                            else
                            {
                                mMoreLayout.Visibility = ViewStates.Gone;
                            }
                        }
                        else
                        {
                            // With no results, an empty adapter, 10 dp of padding (27 px at
                            // density 2.75) and an empty-list message replace the rows.
                            companyViews.Clear();
                            mMoreLayout.Visibility = ViewStates.Gone;
                            companiesAdapter = new CompaniesAdapter(this, companyViews, false, txtCompany.Text);
                            lvCompanies.Adapter = companiesAdapter;
                            int paddingDp = 10;
                            var scale = ApplicationContext.Resources.DisplayMetrics.Density;
                            int paddingPixel = (int)(paddingDp * scale);
                            companiesListLayout.SetPadding(paddingPixel, paddingPixel, paddingPixel, paddingPixel);
                            lvCompanies.ShowEmptyMessage("No Business Found.");
                        }
                        // Dismissed in both branches; the catch below dismisses it when the
                        // request throws.
                        progress.Dismiss();
                    });
                }
                catch (Exception exception)
                {
                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                    });
                }
            }

        }


        /// <summary>
        /// Both fine and coarse location are required. If either is missing, the flag is cleared,
        /// both are requested, and the location fetch waits for OnRequestPermissionsResult. When
        /// both are already granted, the flag stays true and the fetch starts now.
        /// </summary>
        public void LoadNearestLocation()
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                hasLocationPermission = false;
                RequestPermissions(new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation }, REQUEST_PERMISSION_LOCATION);
            }

            if (hasLocationPermission)
            {
                LocationPermissionGrantedCallback();
            }
        }

        /// <summary>
        /// Only the first result is checked, which is fine location, the first permission
        /// requested. When granted, the flag is restored and the fetch starts; otherwise an alert
        /// explains the need, and searches continue without location.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)

            {
                hasLocationPermission = true;
                LocationPermissionGrantedCallback();
            }
            else
            {
                this.Alert("Location Permission Required", "Location Permission is Required to See the Businesses with Distance and Location. Please allow location permission from Settings in your phone.");
            }

        }
        /// <summary>
        /// Fetches the location on a thread-pool worker while a loading dialog is shown. Address
        /// stays null until the await completes, so searches made meanwhile go without location.
        /// </summary>
        private void LocationPermissionGrantedCallback()
        {
            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                ProgressDialog progress = null;
                RunOnUiThread(() =>
                {
                    progress = StaticHelper.GetLoadingDialog(this);
                });
                address = await BookItApp.GetCurrentLocation(this);
                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                });
            });
        }

        /// <summary>
        /// Done starts a search and consumes the action; any other action returns false, so default
        /// handling applies.
        /// </summary>
        public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            if (actionId == ImeAction.Done)
            {
                SearchCompanies();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new bottom sheet on each call and rebinds the dialog fields to its views, so
        /// AddBusiness and LinkAccount act on the latest button. The sheet is not shown here;
        /// sectionDialog.Show is called only when the server reports an existing account.
        /// </summary>
        private void ShowPopup()
        {
            sectionDialog = new Google.Android.Material.BottomSheet.BottomSheetDialog(this);
            View llSection = View.Inflate(this, Resource.Layout.add_business_layout, null);
            sectionDialog.SetContentView(llSection);
            llExistingAccount = sectionDialog.FindViewById<LinearLayout>(Resource.Id.ll_existingAccount);
            tvExistingAcctPrompt = sectionDialog.FindViewById<ThemeTextView>(Resource.Id.tv_existingAcctPrompt);
            etUsername = sectionDialog.FindViewById<EditText>(Resource.Id.et_username);
            etPassword = sectionDialog.FindViewById<EditText>(Resource.Id.et_password);
            btnAdd = sectionDialog.FindViewById<LoadingButton>(Resource.Id.btn_add);
            btnForgotPassword = sectionDialog.FindViewById<Button>(Resource.Id.button_forgotPassword);


            tvExistingAcctPrompt.Text = BookItCore.AppLocalization.Messages.usr_enterBusinessId_prompt;
            btnAdd.Text = BookItCore.AppLocalization.Labels.usr_addBusiness;
            btnAdd.IsPrimary = true;
            btnAdd.DisableButton();
            btnAdd.Click += TryAdd;

            btnForgotPassword.Text = BookItCore.AppLocalization.Labels.usr_forgotPassword.ToLower()+"?";
            btnForgotPassword.Click += ForgotPassword;

            // The existing-account section and the username field start hidden; the link call uses
            // mFoundUsername rather than this field.
            llExistingAccount.Visibility = ViewStates.Gone;
            etPassword.AfterTextChanged += CheckEnableAdd;
            etPassword.Hint = BookItCore.AppLocalization.Labels.usr_password;
            etUsername.AfterTextChanged += CheckEnableAdd;
            etUsername.Hint = BookItCore.AppLocalization.Labels.usr_username_placeholder;
            etUsername.Visibility = ViewStates.Gone;
            btnAdd.DisableButton();
            // Same enable rule as CheckEnableAdd: register mode needs only search text, while link
            // mode also needs a typed password and a found username.
            if (!mNeedPassword)
            { 
                if (!string.IsNullOrEmpty(txtCompany.Text))
                {
                    btnAdd.EnableButton();    
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(txtCompany.Text) && !string.IsNullOrEmpty(etPassword.Text) && !string.IsNullOrEmpty(mFoundUsername))
                {
                    btnAdd.EnableButton();
                }
            }
            Google.Android.Material.BottomSheet.BottomSheetBehavior navigationView = Google.Android.Material.BottomSheet.BottomSheetBehavior.From((View)llSection.Parent);
            navigationView.State = Google.Android.Material.BottomSheet.BottomSheetBehavior.StateExpanded;
        }
        private void CloseAccountList()
        {
        }

        /// <summary>
        /// Handler for the Add button and second step of AddBusiness(sender, e); mNeedPassword
        /// chooses between linking and plain registration.
        /// </summary>
        private void TryAdd(object sender,EventArgs e)
        {
            if (mNeedPassword)
            {
                LinkAccount();
            }
            else
            {
                AddBusiness();
            }
        }
        /// <summary>
        /// Used for picks from the list and from the more-results screen. ShowPopup must run before
        /// TryAdd because both paths it leads to use btnAdd and the sheet's views.
        /// </summary>
        private void AddBusiness(object sender, EventArgs e)
        {
            ShowPopup();
            TryAdd(sender, e);    
        }

        /// <summary>
        /// Runs after each edit of the username or password field. It disables the button first,
        /// then re-enables it when the rule for the current mode holds.
        /// </summary>
        private void CheckEnableAdd(object sender, AfterTextChangedEventArgs e)
        {
            btnAdd.DisableButton();
            if (!mNeedPassword)
            {
                if (!string.IsNullOrEmpty(txtCompany.Text))
                {
                    btnAdd.EnableButton();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(txtCompany.Text) && !string.IsNullOrEmpty(etPassword.Text) && !string.IsNullOrEmpty(mFoundUsername))
                {
                    btnAdd.EnableButton();
                }
            }
        }
        /// <summary>
        /// Copies mCompanyID before the worker starts, so the requests use the pick current at tap
        /// time. It validates the business, registers the signed-in user, loads the profile under
        /// the new company id and stores the login, then opens HomeActivity.
        /// </summary>
        private void AddBusiness()
        {
            long newCompanyId = mCompanyID;
            btnAdd.ShowLoading();
            ThreadPool.QueueUserWorkItem(async (object state) =>
            {

                var response = await WebHandler.Instance.ValidateForGenericApp(newCompanyId);
                if (response != null)
                {
                    // Registration proceeds only when the server allows it and returns a positive
                    // company id.
                    if (response.CanRegister && response.CompanyId > 0)
                    {
                        SvcReturn ret = await WebHandler.Instance.RegisterGeneric(BookItApp.Auth, newCompanyId);
                        if (ret is not null)
                        {
                            // Its Success is read only after ret.Success is true, because both
                            // checks below test ret first.
                            BIUserReturn profileRet = new BIUserReturn();
                            if (ret.Success)
                            {
                                LocalAuth authLocal = BookItApp.Auth;
                                // The profile is requested with the company id set to the new
                                // business.
                                authLocal.CompanyId = newCompanyId;
                                profileRet = await WebHandler.Instance.GetMyProfile(authLocal);
                            }

                            if (ret.Success && profileRet.Success)
                            {
                                // Stores the login for the new business using the current
                                // account's username and password and the first user in the
                                // returned profile.
                                var profileDownloadSuccess = await StaticPreferences.SetupOnLoginSuccess(this, newCompanyId, string.Empty, BookItApp.Auth.UserName, BookItApp.Auth.ClearPassword, 1, new APPUser(profileRet.Users[0]), StaticPreferences.RemembersLastUser(this));
                                RunOnUiThread(() =>
                                {
                                    btnAdd.HideLoading();
                                    if (profileDownloadSuccess)
                                    {
                                        var intent = new Intent(this, typeof(HomeActivity));
                                        // ClearTask together with NewTask replaces the whole back
                                        // stack, so Back from the home screen does not return
                                        // here.
                                        intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                        StartActivity(intent);
                                    }
                                    else
                                    {
                                        this.Alert(BookItCore.AppLocalization.Labels.common_itsUsNotYou, BookItCore.AppLocalization.Messages.common_connectionError_login);
                                    }
                                });
                            }
                            else
                            {
                                // An existing account under this business switches the sheet to
                                // link mode. The prompt and section appear, the sheet is shown,
                                // and the button becomes Link, so the next tap goes to
                                // LinkAccount.
                                if (!ret.Success && ret.SubStatus == ReturnCodes.AccountAlreadyExists.ToString())
                                {
                                    RunOnUiThread(() =>
                                    {
                                        tvExistingAcctPrompt.Text = BookItCore.AppLocalization.Messages.usr_existingAccount_prompt;
                                        llExistingAccount.Visibility = ViewStates.Visible;
                                        sectionDialog.Show();
                                        mFoundUsername = ret.FoundUserName;
                                        mCompanyID = newCompanyId;
                                        mNeedPassword = true;
                                        btnAdd.HideLoading();
                                        btnAdd.Text = BookItCore.AppLocalization.Labels.usr_linkAccount;

                                    });
                                }
                                else
                                {
                                    // Reports the message of the step that failed: registration's
                                    // if it failed, otherwise the profile's.
                                    var message = "";
                                    if (!ret.Success)
                                        message = ret.Message;
                                    else if (!profileRet.Success)
                                        message = profileRet.Message;

                                    RunOnUiThread(() =>
                                    {
                                        this.Alert(BookItCore.AppLocalization.Labels.usr_login_failed, message);
                                        btnAdd.HideLoading();
                                    });
                                }
                            }
                        }
                        else
                        {
                            RunOnUiThread(() =>
                            {
                                this.Alert(BookItCore.AppLocalization.Labels.common_itsUsNotYou, BookItCore.AppLocalization.Messages.common_connectionError_login);
                                btnAdd.HideLoading();
                            });
                        }
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            this.Alert(BookItCore.AppLocalization.Labels.common_invalidBusinessId, BookItCore.AppLocalization.Messages.usr_register_enterBusiness_invalidError);
                        });
                    }

                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        this.Alert(BookItCore.AppLocalization.Labels.common_connectionError, BookItCore.AppLocalization.Messages.common_connectionError_message);
                    });
                }
                // Runs after every branch, so the spinner also stops on the invalid-business and
                // connection-error paths, which do not hide it themselves.
                RunOnUiThread(() =>
                {
                    btnAdd.HideLoading();
                });
            });
        }


        /// <summary>
        /// Links the account found under mFoundUsername to the business using the typed password;
        /// an empty password does nothing. On success it follows the same profile-load and
        /// login-store steps as AddBusiness, but stores the found username and the typed password.
        /// </summary>
        private void LinkAccount()
        {
            string username = mFoundUsername;
            string password = etPassword.Text;
            long newCompanyId = mCompanyID;

            if (!string.IsNullOrEmpty(password))
            {
                btnAdd.ShowLoading();
                ThreadPool.QueueUserWorkItem(async (object state) =>
                {
                    SvcReturn ret = await WebHandler.Instance.LinkAccounts(BookItApp.Auth, username, password, newCompanyId);
                    if (ret is not null)
                    {
                        BIUserReturn profileRet = new BIUserReturn();
                        if (ret.Success)
                        {
                            LocalAuth authLocal = BookItApp.Auth;
                            authLocal.CompanyId = newCompanyId;
                            profileRet = await WebHandler.Instance.GetMyProfile(authLocal);
                        }

                        if (ret.Success && profileRet.Success)
                        {
                            var profileDownloadSuccess = await StaticPreferences.SetupOnLoginSuccess(this, newCompanyId, string.Empty, username, password, 1, new APPUser(profileRet.Users[0]), StaticPreferences.RemembersLastUser(this));
                            RunOnUiThread(() =>
                            {
                                btnAdd.HideLoading();
                                if (profileDownloadSuccess)
                                {
                                    var intent = new Intent(this, typeof(HomeActivity));
                                    intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                                    StartActivity(intent);
                                }
                                else
                                {
                                    this.Alert(BookItCore.AppLocalization.Labels.common_itsUsNotYou, BookItCore.AppLocalization.Messages.common_connectionError_login);
                                }

                            });
                        }
                        else
                        {
                            RunOnUiThread(() =>
                            {
                                // Hiding the spinner is passed to Alert as its callback rather
                                // than called directly.
                                this.Alert(BookItCore.AppLocalization.Labels.usr_login_failed, ret.Message, () => btnAdd.HideLoading());
                            });
                        }
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            this.Alert(BookItCore.AppLocalization.Labels.common_itsUsNotYou, BookItCore.AppLocalization.Messages.common_connectionError_login);
                            btnAdd.HideLoading();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Asks the server to send a reset for mFoundUsername at mCompanyID. Once the call returns,
        /// it shows the submitted message without inspecting the result.
        /// </summary>
        private void ForgotPassword(object sender, EventArgs e)
        {
            ProgressDialog pageProgressDialog = new ProgressDialog(this);
            pageProgressDialog = StaticHelper.GetLoadingDialog(this);
            ThreadPool.QueueUserWorkItem(async (object state) =>
            {
                var model = new ForgotPwdRequest();
                model.UserName = mFoundUsername;
                await WebHandler.Instance.ForgotPassword(mCompanyID, model);
                RunOnUiThread(() =>
                {
                    pageProgressDialog.Dismiss();
                    this.Alert(BookItCore.AppLocalization.Labels.common_submitted, BookItCore.AppLocalization.Messages.usr_resetPassword_linkAccount);
                });
            });

        }


    }
}
