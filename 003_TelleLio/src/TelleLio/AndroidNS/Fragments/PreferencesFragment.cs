/*
 * Lets the user view and change two profile preferences, a preferred staff gender and a set of
 * staff to exclude, and save them to the server. Creating the view calls GetDataLists, which
 * downloads the profile and reads the local user. SetDetails then fills the two labels from
 * mPreferences. Tapping a panel loads the genders or staff on a thread-pool thread and opens
 * SelectListActivity with a JSON list whose id 0 entry means "no preference". OnActivityResult
 * edits mPreferences, and Update copies that list into mUser before sending it. Background work
 * returns through RunOnUiThread before it touches any view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models;
using TelleLio.Models.Models;
using BookItCore.AppLocalization;
using Newtonsoft.Json;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.WebServices;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using AppBarLayout = Google.Android.Material.AppBar.AppBarLayout;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace TelleLio.AndroidNS.fragments
{
    public class PreferencesFragment : AndroidX.Fragment.App.Fragment, View.IOnClickListener
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult so OnActivityResult can tell which picker
        /// returned.
        /// </summary>
        const int RESULT_SELECT_GENDER = 1;
        const int RESULT_SELECT_STAFF = 2;
        /// <summary>
        /// Set in OnCreate. Background callbacks use it for RunOnUiThread and toasts.
        /// </summary>
        private Activity mActivity;
        /// <summary>
        /// Holds the dialog from the latest ShowLoading call, which HideLoading dismisses.
        /// </summary>
        private ProgressDialog mProgressDialog;

        public EventHandler CheckEditAction;

        private Button mBtnUpdate;
        private ThemeTextView mTxtStaffGender, mTxtExcludeStaff;
        private LinearLayout mLLStaffGender, mLLExcludeStaff;

        public APPUser mUser;
        /// <summary>
        /// Cache filled on the first gender tap. While it is null, OnClick fetches it again.
        /// </summary>
        public List<BIGender> mGenderList;
        /// <summary>
        /// mAllStaff is cached the same way as the genders. mExludedStaff is rebuilt from each
        /// staff-picker result and only used to build the label text.
        /// </summary>
        public List<APPUser> mAllStaff, mExludedStaff;
        /// <summary>
        /// Working list of preferences. It starts as the same object as mUser.UserPreferences, so
        /// in-place edits change the user's list too. Removals build a new list with
        /// Where().ToList(), which is why Update assigns it back to mUser.
        /// </summary>
        public List<APPUserPreference> mPreferences;
        public List<int> mSelectedItemsPosition = new();

        public PreferencesFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Kept so later lambdas can reach the activity.
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.APreferences, container, false);

            var main = (AndroidX.AppCompat.App.AppCompatActivity)Activity;
            var Theme = BookItApp.Theme;

            
            var toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            // The inflated toolbar becomes the action bar. Its own title is cleared so only the
            // themed title view shows text.
            main.SetSupportActionBar(toolbar);
            toolbar.Title = "";
            #region Toolbar
            var Toolbar_title = view.FindViewById<ThemeTextView>(Resource.Id.toolbarTitle);
            Toolbar_title.Type = LabelType.Subtitle;
            Toolbar_title.Text = Labels.menu_preferences;

            ThemeHelper.SetViewColors(main, Theme.NavBarColor, Theme.NavBarTextColor, toolbar);
            var img_back = view.FindViewById<ImageView>(Resource.Id.img_back);
            var imgbtn_back = (View)img_back;
            imgbtn_back.Clickable = true;
            imgbtn_back.Enabled = true;
            imgbtn_back.Click += delegate {
                mActivity.OnBackPressed();
            };
            #endregion

            mLLStaffGender = view.FindViewById<LinearLayout>(Resource.Id.staff_gender_panel);
            mLLExcludeStaff = view.FindViewById<LinearLayout>(Resource.Id.exclude_staff);

            var label = view.FindViewById<ThemeTextView>(Resource.Id.lbl_exclude_staff);
            var lblSubtitle2 = view.FindViewById<ThemeTextView>(Resource.Id.lblSubtitle2);
            label.Type = LabelType.SubtitleText;
            lblSubtitle2.Type = LabelType.SubtitleText;

            //labels
            lblSubtitle2.Text = Labels.usr_preferences_staffGender;
            label.Text = Labels.usr_preferences_excludeStaff;

            mTxtStaffGender = view.FindViewById<ThemeTextView>(Resource.Id.txt_staff_gender);
            mTxtExcludeStaff = view.FindViewById<ThemeTextView>(Resource.Id.txt_exclude_staff);

            // Both panels share OnClick, which tells them apart by reference.
            mLLStaffGender.SetOnClickListener(this);
            mLLExcludeStaff.SetOnClickListener(this);

            mBtnUpdate = view.FindViewById<Button>(Resource.Id.btn_booknow);
            mBtnUpdate.Click += Update;
            mBtnUpdate.Text = Labels.common_updateBtn.ToUpper();

            // Starts loading before the view is returned. SetDetails runs later on the UI thread,
            // after the fields above are assigned.
            GetDataLists();
            
            return view;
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
        /// The picker is launched only if its list loaded. The panel highlight is removed in both
        /// cases.
        /// </summary>
        public void OnClick(View v)
        {
            if (v == mLLStaffGender)
            {
                ShowLoading();
                mLLStaffGender.ShowSelectedView();
                ThreadPool.QueueUserWorkItem(async (object state) => 
                {
                    // Fetched once; later taps reuse the cached list.
                    if (mGenderList == null)
                        mGenderList = await DataHelper.GetStaffGenders(BookItApp.Auth);

                    mActivity.RunOnUiThread(() => 
                    {
                        HideLoading();
                        if (mGenderList != null) 
                        {
                            var intent = new Intent(mActivity, typeof(SelectListActivity));
                            var selectable_genders = mGenderList
                                .Select(x => new SelectListItem(x.Id, x.DisplayName))
                                .ToList();
                            // Id 0 goes first as "no preference", and OnActivityResult treats that
                            // id as removing the gender preference.
                            selectable_genders.Insert(0, new SelectListItem(0, Labels.common_noPreference));
                            intent.PutExtra("items", JsonConvert.SerializeObject(selectable_genders));
                            StartActivityForResult(intent, RESULT_SELECT_GENDER);
                        }

                        mLLStaffGender.RemoveSelectedView();
                    });
                });
            }
            else if (v == mLLExcludeStaff)
            {
                mLLExcludeStaff.ShowSelectedView();
                ShowLoading();

                ThreadPool.QueueUserWorkItem(async (object state) =>
                {
                    // On the first use, the company staff are downloaded and then read back
                    // through GetCompanyStaff.
                    if (mAllStaff == null) 
                    {
                        await DataHelper.DownloadCompanyStaff(BookItApp.Auth);
                        mAllStaff = await DataHelper.GetCompanyStaff(BookItApp.Auth);
                    }
                    
                    mActivity.RunOnUiThread(() =>
                    {
                        HideLoading();
                        if (mAllStaff != null) 
                        {
                            var intent = new Intent(mActivity, typeof(SelectListActivity));
                            var allstaff_items = new List<SelectListItem>();
                            allstaff_items.Add(new SelectListItem(0, Labels.common_noPreference));

                            foreach (var staff in mAllStaff)
                            {
                                // Builds the subtitle. For example, a staff member with Position
                                // "Stylist" and locations "North" and "South" gets "Stylist at
                                // North, South".
                                var staff_locations = string.Join(", ", staff.EmployedLocations.Select(x => x.LocationName).ToList());
                                var staff_position_details = staff.Position + " at " + staff_locations;
                                var item = new SelectListItem(staff.UserId, staff.GetFullName(), staff_position_details);
                                allstaff_items.Add(item);
                            }
                            // Multi-select makes the picker return a list, which OnActivityResult
                            // deserializes as List<SelectListItem>.
                            intent.PutExtra("isMultiSelect", true);
                            intent.PutExtra("items", JsonConvert.SerializeObject(allstaff_items));
                            StartActivityForResult(intent, RESULT_SELECT_STAFF);
                        }

                        mLLExcludeStaff.RemoveSelectedView();
                    });
                });
            }
        }

        /// <summary>
        /// Sends the current preferences as a profile update request. The toast reports the
        /// outcome.
        /// </summary>
        void Update(object sender, EventArgs e)
        {
            ShowLoading();

            ThreadPool.QueueUserWorkItem(async (object state) => 
            {
                // Must run before CreateUpdateRequest so the request carries the edited
                // preferences.
                mUser.UserPreferences = mPreferences;
                var p = mUser.CreateUpdateRequest();
                p.CustomerId = BookItApp.Auth.UserId;

                var ret = await WebHandler.Instance.UpdateMyProfile(BookItApp.Auth, p);

                mActivity.RunOnUiThread(() => 
                {
                    HideLoading();

                    // A null response gives the generic retry message. A response with Success
                    // false shows the server's own message.
                    if (ret != null)
                    {
                        if (ret.Success) 
                        {
                            //update local data
                            ThreadPool.QueueUserWorkItem(async (object state) => 
                            {
                                var userService = await APPUserService.NewService();
                                await userService.InsertOrUpdateUserData(mUser);
                            });

                            mActivity.ToastMessage(Labels.usr_profile_updateSuccess, ToastMessageStatus.Success);
                        }
                        else mActivity.ToastMessage(ret.Message, ToastMessageStatus.Error);
                    }
                    else mActivity.ToastMessage(Messages.common_pleaseTryAgainLater, ToastMessageStatus.Error);
                });
            });
        }

        /// <summary>
        /// Loads the current user for display and starts a staff download for later use.
        /// </summary>
        public void GetDataLists()
        {
            ShowLoading();

            ThreadPool.QueueUserWorkItem(async (object state) => 
            {
                // Downloads first so that GetLocalUserData reads the refreshed profile.
                await DataHelper.DownloadMyUserProfile(BookItApp.Auth);
                mUser = await DataHelper.GetLocalUserData(BookItApp.Auth);

                mActivity.RunOnUiThread(() => 
                {
                    // If no user was found, mPreferences stays null and SetDetails leaves the
                    // labels unchanged.
                    mPreferences = mUser?.UserPreferences;
                    SetDetails();
                    HideLoading();
                });

                // Not awaited. It runs after the UI update is queued, so the staff picker may find
                // data already stored.
                _ = DataHelper.DownloadCompanyStaff(BookItApp.Auth);
            });
        }

        /// <summary>
        /// Each label starts as "no preference" and is replaced by the stored DisplayValue when a
        /// matching preference exists. The code assumes mPreferences is non-null whenever mUser is.
        /// </summary>
        public void SetDetails()
        {
            if (mUser != null)
            {
                mTxtStaffGender.Text = Labels.common_noPreference;
                int index_gender = mPreferences.FindIndex(x => x.Name == Models.Enums.UserPreferenceKey.Gender);
                if (index_gender > -1) mTxtStaffGender.Text = mPreferences[index_gender].DisplayValue;

                mTxtExcludeStaff.Text = Labels.common_noPreference;
                // Cleared here. The label shows the saved DisplayValue rather than names from this
                // list.
                mExludedStaff = new();

                int index_excludeStaff = mPreferences.FindIndex(x => x.Name == Models.Enums.UserPreferenceKey.ExcludeStaff);
                if(index_excludeStaff > -1) mTxtExcludeStaff.Text = mPreferences[index_excludeStaff].DisplayValue;
            }
        }

        /// <summary>
        /// A result other than Ok, such as a cancelled picker, changes nothing.
        /// </summary>
        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                // Any accepted selection enables the update button.
                mBtnUpdate.Enabled = true;

                if (requestCode == RESULT_SELECT_GENDER)
                {
                    // The picker returns its choice as JSON under the "data" extra.
                    var item = JsonConvert.DeserializeObject<SelectListItem>(data.Extras.GetString("data"));
                    if (item.Id == 0) 
                    {
                        // Clearing filters the gender entry out into a new list instead of editing
                        // in place.
                        mPreferences = mPreferences.Where(x => x.Name != Models.Enums.UserPreferenceKey.Gender).ToList();
                        mTxtStaffGender.Text = Labels.common_noPreference;
                    }
                    else 
                    {
                        // The id is matched against the cached gender list. Its Code becomes the
                        // stored Value and its DisplayName the shown text. If no gender matches,
                        // nothing changes.
                        var selected_gender = mGenderList.Where(x => x.Id == item.Id).FirstOrDefault();
                        if (selected_gender != null)
                        {
                            int index_gender = mPreferences.FindIndex(x => x.Name == Models.Enums.UserPreferenceKey.Gender);
                            
                            // An existing entry gets a new Value and DisplayValue.
                            if (index_gender > -1)
                            {
                                mPreferences[index_gender].Value = selected_gender.Code;
                                mPreferences[index_gender].DisplayValue = selected_gender.DisplayName;
                            }
                            else mPreferences.Add(new APPUserPreference(Models.Enums.UserPreferenceKey.Gender, selected_gender.Code, selected_gender.DisplayName));

                            mTxtStaffGender.Text = selected_gender.DisplayName;
                        }
                    }                    
                }
                else if (requestCode == RESULT_SELECT_STAFF)
                {
                    var items = JsonConvert.DeserializeObject<List<SelectListItem>>(data.Extras.GetString("data"));
                    mExludedStaff = new();
                    // Only a result that is exactly the single id 0 item clears the exclusion.
                    if (items.Count == 1 && items[0].Id == 0)
                    {
                        mPreferences = mPreferences.Where(x => x.Name != Models.Enums.UserPreferenceKey.ExcludeStaff).ToList();
                        mTxtExcludeStaff.Text = Labels.common_noPreference;
                    }
                    else 
                    {
                        // Ids and titles are joined separately. Picking ids 5 and 9 titled "X" and
                        // "Y" stores Value "5,9" and DisplayValue "X, Y".
                        var ids = new List<string>();
                        var titles = new List<string>();
                        foreach (var staff in items) 
                        {
                            ids.Add(staff.Id.ToString());
                            titles.Add(staff.Title);

                            // Matches each pick to the cached staff so the label can use full
                            // names.
                            var staff_obj = mAllStaff.Where(x => x.UserId == staff.Id).FirstOrDefault();
                            if (staff_obj != null) mExludedStaff.Add(staff_obj);
                        }

                        int index_excludeStaff = mPreferences.FindIndex(x => x.Name == Models.Enums.UserPreferenceKey.ExcludeStaff);
                        if (index_excludeStaff > -1)
                        {
                            mPreferences[index_excludeStaff].Value = string.Join(",", ids);
                            mPreferences[index_excludeStaff].DisplayValue = string.Join(", ", titles);
                        }
                        else mPreferences.Add(new APPUserPreference(Models.Enums.UserPreferenceKey.ExcludeStaff, string.Join(",", ids), string.Join(", ", titles)));

                        // The label lists full names of matched staff. If none matched, it shows
                        // "no preference" even though the preference entry was still written.
                        mTxtExcludeStaff.Text = Labels.common_noPreference;
                        if (mExludedStaff.Count > 0) mTxtExcludeStaff.Text = string.Join(", ", mExludedStaff.Select(x => x.GetFullName()).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// The dialog comes from the activity's GetLoadingDialog helper and is stored for
        /// HideLoading.
        /// </summary>
        public void ShowLoading()
        {
            mProgressDialog = new(Activity);
            mProgressDialog = mActivity.GetLoadingDialog();
        }

        /// <summary>
        /// Dismisses the dialog stored by the most recent ShowLoading, so ShowLoading must run
        /// first.
        /// </summary>
        public void HideLoading()
        {
            mProgressDialog.Dismiss();
        }
    }
}
