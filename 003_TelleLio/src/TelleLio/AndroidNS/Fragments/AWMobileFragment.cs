/*
 * Collects the customer's address for a mobile (visiting) booking step of a wizard, then checks
 * whether it lies inside the service's mobile area. OnViewCreated wires the input fields and lists
 * saved addresses, either from preferences or from the local user's profile. It also loads the
 * country list in the background and pre-selects the company's country and province. Country and
 * province are chosen in separate picker activities whose results return through OnActivityResult.
 * CheckMobileAvailability geocodes the address, measures its distance to each service location,
 * stores the nearby ones on the request item and offers to continue, change the address or go
 * back. GetNextData then saves the entered address, with the coordinates cached by the last check,
 * to preferences and to the request item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Content.PM;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using TelleLio.AndroidNS.domain;
using Newtonsoft.Json.Linq;
using TelleLio.Models.Models;
using SharedCore.Domain;
using SharedCore.Helpers;
using BookItCore.AppLocalization;
using TelleLio.AndroidNS.Helpers;
using App = TelleLio.AndroidNS;
using System.Threading;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Wizard step that takes part in the flow only when ShouldShowPage returns true. It reads the
    /// service through AWController and writes its results to AWRequestItem.
    /// </summary>
    public class AWMobileFragment : AWFragment
    {

        /// <summary>
        /// Set by the wizard constructor, replaced in OnCreate by the attached activity, and set to
        /// AWController in GetPrereqData if still null. All UI-thread marshalling and alerts go
        /// through it.
        /// </summary>
        private Android.App.Activity mActivity;
        private View mLayout;
        private ViewGroup mParentContainer;
        /// <summary>
        /// Code of the chosen province, sent as ProvinceCode by GetMobileAddress. It is empty until
        /// a province is matched, and reset to empty whenever a new country is picked.
        /// </summary>
        string mSelectedProvinceCode = "";

        ThemeTextView tvMobileMessage, tvSavedTitle, tvNewTitle;
        EditText etAddress1, etAddress2, etAddress3, etCity, etCountry, etProvince, etPostal;
        LoadingButton btnCheckMobile;
        LinearLayout llSavedAddresses, llSavedAddressesContainer;

        /// <summary>
        /// Copied from the service in SetData. CheckMobileAvailability reads its distance limits
        /// and note from here.
        /// </summary>
        BIServiceMobileOptions mMobileOptions;
        /// <summary>
        /// Null until the background load in SetProvinceAndCountry finishes. PreFillAddress looks
        /// up countries in it by code.
        /// </summary>
        List<BICountry> mCountryList;
        /// <summary>
        /// Comes from the company default, the country picker or a tapped saved address.
        /// GetMobileAddress reads its Code.
        /// </summary>
        BICountry mSelectedCountry;

        /// <summary>
        /// Coordinates of the address from the latest successful availability check. GetNextData
        /// copies them onto the saved address.
        /// </summary>
        double? mSelectedAddressLatitude;
        double? mSelectedAddressLongtitude;

        /// <summary>
        /// Android needs a public parameterless constructor to recreate a fragment. The controller,
        /// activity and title set by the other constructor are left unset here.
        /// </summary>
        public AWMobileFragment() { }

        /// <summary>
        /// Keeps the wizard activity both as the controller and as the activity used for UI work,
        /// and takes the step title from the localized labels.
        /// </summary>
        public AWMobileFragment(App.WizardActivity pInstanceActivity) : base(pInstanceActivity)
        {
            AWController = pInstanceActivity;
            mActivity = pInstanceActivity;
            this.WizardTitle = TelleLioCore.AppLocalization.Labels.mobile_mobile;
        }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The attached activity replaces whatever the constructor stored.
            mActivity = this.Activity;

        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // attachToRoot is false because the fragment manager adds the returned view itself.
            // The container only supplies layout parameters.
            mLayout = inflater.Inflate(Resource.Layout.AWMobile, container, false);
            mParentContainer = container;
            // Use this to return your custom view for this Fragment
            return mLayout;
        }
         
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {

            base.OnViewCreated(view, savedInstanceState);

            var act = (AndroidX.AppCompat.App.AppCompatActivity)this.Activity;
            var theme = TelleLioApp.Theme;

            tvMobileMessage = view.FindViewById<ThemeTextView>(Resource.Id.tvMobileMessage);
            tvSavedTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvSavedTitle);
            tvNewTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvNewTitle);
            etAddress1 = view.FindViewById<EditText>(Resource.Id.etAddress1);
            etAddress2 = view.FindViewById<EditText>(Resource.Id.etAddress2);
            etAddress3 = view.FindViewById<EditText>(Resource.Id.etAddress3);
            etCity = view.FindViewById<EditText>(Resource.Id.etCity);
            etCountry = view.FindViewById<EditText>(Resource.Id.etCountry);
            etProvince = view.FindViewById<EditText>(Resource.Id.etProvince);
            etPostal = view.FindViewById<EditText>(Resource.Id.etPostal);
            btnCheckMobile = view.FindViewById<LoadingButton>(Resource.Id.btnCheckMobile);
            llSavedAddresses = view.FindViewById<LinearLayout>(Resource.Id.llSavedAddresses);
            llSavedAddressesContainer = view.FindViewById<LinearLayout>(Resource.Id.llSavedAddressesContainer);

            // Country and province are not watched here because their text is set in code.
            // OnActivityResult calls CheckEnableButton itself after a picker result.
            etAddress1.TextChanged += CheckEnableButton;
            etAddress2.TextChanged += CheckEnableButton;
            etAddress3.TextChanged += CheckEnableButton;
            etCity.TextChanged += CheckEnableButton;
            etPostal.TextChanged += CheckEnableButton;

            // The Done action is what ClearTextFocus tests for, so each watched field gets it.
            etAddress1.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            etAddress2.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            etAddress3.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            etCity.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            etPostal.ImeOptions = Android.Views.InputMethods.ImeAction.Done;

            etAddress1.EditorAction += ClearTextFocus;
            etAddress2.EditorAction += ClearTextFocus;
            etAddress3.EditorAction += ClearTextFocus;
            etCity.EditorAction += ClearTextFocus;
            etPostal.EditorAction += ClearTextFocus;

            tvSavedTitle.Type = LabelType.Title;
            tvSavedTitle.Text = Labels.svc_mobile_savedAddresses;
            tvNewTitle.Type = LabelType.Title;
            tvNewTitle.Text = Labels.svc_mobile_addNewAddress;

            view.FindViewById<TextInputLayout>(Resource.Id.tlAddress1).Hint = Labels.common_address;
            view.FindViewById<TextInputLayout>(Resource.Id.tlAddress2).Hint = Labels.common_address2;
            view.FindViewById<TextInputLayout>(Resource.Id.tlAddress3).Hint = Labels.common_address3;
            view.FindViewById<TextInputLayout>(Resource.Id.tlcity).Hint = Labels.common_city;
            view.FindViewById<TextInputLayout>(Resource.Id.tlCountry).Hint = Labels.common_country;
            view.FindViewById<TextInputLayout>(Resource.Id.tlProvince).Hint = Labels.common_province;
            view.FindViewById<TextInputLayout>(Resource.Id.tlpostal).Hint = Labels.common_postal;

            btnCheckMobile.IsPrimary = true;
            btnCheckMobile.Text = Labels.appt_checkMobileAvailability;
            btnCheckMobile.Click += CheckMobileAvailability;

            // Addresses saved in preferences take priority. The profile address is fetched only
            // when the saved list is empty.
            var savedAddresses = StaticPreferences.GetSavedAddresses(mActivity);
            if (savedAddresses.Count > 0)
            {
                savedAddresses.ForEach(x => { this.AddAddressToStack(x); });
            }
            else
            {
                // The local user is read on a thread-pool thread, and the view changes are posted
                // back with RunOnUiThread.
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    var user = await DataHelper.GetLocalUserData(TelleLioApp.Auth);
                    this.mActivity.RunOnUiThread(() =>
                    {
                        // The container is shown only for a profile address with a non-blank first
                        // line. That address is added to the list on screen but is not written to
                        // preferences here.
                        if (user.Address != null)
                        {
                            if (!string.IsNullOrWhiteSpace(user.Address.Address1))
                            {
                                this.AddAddressToStack(user.Address);
                                this.llSavedAddressesContainer.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                this.llSavedAddressesContainer.Visibility = ViewStates.Gone;
                            }
                        }
                        else
                        {
                            this.llSavedAddressesContainer.Visibility = ViewStates.Gone;
                        }
                    });
                });
            }

            // The button starts disabled. CheckEnableButton, or tapping a saved address, enables
            // it later.
            btnCheckMobile.DisableButton();
            // Returns at once; the country list loads in the background and fills the fields
            // later.
            SetProvinceAndCountry();
            SetData();
        }

        /// <summary>
        /// On Done, clears the field's focus and hides the soft keyboard, using the window token of
        /// whatever view still has focus afterwards. If no view has focus, the keyboard is left as
        /// it is.
        /// </summary>
        private void ClearTextFocus(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                (sender as EditText).ClearFocus();

                var inputManager = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Context.InputMethodService);

                var view = Activity.CurrentFocus;
                if (view != null)
                {
                    inputManager.HideSoftInputFromWindow(view.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                }
            }
        }

        private void CheckEnableButton(object sender, TextChangedEventArgs e)
        {
            bool enabled = true;
            if (string.IsNullOrWhiteSpace(this.etAddress1.Text) || string.IsNullOrWhiteSpace(this.etCity.Text)
                || string.IsNullOrWhiteSpace(this.etPostal.Text)
                || string.IsNullOrWhiteSpace(this.etCountry.Text) || string.IsNullOrWhiteSpace(this.etProvince.Text))
            {
                enabled = false;
            }

            if (enabled)
            {
                this.btnCheckMobile.EnableButton();
            }
            else
            {
                this.btnCheckMobile.DisableButton();
            }
        }

        /// <summary>
        /// Posted to the UI thread because GetPrereqData may call it off that thread. If the
        /// service or its mobile options are null, mMobileOptions and the message keep their
        /// previous values.
        /// </summary>
        private void SetData()
        {
            mActivity.RunOnUiThread(() =>
            {
                if (this.AWController.mService != null)
                {
                    mMobileOptions = AWController.mService.MobileOptions;
                    if (mMobileOptions != null)
                    {
                        if (this.tvMobileMessage != null)
                        {
                            tvMobileMessage.Text = mMobileOptions.MobileNote;

                        }
                    }
                }

            });
        }

        /// <summary>
        /// Country and province stay disabled behind a loading dialog until the country list
        /// arrives. The company's address codes become the default selection.
        /// </summary>
        private void SetProvinceAndCountry()
        {
            etCountry.Enabled = false;
            etProvince.Enabled = false;
            var progress = StaticHelper.GetLoadingDialog(mActivity);

            ThreadPool.QueueUserWorkItem(async state =>
            {
                var countries = await DataHelper.GetCountries();
                var company = TelleLioApp.CurrentCompany;
                var countryVal = company.Address.CountryCode;
                var provinceValue = company.Address.ProvinceCode;
                mActivity.RunOnUiThread(() =>
                {
                    mCountryList = countries.Countries;
                    // Matched by Code. With no match both fields stay empty and mSelectedCountry
                    // keeps its previous value.
                    var country = mCountryList.Where(x => x.Code == countryVal).FirstOrDefault();
                    if (country != null)
                    {
                        this.mSelectedCountry = country;
                        this.etCountry.Text = country.Name;

                        // The province is looked up only inside the matched country, so a company
                        // province code is ignored if its country is not found.
                        var province = country.Provinces.Where(x => x.Code == provinceValue).FirstOrDefault();
                        if (province != null)
                        {
                            mSelectedProvinceCode = province.Code;
                            this.etProvince.Text = province.Name;
                        }
                    }

                    this.etCountry.Enabled = true;
                    this.etProvince.Enabled = true;
                    this.etCountry.Clickable = true;
                    // Not focusable, so a tap fires the click listener instead of opening the
                    // keyboard.
                    this.etCountry.Focusable = false;
                    this.etCountry.FocusableInTouchMode = false;
                    var listenerProvince = new App.Listeners.LocalOnClickListener();
                    listenerProvince.HandleOnClick = () =>
                    {
                        // Request code 0 marks the country picker in OnActivityResult. The whole
                        // country list travels as a JSON extra.
                        var intent = new Intent(mActivity, typeof(SelectCountryActivity));
                        intent.PutExtra("countries", JsonConvert.SerializeObject(this.mCountryList));
                        intent.PutExtra("forCountryCodes", false);
                        this.StartActivityForResult(intent, 0);
                    };
                    this.etCountry.SetOnClickListener(listenerProvince);

                    this.etProvince.Clickable = true;
                    this.etProvince.Focusable = false;
                    this.etProvince.FocusableInTouchMode = false;
                    var listenerState = new App.Listeners.LocalOnClickListener();
                    listenerState.HandleOnClick = () =>
                    {
                        var intent = new Intent(mActivity, typeof(SelectListActivity));
                        // Each province is sent with id 0 and its name as the title.
                        // OnActivityResult therefore matches the chosen item back by name.
                        var items = mSelectedCountry.Provinces.Select(x => new SelectListItem(0, x.Name, null)).ToList();
                        intent.PutExtra("items", JsonConvert.SerializeObject(items));
                        this.StartActivityForResult(intent, 1);
                    };
                    this.etProvince.SetOnClickListener(listenerState);
                    progress.Dismiss();
                });

            });
        }

        /// <summary>
        /// Request code 0 returns a country and 1 returns a province, each as JSON in the "data"
        /// extra.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == 0 && resultCode == (int)Android.App.Result.Ok)
            {
                var intent = data;
                var info = intent.Extras.GetString("data");

                var item = JsonConvert.DeserializeObject<BICountry>(info);
                if (item != null)
                {
                    mSelectedCountry = item;
                    this.etCountry.Text = item.Name;
                    // A new country clears the province, so a province from the previous country
                    // cannot stay selected.
                    mSelectedProvinceCode = "";
                    this.etProvince.Text = "";
                }
            }

            // A province result applies only while a country is selected. If no province of that
            // name exists in the country, both fields stay unchanged.
            if (requestCode == 1 && resultCode == (int)Android.App.Result.Ok && mSelectedCountry != null)
            {
                var intent = data;
                var info = intent.Extras.GetString("data");

                var item = JsonConvert.DeserializeObject<SelectListItem>(info);
                var stateItem = mSelectedCountry.Provinces.Where(x => x.Name == item.Title).FirstOrDefault();
                if (stateItem != null)
                {
                    mSelectedProvinceCode = stateItem.Code;
                    this.etProvince.Text = stateItem.Name;
                }
            }
            // Re-checks the button after every result, cancelled ones included, since country and
            // province have no TextChanged handler.
            this.CheckEnableButton(null, null);
        }

        /// <summary>
        /// Adds one row to the saved-address list: a single-line summary that takes the spare
        /// width, and a close icon 50 pixels wide. Tapping the row fills the form; tapping the icon
        /// deletes the address from preferences and from the list.
        /// </summary>
        private void AddAddressToStack(APPAddress pItem)
        {
            var displayMetrics = (mActivity as Context).Resources.DisplayMetrics;
            var width = displayMetrics.WidthPixels;

            LinearLayout llContainer = new LinearLayout(mActivity as Context);
            LinearLayout.LayoutParams containerParams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            containerParams.SetMargins(0, 5, 0, 5);
            llContainer.SetPadding(36, 30, 36, 30);
            llContainer.Orientation = Orientation.Horizontal;
            llContainer.LayoutParameters = containerParams;

            // The row background is the theme's primary color at 0.7 alpha.
            llContainer.SetBackgroundColor(TelleLioApp.Theme.PrimaryColor.GetColorWithAlpha(0.7f));

            ThemeTextView tvPermissionText = new ThemeTextView(mActivity as Context);

            LinearLayout.LayoutParams textParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            // Weight 1 lets the text fill whatever width the fixed-size icon leaves.
            textParams.Weight = 1f;
            textParams.Gravity = GravityFlags.Start;
            tvPermissionText.LayoutParameters = textParams;
            tvPermissionText.Text = pItem.ToString();
            tvPermissionText.SetTextColor(TelleLioApp.Theme.PrimaryTextColor);
            tvPermissionText.Gravity = GravityFlags.CenterVertical;
            tvPermissionText.TextAlignment = TextAlignment.TextStart;
            tvPermissionText.SetLines(1);


            ImageView removeView = new ImageView(mActivity as Context);
            LinearLayout.LayoutParams btnParams = new LinearLayout.LayoutParams(50, LinearLayout.LayoutParams.WrapContent);
            removeView.LayoutParameters = btnParams;
            var drawable = (this.mActivity as Context).GetDrawable(Resource.Drawable.ic_close);
            // Both the drawable tint and the view's color filter use the primary text color.
            drawable.SetTint((int)TelleLioApp.Theme.PrimaryTextColor);
            removeView.SetImageDrawable(drawable);
            removeView.SetColorFilter(new Android.Graphics.Color((int)TelleLioApp.Theme.PrimaryTextColor),
                            Android.Graphics.PorterDuff.Mode.SrcIn);
            llContainer.AddView(tvPermissionText);
            llContainer.AddView(removeView);

            this.llSavedAddresses.AddView(llContainer);

            llContainer.Clickable = true;
            llContainer.Click += (s, e) =>
            {
                this.PreFillAddress(pItem);
                // Enables the button outright after the prefill, overriding whatever state the
                // field TextChanged handlers left it in.
                btnCheckMobile.EnableButton();
            };

            removeView.Clickable = true;
            removeView.Click += (s, e) =>
            {
                // The same address instance that built the row is passed for removal, then the row
                // is removed from the list.
                StaticPreferences.TryRemoveAddressFromList(this.mActivity, pItem);
                this.llSavedAddresses.RemoveView(llContainer);
            };

        }

        /// <summary>
        /// Shows the loading state, then does all geocoding and distance work on a thread-pool
        /// thread. The outcome goes to the request item and an alert on the UI thread.
        /// </summary>
        private void CheckMobileAvailability(object sender, EventArgs e)
        {
            this.btnCheckMobile.ShowLoading();
            var address = this.GetMobileAddress();
            if (string.IsNullOrEmpty(address.Address1))
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(async state =>
            {
                // Keyed by LocationId, so each location is recorded at most once.
                var closestLocationDistances = new Dictionary<long, MapDistance>();

                var locations = AWController.mService.Locations;

                // Check if mobile location is within premium price range
                var isWithinPremiumPrice = true;
                // Holds the distance of the location processed last; only the per-location
                // comparisons below use it.
                var distanceKM = 0.0;

                try
                {
                    MapCoordinates coordinates = new MapCoordinates();
                    // Stored coordinates are reused; otherwise the address is geocoded.
                    // GetMobileAddress itself assigns no coordinates.
                    if (address.Latitude != null && address.Longitude != null)
                    {
                        coordinates = new MapCoordinates(address.Latitude.Value, address.Longitude.Value);
                    }
                    else
                    {
                        coordinates = await MapsHelper.GetCoordinates(address, "YOUR_MAPS_API_KEY");
                    }

                    // If geocoding finds nothing, an alert is shown and the check stops. In that
                    // case the request item's distances are left as they were.
                    if (coordinates == null)
                    {
                        this.mActivity.RunOnUiThread(() =>
                        {
                            this.mActivity.Alert(Labels.common_addressNotFound, Messages.common_addressNotFound_prompt);
                            this.btnCheckMobile.HideLoading();
                        });
                        return;
                    }

                    // Cached for GetNextData and copied onto the address shown in the result
                    // alert.
                    this.mSelectedAddressLatitude = coordinates.Latitude;
                    this.mSelectedAddressLongtitude = coordinates.Longitude;
                    address.Latitude = coordinates.Latitude;
                    address.Longitude = coordinates.Longitude;

                    foreach (var item in locations)
                    {
                        // Fix for when MobileAddresses are from times as an affiliate and has no LocationId
                        if (item.LocationId <= 0)
                            continue;

                        var locationAddress = new APPAddress(item.Address);

                        // Fix for LocationsController.GetLocations not returning latitude and langitude
                        locationAddress.Latitude = (double)item.Latitude;
                        locationAddress.Longitude = (double)item.Longitude;

                        // A location at 0,0 counts as having no coordinates and is geocoded from
                        // its address instead.
                        var locationCoordinates = new MapCoordinates();
                        if (locationAddress.Latitude != null && locationAddress.Longitude != null
                            && locationAddress.Latitude != 0 && locationAddress.Longitude != 0)
                        {
                            locationCoordinates = new MapCoordinates(locationAddress.Latitude.Value, locationAddress.Longitude.Value);
                        }
                        else
                        {
                            locationCoordinates = await MapsHelper.GetCoordinates(locationAddress, "YOUR_MAPS_API_KEY");
                        }

                        // A location that still resolves to 0,0 after geocoding is left out of
                        // both the area list and the pricing check.
                        if (locationCoordinates.Latitude == 0 && locationCoordinates.Longitude == 0)
                        {
                            continue;
                        }

                        // Distance from the location to the customer, tagged with the location id
                        // so later steps know which location it belongs to.
                        var dist = await MapsHelper.GetDistanceInMeters(locationCoordinates, coordinates, "YOUR_MAPS_API_KEY");
                        dist.FromLocationId = item.LocationId;
                        distanceKM = dist.DistanceKM;

                        if (dist.IsInvalid)
                        {
                            continue;
                        }


                        // Only locations strictly closer than the maximum distance count as
                        // nearby. With a maximum of 30, a location 25 km away is added and one 40
                        // km away is not.
                        if (distanceKM < this.mMobileOptions.MobileMaxDistance)
                        {
                            if (closestLocationDistances.ContainsKey(item.LocationId) == false)
                            {
                                closestLocationDistances.Add(item.LocationId, dist);
                            }
                        }

                        // isWithinPremiumPrice starts true and is cleared by any measured location
                        // not strictly between the free and maximum distances. With free 10 and
                        // max 30, a distance of 25 keeps it true, while 5 or 40 clears it.
                        if (!(distanceKM < this.mMobileOptions.MobileMaxDistance && distanceKM > this.mMobileOptions.MobileFreeDistance))
                        {
                            isWithinPremiumPrice = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the stack trace is printed. The distances gathered before the exception
                    // are still stored and the result alert is still shown.
                    Console.WriteLine(ex.StackTrace);
                }

                // Written even when empty, so later steps see the outcome of the latest check. The
                // write happens on the worker thread.
                this.AWRequestItem.ClosestMobileLocationDistances = closestLocationDistances;

                this.mActivity.RunOnUiThread(() =>
                {
                    this.btnCheckMobile.HideLoading();

                    // Any nearby location means inside the area; the premium case shows the
                    // service's mobile note, and the other case shows the generic prompt. Change
                    // address does nothing, and continue advances the wizard. With no nearby
                    // location, a mobile-only service offers just a dismiss, and otherwise book in
                    // store moves the wizard back.
                    if (closestLocationDistances.Count > 0)
                    {
                        if (isWithinPremiumPrice)
                        {
                            var prompt = string.Format("{0}\n\n{1}", address.ToString(), this.mMobileOptions.MobileNote);
                            this.mActivity.Alert(Labels.appt_mobile_withinArea_title, prompt, Labels.appt_mobile_changeAddress,
                                Labels.appt_mobile_continueBooking,
                                () => { }, () => { this.AWController.GoNext(); }
                            );
                        }
                        else
                        {
                            var prompt = string.Format("{0}\n\n{1}", address.ToString(), Messages.appt_mobile_withinArea_prompt);
                            this.mActivity.Alert(Labels.appt_mobile_withinArea_title, prompt, Labels.appt_mobile_changeAddress,
                                Labels.appt_mobile_continueBooking,
                                () => { }, () => { this.AWController.GoNext(); }
                            );
                        }
                    }
                    else
                    {
                        var prompt = string.Format("{0}\n\n{1}", address.ToString(), Messages.appt_mobile_outsideArea_prompt);
                        if (AWController.mService.MobileOnly == true)
                        {
                            this.mActivity.Alert(Labels.appt_mobile_outsideArea_title, prompt, () => { });
                        }
                        else
                        {
                            this.mActivity.Alert(Labels.appt_mobile_outsideArea_title, prompt, Labels.appt_mobile_bookInStore,
                                Labels.appt_mobile_changeAddress, () => { this.AWController.GoBack(); }, () => { }
                            );
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Fills every field from a saved address and selects the country with a matching code from
        /// the loaded list. mSelectedProvinceCode is not changed here.
        /// </summary>
        private void PreFillAddress(APPAddress pItem)
        {
            this.etAddress1.Text = pItem.Address1;
            this.etAddress2.Text = pItem.Address2;
            this.etAddress3.Text = pItem.Address3;
            this.etCity.Text = pItem.City;
            this.etProvince.Text = pItem.ProvinceName;
            this.etCountry.Text = pItem.CountryName;
            this.etPostal.Text = pItem.PostalCode;

            var country = this.mCountryList.Where(x => x.Code == pItem.CountryCode).FirstOrDefault();
            if (country != null)
            {
                this.mSelectedCountry = country;
            }
        }

        /// <summary>
        /// Builds an address from the current field text plus the selected province and country
        /// codes. Coordinates are not set here.
        /// </summary>
        private APPAddress GetMobileAddress()
        {
            var address = new APPAddress()
            {
                Address1 = this.etAddress1.Text,
                Address2 = this.etAddress2.Text,
                Address3 = this.etAddress3.Text,
                City = this.etCity.Text,
                ProvinceName = this.etProvince.Text,
                ProvinceCode = this.mSelectedProvinceCode,
                CountryName = this.etCountry.Text,
                CountryCode = this.mSelectedCountry.Code,
                PostalCode = this.etPostal.Text,
            };
            return address;
        }

        /// <summary>
        /// The page appears when the service is mobile-only, or when the request is mobile and the
        /// service offers mobile bookings.
        /// </summary>
        public override bool ShouldShowPage()
        {
            var canShow = false;
            if (this.AWController.mService.MobileOnly == true)
            {
                canShow = true;
            }
            else if (this.AWController.mRequestItem.IsMobile == true
                && this.AWController.mService.MobileOptions.MobileAvailable == true)
            {
                canShow = true;
            }

            return canShow;
        }

        /// <summary>
        /// Contains no await, so it completes synchronously. If the fragment has not been created
        /// yet, the controller serves as the activity for SetData.
        /// </summary>
        public override async Task GetPrereqData()
        {
            if (mActivity == null)
                mActivity = this.AWController;

            this.SetData();
        }

        /// <summary>
        /// The work is posted with RunOnUiThread, which Android runs immediately when already on
        /// the UI thread. Here the province is not required, unlike in CheckEnableButton. A saved
        /// mobile address replaces the store location on the request.
        /// </summary>
        public override async Task GetNextData()
        {
            mActivity.RunOnUiThread(() =>
            {
                if (this.AWRequestItem.IsMobile == true)
                {
                    if (string.IsNullOrWhiteSpace(etAddress1.Text) == false &&
                        string.IsNullOrWhiteSpace(etCity.Text) == false &&
                        string.IsNullOrWhiteSpace(etCountry.Text) == false &&
                        string.IsNullOrWhiteSpace(etPostal.Text) == false)
                    {
                        var address = this.GetMobileAddress();

                        // Coordinates are attached only when an availability check has cached both
                        // values.
                        if (this.mSelectedAddressLatitude.HasValue && this.mSelectedAddressLongtitude.HasValue)
                        {
                            address.Latitude = this.mSelectedAddressLatitude.Value;
                            address.Longitude = this.mSelectedAddressLongtitude.Value;
                        }
                        StaticPreferences.TrySaveAddressToList(this.mActivity, address);
                        this.AWRequestItem.MobileAddress = address;
                        this.AWRequestItem.StoreLocation = null;
                    }
                }
            });
        }
    }
}
