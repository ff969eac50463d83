/*
 * Shows and edits the signed-in user's profile. The user is loaded from local data on a background
 * thread and copied into the form, and the gender and country lists are then fetched for the
 * pickers. The photo, phone country code, gender, address country and province are each chosen in
 * a separate activity, and OnActivityResult routes each result back by its request code. Birthdate
 * comes from a date picker and allergies from AllergiesFragment through the
 * ManageAllergiesDelegate callbacks. All of these write into the shared mUser and
 * mSelectedCountry; the update button copies the text fields into mUser and sends it to the
 * server, and the delete button removes the account and logs out. Work off the UI thread always
 * returns to it through RunOnUiThread before touching views.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.Extensions;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.Models.Models;
using BookItCore;
using TelleLio.Models.RequestModels.Impl;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SharedCore;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.Interfaces;
using SharedCore.WebServices;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Implements the click listener so the gender row and the phone country code row share one
    /// OnClick handler. Also implements ManageAllergiesDelegate so AllergiesFragment can add and
    /// remove entries in mUser.Allergies while this fragment sits on the back stack.
    /// </summary>
    public class ProfileFragment : AndroidX.Fragment.App.Fragment, View.IOnClickListener, SharedCore.Interfaces.ManageAllergiesDelegate
    {
        /// <summary>
        /// Each child activity is started with one of these request codes, and OnActivityResult
        /// branches on the same value, so every code must stay distinct.
        /// </summary>
        const int RESULT_PICK_IMAGE = 1;
        const int RESULT_SELECT_COUNTRYCODE = 2;
        const int RESULT_SELECT_GENDER = 3;
        const int RESULT_SELECT_ADDRESS_COUNTRY = 4;
        const int RESULT_SELECT_ADDRESS_PROVINCE = 5;

        /// <summary>
        /// Cached in OnCreate and used by click handlers and by callbacks that run on background
        /// threads.
        /// </summary>
        private Activity mActivity;
        
        private ImageView ivCountryCode;
        private TextView tvCountryCode;
        /// <summary>
        /// Shared by the phone country code and the address country. SetSelected and the
        /// address-country result both overwrite it, and the province picker builds its list from
        /// this country's Provinces.
        /// </summary>
        private BICountry mSelectedCountry;
        /// <summary>
        /// Null until LoadData's thread sets it. Picker results, the birthdate callback and the
        /// allergy callbacks write into it directly, and UpdateUserDetails copies the text fields
        /// into it before sending.
        /// </summary>
        private APPUser mUser;
        private ProgressDialog mProgressDialog;
        private RelativeLayout rlPassword;
        private RelativeLayout rlAllergies;
        private List<BIGender> mGenderList = new List<BIGender>();
        private List<BICountry> mCountryList = new List<BICountry>();
        private ThemeTextView txtBirthdate;
        private LinearLayout llGenderContainer;
        private ThemeTextView tvGender;
        private CheckBox cbAccessibility;
        private TextView tvAllergies;
        private ImageView ivProfilePhoto;
        /// <summary>
        /// Set when a province is matched or picked, and reset to empty when the address country
        /// changes, because the old province belongs to the previous country.
        /// </summary>
        private string mSelectedProvinceCode = "";
        /// <summary>
        /// Stops a second date picker from opening on a repeated tap. Both picker callbacks clear
        /// it.
        /// </summary>
        private bool mIsDatePickerUp = false;
        /// <summary>
        /// The update request carries the photo as base64 only when this is true, and it is set
        /// only after a new image is picked.
        /// </summary>
        private bool mChangedPhoto = false;
        /// <summary>
        /// Starts at the brand's default. LoadLists replaces it with the first space-separated
        /// token of the user's stored phone country code.
        /// </summary>
        private string mDefaultCountryAlpha = BrandProperties.DefaultCountryAlpha;

        /// <summary>
        /// Built by SetSelected as the country Code, a space, and the country's first calling code;
        /// for example, Code "CA" and first calling code "1" give "CA 1". UpdateUserDetails saves
        /// it as PhoneCountryCode, and LoadLists splits it back to "CA".
        /// </summary>
        private string mCountryCode = "";
        private LinearLayout llCountryCode;
        
        private EditText fn;
        private EditText ln;
        private EditText ph;
        private EditText email;
        private EditText addr1;
        private EditText addr2;
        private EditText addr3;
        private EditText city;
        private EditText prov;
        private EditText postal;
        private EditText country;
        /// <summary>
        /// Formats the phone field as the user types. SetSelected replaces its mask with the
        /// selected country's PhoneMask.
        /// </summary>
        private MaskedTextFieldDelegate mPhoneTextChangeListener;

        public ProfileFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            mActivity = Activity;
        }

        /// <summary>
        /// Wires every view and handler first, then starts LoadData and SetprovAndCountry. Their UI
        /// callbacks run only after this method has returned, so every field they touch is already
        /// assigned.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View thisView = inflater.Inflate(Resource.Layout.fragment_profile, container, false);
            

            var activity = (AndroidX.AppCompat.App.AppCompatActivity)Activity;
            var theme = BookItApp.Theme;

            var toolbar = thisView.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            // The fragment's own toolbar becomes the activity's action bar. Its title is cleared
            // so that only the themed tt_toolbarText label shows.
            activity.SetSupportActionBar(toolbar);
            toolbar.Title = "";

            var toolbarText = thisView.FindViewById<ThemeTextView>(Resource.Id.tt_toolbarText);
            toolbarText.Type = LabelType.Subtitle;
            toolbarText.Text = BookItCore.AppLocalization.Labels.common_profile;

            var backBtn = thisView.FindViewById<ImageView>(Resource.Id.iv_back) as View;
            backBtn.Clickable = true;
            backBtn.Enabled = true;
            backBtn.Click += (s, e) =>
            {
                mActivity.OnBackPressed();
            };

            var updateBtn = thisView.FindViewById<Button>(Resource.Id.btn_updateUser);
            updateBtn.Text = BookItCore.AppLocalization.Labels.common_updateBtn;
            // ShowLoading runs on the UI thread before the update moves to the thread pool. Any
            // exception from UpdateUserDetails becomes a connection-error toast and is not
            // rethrown.
            updateBtn.Click += async (s, e) =>
            {
                ShowLoading();

                await System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        await UpdateUserDetails(thisView);
                    }
                    catch (Exception)
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            mActivity.ToastMessage(BookItCore.AppLocalization.Messages.common_connectionError_login, ToastMessageStatus.Error, ToastLength.Long);
                        });
                    }

                    // Reached after both success and a caught exception, so the loading dialog is
                    // dismissed on every path.
                    mActivity.RunOnUiThread(() =>
                    {
                        HideLoading();
                    });
                });
            };

            var deleteButton = thisView.FindViewById<Button>(Resource.Id.btn_deleteUser);
            deleteButton.Text = BookItCore.AppLocalization.Labels.usr_deleteAccount;
            deleteButton.Click += PromptDeleteAccount;

            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);
            
            fn = thisView.FindViewById<EditText>(Resource.Id.et_firstname);
            ln = thisView.FindViewById<EditText>(Resource.Id.et_lastname);
            ph = thisView.FindViewById<EditText>(Resource.Id.et_phone);
            email = thisView.FindViewById<EditText>(Resource.Id.et_email);
            addr1 = thisView.FindViewById<EditText>(Resource.Id.et_addr1);
            addr2 = thisView.FindViewById<EditText>(Resource.Id.et_addr2);
            addr3 = thisView.FindViewById<EditText>(Resource.Id.et_addr3);
            city = thisView.FindViewById<EditText>(Resource.Id.et_city);
            prov = thisView.FindViewById<EditText>(Resource.Id.et_prov);
            postal = thisView.FindViewById<EditText>(Resource.Id.et_postal);
            country = thisView.FindViewById<EditText>(Resource.Id.et_country);
            // Attached before SetUserDetails fills ph, so the stored number can be reformatted
            // later with ApplyMask.
            mPhoneTextChangeListener = new MaskedTextFieldDelegate(ph, MaskedTextFieldTypes.Custom);
            ph.AddTextChangedListener(mPhoneTextChangeListener);


            var labelFirstname = thisView.FindViewById<ThemeTextView>(Resource.Id.label_firstname);
            labelFirstname.Type = LabelType.SubtitleText;
            labelFirstname.Text = BookItCore.AppLocalization.Labels.usr_firstName;
            var labelLastname = thisView.FindViewById<ThemeTextView>(Resource.Id.label_lastname);
            labelLastname.Type = LabelType.SubtitleText;
            labelLastname.Text = BookItCore.AppLocalization.Labels.usr_lastName;
            var labelBirthdate = thisView.FindViewById<ThemeTextView>(Resource.Id.label_birthdate);
            labelBirthdate.Type = LabelType.SubtitleText;
            labelBirthdate.Text = BookItCore.AppLocalization.Labels.usr_birthdate;
            txtBirthdate = thisView.FindViewById<ThemeTextView>(Resource.Id.tv_birthdate);
            txtBirthdate.Clickable = true;
            txtBirthdate.Click += TxtBirthDate_Click;

            var labelPhone = thisView.FindViewById<ThemeTextView>(Resource.Id.label_phone);
            labelPhone.Type = LabelType.SubtitleText;
            var labelPhoneNumber = thisView.FindViewById<ThemeTextView>(Resource.Id.label_phoneNumber);
            labelPhoneNumber.Type = LabelType.SubtitleText;
            labelPhoneNumber.Text = BookItCore.AppLocalization.Labels.usr_phoneNumber;
            var labelEmail = thisView.FindViewById<ThemeTextView>(Resource.Id.label_email);
            labelEmail.Type = LabelType.SubtitleText;
            labelEmail.Text = BookItCore.AppLocalization.Labels.usr_email;

            var labelPassword = thisView.FindViewById<ThemeTextView>(Resource.Id.label_password);
            labelPassword.Type = LabelType.SubtitleText;
            labelPassword.Text = BookItCore.AppLocalization.Labels.usr_password;
            rlPassword = thisView.FindViewById<RelativeLayout>(Resource.Id.rl_password);
            rlPassword.Clickable = true;
            rlPassword.Click += GoToChangePassword;

            llGenderContainer = thisView.FindViewById<LinearLayout>(Resource.Id.ll_genderContainer);
            var labelGender = thisView.FindViewById<ThemeTextView>(Resource.Id.label_gender);
            labelGender.Type = LabelType.SubtitleText;
            labelGender.Text = BookItCore.AppLocalization.Labels.common_gender;
            tvGender = thisView.FindViewById<ThemeTextView>(Resource.Id.tv_gender);
            // Routed to OnClick. That handler ignores the tap until mGenderList holds at least one
            // gender.
            llGenderContainer.SetOnClickListener(this);

            var tvAccessbilityText = thisView.FindViewById<ThemeTextView>(Resource.Id.tv_accessibilityText);
            tvAccessbilityText.Text = BookItCore.AppLocalization.Messages.common_accessibility_prompt;
            cbAccessibility = thisView.FindViewById<CheckBox>(Resource.Id.cb_accessibility);

            var labelAllergy = thisView.FindViewById<ThemeTextView>(Resource.Id.label_allergies);
            labelAllergy.Text = BookItCore.AppLocalization.Labels.usr_allergies;
            labelAllergy.Type = LabelType.SubtitleText;
            tvAllergies = thisView.FindViewById<ThemeTextView>(Resource.Id.tv_allergies);
            rlAllergies = thisView.FindViewById<RelativeLayout>(Resource.Id.rl_allergies);
            rlAllergies.Clickable = true;
            rlAllergies.Click += GoToAllergiesList;

            var labelAddress = thisView.FindViewById<ThemeTextView>(Resource.Id.label_address);
            labelAddress.Text = BookItCore.AppLocalization.Labels.common_address;
            labelAddress.Type = LabelType.SubtitleText;
            var labelAddress2 = thisView.FindViewById<ThemeTextView>(Resource.Id.label_address2);
            labelAddress2.Text = BookItCore.AppLocalization.Labels.common_address2;
            labelAddress2.Type = LabelType.SubtitleText;
            var labelAddress3 = thisView.FindViewById<ThemeTextView>(Resource.Id.label_address3);
            labelAddress3.Text = BookItCore.AppLocalization.Labels.common_address3;
            labelAddress3.Type = LabelType.SubtitleText;
            var labelCity = thisView.FindViewById<ThemeTextView>(Resource.Id.label_city);
            labelCity.Text = BookItCore.AppLocalization.Labels.common_city;
            labelCity.Type = LabelType.SubtitleText;
            var labelProv = thisView.FindViewById<ThemeTextView>(Resource.Id.label_prov);
            labelProv.Text = BookItCore.AppLocalization.Labels.common_province;
            labelProv.Type = LabelType.SubtitleText;
            var labelPostal = thisView.FindViewById<ThemeTextView>(Resource.Id.label_postal);
            labelPostal.Text = BookItCore.AppLocalization.Labels.common_postal;
            labelPostal.Type = LabelType.SubtitleText;
            var labelCountry = thisView.FindViewById<ThemeTextView>(Resource.Id.label_country);
            labelCountry.Text = BookItCore.AppLocalization.Labels.common_country;
            labelCountry.Type = LabelType.SubtitleText;

            // The theme size is in dp and is converted to pixels once, then applied with the Px
            // unit so Android does not scale it a second time. All eleven EditTexts get the same
            // font and size.
            var typeFace = BookItApp.Theme.TextFont;
            var textSize = TelleLio.AndroidNS.Helpers.StaticHelper.ConvertDpToPixels(BookItApp.Theme.TextFontSize, mActivity);
            fn.SetTypeface(typeFace, TypefaceStyle.Normal);
            fn.SetTextSize(ComplexUnitType.Px, textSize);
            ln.SetTypeface(typeFace, TypefaceStyle.Normal);
            ln.SetTextSize(ComplexUnitType.Px, textSize);
            ph.SetTypeface(typeFace, TypefaceStyle.Normal);
            ph.SetTextSize(ComplexUnitType.Px, textSize);
            email.SetTypeface(typeFace, TypefaceStyle.Normal);
            email.SetTextSize(ComplexUnitType.Px, textSize);
            addr1.SetTypeface(typeFace, TypefaceStyle.Normal);
            addr1.SetTextSize(ComplexUnitType.Px, textSize);
            addr2.SetTypeface(typeFace, TypefaceStyle.Normal);
            addr2.SetTextSize(ComplexUnitType.Px, textSize);
            addr3.SetTypeface(typeFace, TypefaceStyle.Normal);
            addr3.SetTextSize(ComplexUnitType.Px, textSize);
            city.SetTypeface(typeFace, TypefaceStyle.Normal);
            city.SetTextSize(ComplexUnitType.Px, textSize);
            prov.SetTypeface(typeFace, TypefaceStyle.Normal);
            prov.SetTextSize(ComplexUnitType.Px, textSize);
            postal.SetTypeface(typeFace, TypefaceStyle.Normal);
            postal.SetTextSize(ComplexUnitType.Px, textSize);
            country.SetTypeface(typeFace, TypefaceStyle.Normal);
            country.SetTextSize(ComplexUnitType.Px, textSize);

            ivProfilePhoto = thisView.FindViewById<ImageView>(Resource.Id.iv_profile) as ImageView;
            ivProfilePhoto.Clickable = true;
            ivProfilePhoto.Enabled = true;
            ivProfilePhoto.Click += SetRequestPhoto;
            ivCountryCode = thisView.FindViewById<ImageView>(Resource.Id.iv_countryCode);
            // Binds the same view as labelPhone above, so SetSelected's country-code text appears
            // in the phone label.
            tvCountryCode = thisView.FindViewById<TextView>(Resource.Id.label_phone);
            llCountryCode = thisView.FindViewById<LinearLayout>(Resource.Id.ll_countyCode);
            llCountryCode.SetOnClickListener(this);
            

            // LoadData and SetprovAndCountry each finish on a background thread, and either can
            // finish first. Both write the country and province fields from the user's address,
            // and SetprovAndCountry falls back to the company's address only while no user
            // address country is known.
            LoadData(thisView);
            SetprovAndCountry();
            
            return thisView;
        }

        /// <summary>
        /// Reads mUser.Allergies, so it relies on LoadData having set mUser. It hands this fragment
        /// to AllergiesFragment as the delegate and puts the new fragment in the placeholder on the
        /// back stack, so Back returns here with the allergy text already updated by the callbacks.
        /// </summary>
        private void GoToAllergiesList(object sender, EventArgs e)
        {
            rlAllergies.ShowSelectedView(false);

            var fm = ((AndroidX.AppCompat.App.AppCompatActivity)mActivity).SupportFragmentManager;
            var allergiesListView = new AllergiesFragment(mUser.Allergies, this);
            var ft = fm.BeginTransaction();
            ft.Replace(Resource.Id.fragment_place_holder, allergiesListView, "Allergies");
            ft.AddToBackStack("allergiesList");
            ft.Commit();
        }

        private void GoToChangePassword(object sender, EventArgs e)
        {
            rlPassword.ShowSelectedView(false);

            var fm = ((AndroidX.AppCompat.App.AppCompatActivity)mActivity).SupportFragmentManager;
            var ft = fm.BeginTransaction();

            // NavigationHelper fills the transaction for the change-password page. The host is
            // cast to HomeActivity, so this fragment must live inside that activity.
            ft = NavigationHelper.ChangePage(NavigationHelper.PAGE_CHANGE_PASSWORD, null, ft, (HomeActivity)mActivity);
            ft.Commit();
        }

        /// <summary>
        /// Opens the date picker only when none is showing. Both the set and the dismiss callbacks
        /// clear mIsDatePickerUp so the field can be tapped again.
        /// </summary>
        private void TxtBirthDate_Click(object sender, EventArgs e)
        {
            if (!mIsDatePickerUp)
            {
                mIsDatePickerUp = true;

                DatePickerFragment.NewInstance
                (
                    // 'ON SET' or 'OK' action.
                    (DateTime time) =>
                    {
                        // Displays the short date of the current culture but stores only the date
                        // part, so no time of day reaches mUser.
                        txtBirthdate.Text = time.ToShortDateString();
                        mUser.Birthday = time.Date;
                        mIsDatePickerUp = false;
                    },
                    // 'ON DISMISS' or 'CANCEL' action.
                    () =>
                    {
                        mIsDatePickerUp = false;
                    }

                ).Show(((AndroidX.AppCompat.App.AppCompatActivity)mActivity).FragmentManager, DatePickerFragment.TAG);
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Loads the local user on a new thread only when mUser is still null, so a recreated view
        /// keeps the edits already held in memory. SetUserDetails and then LoadLists run on the UI
        /// thread after that. LoadLists comes second because it reads mUser.PhoneCountryCode.
        /// </summary>
        private void LoadData(View thisView)
        {
            new System.Threading.Thread(new ThreadStart(async () =>
            {
                if (mUser == null)
                {
                    var u = await DataHelper.GetLocalUserData(BookItApp.Auth);

                    mUser = u;
                }

                // Uses the Activity property at callback time, not the cached mActivity.
                Activity.RunOnUiThread(() =>
                {
                    SetUserDetails(thisView);
                    LoadLists();
                });
            })).Start();
        }

        /// <summary>
        /// Copies the form into mUser, builds the request, and sends it. On success it geocodes the
        /// address and stores mUser locally. The coordinates are added after the request was built,
        /// so they reach only the local copy. Every toast is posted to the UI thread because this
        /// method runs on the thread pool.
        /// </summary>
        private async Task UpdateUserDetails(View thisView)
        {
            mUser.FirstName = fn.Text;
            mUser.LastName = ln.Text;
            // The value SetSelected built last. It stays empty until a country has been selected.
            mUser.PhoneCountryCode = mCountryCode;
            mUser.PhoneNumber = ph.Text;
            mUser.EmailAddress = email.Text;

            mUser.RequiresAccessibilityAccess = cbAccessibility.Checked;

            // A user with no stored address gets one from the form.
            mUser.Address ??= new APPAddress();
            mUser.Address.Address1 = addr1.Text;
            mUser.Address.Address2 = addr2.Text;
            mUser.Address.Address3 = addr3.Text;
            mUser.Address.City = city.Text;
            mUser.Address.ProvinceName = prov.Text;
            mUser.Address.PostalCode = postal.Text;
            mUser.Address.CountryName = country.Text;

            var request = mUser.CreateUpdateRequest();
            
            // An unchanged photo is left out of the request, so the existing server photo is not
            // re-uploaded.
            if(mChangedPhoto)
            {
                request.Photo = Convert.ToBase64String(mUser.Photo);
            }

            var ret = await WebHandler.Instance.UpdateMyProfile(
              BookItApp.Auth,
              request);

            // A null response means no usable reply and gives the connection-error toast. A
            // response with Success false shows the server's own message instead.
            if (ret != null)
            {
                if (ret.Success)
                {
                    // Geocoding runs only when PostalCode, Address1 and City are all non-blank.
                    // When GetCoordinates returns null, the stored coordinates are left as they
                    // were.
                    if(mUser.Address != null && !string.IsNullOrWhiteSpace(mUser.Address.PostalCode) 
                        && !string.IsNullOrWhiteSpace(mUser.Address.Address1) && !string.IsNullOrWhiteSpace(mUser.Address.City))
                    {
                        var coords = await MapsHelper.GetCoordinates(mUser.Address, "YOUR_GOOGLE_MAPS_API_KEY");
                        if(coords != null)
                        {
                            mUser.Address.Longitude = coords.Longitude;
                            mUser.Address.Latitude = coords.Latitude;
                        }
                    }

                    // The local copy is written only after the server accepts the update, so a
                    // failed save leaves the local user data unchanged.
                    await (await APPUserService.NewService())
                        .InsertOrUpdateUserData(mUser, true);

                    ((Activity)this.Activity).RunOnUiThread(() =>
                    {
                        mActivity.ToastMessage(AppLocalization.Messages.usr_profile_saveSuccess, ToastMessageStatus.Success, ToastLength.Short);
                    });
                }
                else
                {
                    ((Activity)this.Activity).RunOnUiThread(() =>
                    {
                        mActivity.ToastMessage(ret.Message, ToastMessageStatus.Error, ToastLength.Short);
                    });
                }
            }
            else
            {
                ((Activity)this.Activity).RunOnUiThread(() =>
                {
                    mActivity.ToastMessage(BookItCore.AppLocalization.Messages.common_connectionError_login, ToastMessageStatus.Error, ToastLength.Long);
                });
            }
        }

        /// <summary>
        /// Fills the form from mUser and must run on the UI thread. Null address parts become empty
        /// text, and all other parts are trimmed. When there is no gender text or no allergies, the
        /// field shows the localized "not specified" label.
        /// </summary>
        private void SetUserDetails(View thisView)
        {
            fn.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapWords;
            ln.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapWords;
            ph.InputType = Android.Text.InputTypes.ClassPhone;
            email.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;

            fn.Text = mUser.FirstName;
            ln.Text = mUser.LastName;
            ph.Text = mUser.PhoneNumber;
            // Reformats the number that was just assigned, because setting Text alone may not pass
            // through the mask.
            mPhoneTextChangeListener.ApplyMask(ph, false);
            email.Text = mUser.EmailAddress;
            if (mUser.Birthday.HasValue)
            {
                txtBirthdate.Text = mUser.Birthday.Value.ToShortDateString();
            }

            tvGender.Text = mUser.GenderText ?? BookItCore.AppLocalization.Labels.common_notSpecified;

            cbAccessibility.Checked = mUser.RequiresAccessibilityAccess;
            tvAllergies.Text = BookItCore.AppLocalization.Labels.common_notSpecified;
            if (mUser.Allergies != null && mUser.Allergies.Count > 0)
            {
                // Allergy descriptions are joined with a comma and a space. For example,
                // descriptions "A" and "B" show as "A, B".
                tvAllergies.Text = string.Join(", ", mUser.Allergies.Select(x => x.AllergyDesc).ToList());
            }

            if(mUser.Address != null)
            {
                addr1.Text = mUser.Address.Address1 == null ? "" : mUser.Address.Address1.Trim();
                addr2.Text = mUser.Address.Address2 == null ? "" : mUser.Address.Address2.Trim();
                addr3.Text = mUser.Address.Address3 == null ? "" : mUser.Address.Address3.Trim();
                city.Text = mUser.Address.City == null ? "" : mUser.Address.City.Trim();
                prov.Text = mUser.Address.ProvinceName == null ? "" : mUser.Address.ProvinceName.Trim();
                postal.Text = mUser.Address.PostalCode == null ? "" : mUser.Address.PostalCode.Trim();
                country.Text = mUser.Address.CountryName == null ? "" : mUser.Address.CountryName.Trim();
            }

            if (mUser.Photo != null)
            {
                // Both out-dimensions are set to 100 before CalculateInSampleSize, and its result
                // is used as the sample size when the stored photo bytes are decoded.
                BitmapFactory.Options options = new BitmapFactory.Options();
                int height = 100;
                int width = 100;
                options.OutHeight = height;
                options.OutWidth = width;
                options.InSampleSize = StaticHelper.CalculateInSampleSize(options, width, height);

                Bitmap bitmap = BitmapFactory.DecodeByteArray(mUser.Photo, 0, mUser.Photo.Length, options);
                ivProfilePhoto.SetImageBitmap(bitmap);
            }
        }

        /// <summary>
        /// Fills the address country and province from the user's address when one is known,
        /// otherwise from the company's, and wires the tap-to-pick behaviour for both fields.
        /// </summary>
        private void SetprovAndCountry()
        {
            // Both fields stay disabled while the country list loads, so they cannot be tapped
            // before their click handlers exist.
            country.Enabled = false;
            prov.Enabled = false;
            
            // The dialog is dismissed at the end of the UI callback below.
            var progress = StaticHelper.GetLoadingDialog(mActivity);
            
            ThreadPool.QueueUserWorkItem(async o =>
            {
                var countries = await DataHelper.GetCountries();
                var company = BookItApp.CurrentCompany;

                // The company's codes are read on the worker thread. Whether the user's own codes
                // replace them is decided later on the UI thread, where LoadData may by then have
                // set mUser.
                string countryVal = company.Address.CountryCode;
                string provinceValue = company.Address.ProvinceCode;

                mActivity.RunOnUiThread(() =>
                {
                    // When the fetch returns null, the list already held is kept, so an earlier
                    // successful load is not lost.
                    mCountryList = countries?.Countries ?? mCountryList;

                    if (mUser != null && mUser.Address != null && !string.IsNullOrEmpty(mUser.Address.CountryCode))
                    {
                        countryVal = mUser.Address.CountryCode;
                        provinceValue = mUser.Address.ProvinceCode;
                    }

                    // When the chosen country code matches no country, both fields keep their
                    // text and mSelectedCountry is not set here.
                    var countryFound = mCountryList.Where(x => x.Code == countryVal).FirstOrDefault();
                    if (countryFound != null)
                    {
                        mSelectedCountry = countryFound;

                        country.Text = countryFound.Name;
                        var provinceFound = countryFound.Provinces.Where(x => x.Code == provinceValue).FirstOrDefault();
                        if(provinceFound != null)
                        {
                            mSelectedProvinceCode = provinceFound.Code;
                            prov.Text = provinceFound.Name;
                        }
                    }

                    country.Enabled = true;
                    prov.Enabled = true;

                    country.Clickable = true;
                    // Not focusable, so a tap opens the picker instead of the keyboard. Text
                    // reaches these fields only through picker results and the matching above.
                    country.Focusable = false;
                    country.FocusableInTouchMode = false;
                    country.SetOnClickListener(new LocalOnClickListener
                    {
                        HandleOnClick = () =>
                        {
                            var activity = new Intent(mActivity, typeof(SelectCountryActivity));
                            // The whole country list goes to the picker as JSON. forCountryCodes
                            // false marks this as the address picker rather than the phone-code
                            // picker.
                            activity.PutExtra("countries", JsonConvert.SerializeObject(mCountryList));
                            activity.PutExtra("forCountryCodes", false);
                            StartActivityForResult(activity, RESULT_SELECT_ADDRESS_COUNTRY);
                        }
                    });
                    
                    prov.Clickable = true;
                    prov.Focusable = false;
                    prov.FocusableInTouchMode = false;
                    prov.SetOnClickListener(new LocalOnClickListener
                    {
                        HandleOnClick = () =>
                        {
                            var activity = new Intent(mActivity, typeof(SelectListActivity));
                            // Every item gets Id 0, so OnActivityResult matches the picked
                            // province back by its Title (the name) rather than its Id. This
                            // handler reads mSelectedCountry.Provinces, so a country must already
                            // be selected.
                            var provs = mSelectedCountry.Provinces.Select(x => new SelectListItem(0, x.Name, null, null, ""))
                                .ToList();
                            activity.PutExtra("items", JsonConvert.SerializeObject(provs));
                            StartActivityForResult(activity, RESULT_SELECT_ADDRESS_PROVINCE);
                        }
                    });

                    progress.Dismiss();
                });
            });
        }

        /// <summary>
        /// Fetches genders and then countries on the thread pool. On the UI thread it selects the
        /// phone country, but only when the country fetch succeeded. Through SetSelected this also
        /// replaces mSelectedCountry, which the address province picker reads.
        /// </summary>
        private void LoadLists()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(async o =>
            {
                mGenderList = await DataHelper.GetGenders(BookItApp.Auth);

                var countries = await DataHelper.GetCountries();

                mActivity.RunOnUiThread(() =>
                {
                    if (countries != null)
                    {
                        mCountryList = countries.Countries;

                        if(mUser != null && !string.IsNullOrEmpty(mUser.PhoneCountryCode))
                        {
                            // For example, a stored code of "CA 1" gives "CA", which is then
                            // matched against each country's Code.
                            mDefaultCountryAlpha = mUser.PhoneCountryCode.Split(' ').First();
                        }

                        var defaultCountry = mCountryList.Where(x => x.Code == mDefaultCountryAlpha).FirstOrDefault();
                        if (defaultCountry != null)
                        {
                            SetSelected(defaultCountry);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Keeps the dialog returned by StaticHelper.GetLoadingDialog so that HideLoading can
        /// dismiss it. The update and delete flows each call ShowLoading and HideLoading as a pair.
        /// </summary>
        public void ShowLoading()
        {
            mProgressDialog = new ProgressDialog(this.Activity);
            mProgressDialog = StaticHelper.GetLoadingDialog(Activity);
        }

        public void HideLoading()
        {
            mProgressDialog.Dismiss();
        }

        /// <summary>
        /// Applies a phone country: it updates the label, the saved code, the phone mask and the
        /// flag image. pItem must have at least one calling code, since First() is taken.
        /// </summary>
        public void SetSelected(BICountry pItem)
        {
            mSelectedCountry = pItem;
            var cc = pItem.Code + " " + pItem.CallingCodes.First();
            tvCountryCode.Text = cc;
            mCountryCode = cc;

            // The new mask is applied to the text already in ph so the number is reformatted for
            // the new country right away.
            mPhoneTextChangeListener.ApplyCustomMask(pItem.PhoneMask);
            mPhoneTextChangeListener.ApplyMask(ph, false);

            try
            {
                // Flags are embedded resources named "Flags." + code + ".png", with
                // "Flags._unknown.png" as the fallback. Any exception here is swallowed, and the
                // previous flag image stays.
                var byteArray = SharedCore.ResourceLoader.GetEmbeddedResourceBytes(System.Reflection.Assembly.GetAssembly(typeof(SharedCore.ResourceLoader)), "Flags." + pItem.Code + ".png");
                if (byteArray != null)
                {
                    using (var stream = new MemoryStream(byteArray))
                    {
                        Bitmap image = BitmapFactory.DecodeStream(stream);
                        ivCountryCode.SetImageBitmap(image);
                    }
                }
                else
                {
                    var byteArrayUnknown = SharedCore.ResourceLoader.GetEmbeddedResourceBytes(System.Reflection.Assembly.GetAssembly(typeof(SharedCore.ResourceLoader)), "Flags._unknown.png");
                    if(byteArrayUnknown != null)
                    {
                        using (var stream = new MemoryStream(byteArrayUnknown))
                        {
                            Bitmap image = BitmapFactory.DecodeStream(stream);
                            ivCountryCode.SetImageBitmap(image);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lets the user choose any image type through a chooser. The result comes back under
        /// RESULT_PICK_IMAGE.
        /// </summary>
        private void SetRequestPhoto(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(intent, BookItCore.AppLocalization.Labels.common_sendFromLibrary), RESULT_PICK_IMAGE);
        }

        /// <summary>
        /// Shared click handler for the rows registered with SetOnClickListener(this). Any other
        /// view, or a tap on gender while the list is empty, does nothing.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            if (v == llCountryCode)
            {
                var activity = new Intent(mActivity, typeof(SelectCountryActivity));
                activity.PutExtra("countries", JsonConvert.SerializeObject(mCountryList));
                activity.PutExtra("forCountryCodes", true);
                StartActivityForResult(activity, RESULT_SELECT_COUNTRYCODE);
            }
            else if (v == llGenderContainer && mGenderList.Count > 0)
            {
                llGenderContainer.ShowSelectedView(false);
                
                var activity = new Intent(mActivity, typeof(SelectListActivity));
                // Gender items keep their real Id, so the result is matched back by Id.
                var genderItems = mGenderList.Select(x => new SelectListItem(x.Id, x.DisplayName, null, null, ""))
                    .ToList();
                activity.PutExtra("items", JsonConvert.SerializeObject(genderItems));
                StartActivityForResult(activity, RESULT_SELECT_GENDER);
            }
        }

        /// <summary>
        /// Called by AllergiesFragment. It creates the list when mUser has none and refreshes the
        /// summary text at once.
        /// </summary>
        void ManageAllergiesDelegate.AddAllergy(APPUserAllergy pItem)
        {
            if(mUser.Allergies != null)
            {
                mUser.Allergies.Add(pItem);
            }
            else
            {
                mUser.Allergies = new List<APPUserAllergy> { pItem };
            }

            tvAllergies.Text = string.Join(", ", mUser.Allergies.Select(x => x.AllergyDesc).ToList());
        }

        /// <summary>
        /// Removes only the first entry whose id and description both match. When mUser.Allergies
        /// is null, nothing happens, and the text is left as it is.
        /// </summary>
        void ManageAllergiesDelegate.RemoveAllergy(APPUserAllergy pItem)
        {
            if(mUser.Allergies != null)
            {
                if(mUser.Allergies.Count > 0)
                {
                    var found = mUser.Allergies.Where(x => x.AllergyId == pItem.AllergyId && x.AllergyDesc == pItem.AllergyDesc).FirstOrDefault();
                    if(found != null)
                    {
                        mUser.Allergies.Remove(found);
                    }
                }

                if (mUser.Allergies.Count > 0)
                {
                    tvAllergies.Text = string.Join(", ", mUser.Allergies.Select(x => x.AllergyDesc).ToList());
                }
                else
                {
                    tvAllergies.Text = BookItCore.AppLocalization.Labels.common_notSpecified;
                }
            }
        }

        /// <summary>
        /// Only Ok results are handled. A cancelled picker leaves the form and mUser unchanged.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == (int)Result.Ok)
            {
                if (requestCode == RESULT_PICK_IMAGE)
                {
                    var uri = data.Data;
                    // The picked image is shown as decoded, but mUser.Photo holds a JPEG
                    // re-encoded at quality 30. That smaller byte array is what gets uploaded.
                    var file = BitmapFactory.DecodeStream(Application.Context.ContentResolver.OpenInputStream(uri));

                    byte[] bytes;
                    using (var byteBuffer = new MemoryStream())
                    {
                        file.Compress(Bitmap.CompressFormat.Jpeg, 30, byteBuffer);
                        bytes = byteBuffer.ToArray();
                    }

                    if (bytes != null)
                    {
                        ivProfilePhoto.SetImageBitmap(file);
                        mUser.Photo = bytes;
                        mChangedPhoto = true;
                    }
                }
                else if (requestCode == RESULT_SELECT_COUNTRYCODE)
                {
                    // The phone-code picker also replaces mSelectedCountry, so the address
                    // province picker then lists this country's provinces.
                    var countryCode = JsonConvert.DeserializeObject<BICountry>(data.Extras.GetString("data"));
                    if (countryCode != null)
                    {
                        mSelectedCountry = countryCode;
                        SetSelected(countryCode);
                    }
                }
                else if (requestCode == RESULT_SELECT_GENDER)
                {
                    var item = JsonConvert.DeserializeObject<SelectListItem>(data.Extras.GetString("data"));
                    // When no gender has the returned Id, the gender text and mUser stay as they
                    // were.
                    var foundGender = mGenderList.Where(x => x.Id == item.Id).FirstOrDefault();
                    if (foundGender != null)
                    {
                        tvGender.Text = foundGender.DisplayName;
                        mUser.GenderText = foundGender.DisplayName;
                        mUser.Gender = foundGender.Code;
                    }
                }
                else if (requestCode == RESULT_SELECT_ADDRESS_COUNTRY)
                {
                    // Choosing an address country clears the province both in the form and in
                    // mUser.Address, so a province from the previous country cannot be saved with
                    // the new one.
                    var t = JsonConvert.DeserializeObject<BICountry>(data.Extras.GetString("data"));

                    if (data != null)
                    {
                        mSelectedCountry = t;
                        country.Text = t.Name;
                        mUser.Address ??= new APPAddress();
                        mUser.Address.CountryCode = t.Code;
                        mUser.Address.CountryName = t.Name;
                        mSelectedProvinceCode = "";
                        prov.Text = "";
                        mUser.Address.ProvinceCode = "";
                        mUser.Address.ProvinceName = "";
                    }
                }
                else if (requestCode == RESULT_SELECT_ADDRESS_PROVINCE)
                {
                    if (mSelectedCountry != null)
                    {
                        var item = JsonConvert.DeserializeObject<SelectListItem>(data.Extras.GetString("data"));
                        // Matched by name because the province items were built with Id 0.
                        var foundProvince = mSelectedCountry.Provinces.Where(x => x.Name == item.Title).FirstOrDefault();
                        if (foundProvince != null)
                        {
                            mSelectedProvinceCode = foundProvince.Code;
                            prov.Text = foundProvince.Name;
                            mUser.Address ??= new APPAddress();
                            mUser.Address.ProvinceCode = foundProvince.Code;
                            mUser.Address.ProvinceName = foundProvince.Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Delete button stays disabled until the reason field holds non-whitespace text.
        /// AfterTextChanged rechecks it on every edit, and Cancel has no action.
        /// </summary>
        private void PromptDeleteAccount(object sender, EventArgs e)
        {
            AlertView alert = new AlertView(mActivity);

            alert.SetTitle(BookItCore.AppLocalization.Labels.common_areYouSure);
            alert.SetMessage(BookItCore.AppLocalization.Messages.usr_account_delete_prompt);
            EditText messageView = alert.AttachAlertTextView(alert, "Delete Account - Reason", mActivity);

            List<AlertView.AlertButtonOption> buttons = new List<AlertView.AlertButtonOption>();
            buttons.Add(new AlertView.AlertButtonOption(
               BookItCore.AppLocalization.Labels.common_cancel, TelleLio.AndroidNS.Extensions.AlertView.AlertButtonType.Default, null));
            AlertView.AlertButtonOption btn = new AlertView.AlertButtonOption(
                    BookItCore.AppLocalization.Labels.common_delete,
                    TelleLio.AndroidNS.Extensions.AlertView.AlertButtonType.Destructive, () =>
                    {
                        DeleteAccount(messageView.Text);
                    });
            buttons.Add(btn);

            alert.SetButtons(buttons);
            alert.Show();

            // Runs after alert.Show(), and it is from this point that btn.Button is read.
            btn.Button.DisableButton();

            messageView.AfterTextChanged += (cs, ce) =>
            {
                if (!string.IsNullOrWhiteSpace(messageView.Text))
                {
                    btn.Button.EnableButton();
                }
                else
                {
                    btn.Button.DisableButton();
                }
            };
        }

        /// <summary>
        /// Sends the reason to DeleteProfile with 0L. On success the current account is logged out.
        /// A server failure shows the server's message, and a null response shows the "try again
        /// later" toast.
        /// </summary>
        private void DeleteAccount(string pReason)
        {
            ShowLoading();

            ThreadPool.QueueUserWorkItem(async o =>
            {
                var ret = await WebHandler.Instance.DeleteProfile(BookItApp.Auth, pReason, 0L);

                mActivity.RunOnUiThread(() =>
                {
                    HideLoading();
                    if (ret != null)
                    {
                        if (ret.Success)
                        {
                            AccountHandler.LogoutCurrentAccount(mActivity);
                        }
                        else
                        {
                            mActivity.ToastMessage(ret.Message, ToastMessageStatus.Error, ToastLength.Short);
                        }
                    }
                    else
                    {
                        mActivity.ToastMessage(BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater, ToastMessageStatus.Error, ToastLength.Short);
                    }
                });
            });
        }
    }
}
