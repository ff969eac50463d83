/*
 * Shows the user's allergies as a multi-select list and passes adding and removing to a
 * ManageAllergiesDelegate. The fragment itself never changes mItems: after each call to the
 * delegate it clears the selection and tells the adapter to refresh. Taps toggle positions in
 * mSelectedItemsPosition, which the adapter reads through a callback, and CheckEditAction shows
 * the remove icon instead of the add icon while anything is selected. Adding asks for text in a
 * dialog and skips names that already exist, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.Helpers;
using BookItCore.AppLocalization;
using SharedCore.Domain;
using SharedCore.Interfaces;

namespace TelleLio.AndroidNS.fragments
{
    public class AllergiesFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// The list passed to the constructor is kept by reference and given to the adapter; it is
        /// never null after construction.
        /// </summary>
        public List<APPUserAllergy> mItems;
        public ManageAllergiesDelegate mManageAllergiesDelegate;

        Activity mActivity;
        ListView lsvAllergies;
        ImageView ivAdd, ivRemove;
        AllergyListAdapter mAdapter;
        ProgressDialog mProgressDialog;

        /// <summary>
        /// This list is replaced, not cleared, after add and remove. The adapter reads it through a
        /// lambda, so it always sees the current list.
        /// </summary>
        public List<int> mSelectedItemsPosition = new List<int>();
        public EventHandler CheckEditAction;

        /// <summary>
        /// The framework uses this constructor when it recreates a fragment. It leaves an empty
        /// list and no delegate, so add and remove then reach nothing.
        /// </summary>
        public AllergiesFragment()
        {
            mItems = new List<APPUserAllergy>();
        }

        /// <summary>
        /// A null pItems falls back to an empty list.
        /// </summary>
        public AllergiesFragment(List<APPUserAllergy> pItems, ManageAllergiesDelegate pManageAllergiesDelegate)
        {
            mItems = new List<APPUserAllergy>();
            if (pItems != null)
            {
                mItems = pItems;
            }

            this.mManageAllergiesDelegate = pManageAllergiesDelegate;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var v = inflater.Inflate(Resource.Layout.fragment_allergies, container, false);

            // Activity must be an AppCompatActivity. The fragment's toolbar becomes the support
            // action bar, and its own title is blanked so only tvToolbarTitle shows.
            var appCompatActivity = (AppCompatActivity)Activity;

            var theme = BookItApp.Theme;
            var toolbar = v.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolBar);
            appCompatActivity.SetSupportActionBar(toolbar);
            toolbar.Title = "";

            var tvToolbarTitle = v.FindViewById<ThemeTextView>(Resource.Id.tvToolbarTitle);
            tvToolbarTitle.Type = LabelType.Subtitle;
            tvToolbarTitle.Text = Labels.usr_allergies;

            ThemeHelper.SetViewColors(appCompatActivity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

            var ivGoBack = v.FindViewById<ImageView>(Resource.Id.ivGoBackXml);
            ivGoBack.Clickable = true;
            ivGoBack.Enabled = true;
            ivGoBack.Click += (s, e) =>
            {
                mActivity.OnBackPressed();
            };

            ivAdd = v.FindViewById<ImageView>(Resource.Id.ivAddAllergy);
            ivRemove = v.FindViewById<ImageView>(Resource.Id.ivAllergyRemove);

            ivAdd.Click += AddItem;
            ivRemove.Click += RemoveItems;

            // Starting state matches an empty selection: add is shown and remove is hidden.
            ivAdd.Visibility = Android.Views.ViewStates.Visible;
            ivRemove.Visibility = Android.Views.ViewStates.Gone;

            v.FindViewById<ThemeTextView>(Resource.Id.tvLblAllergiesDesc).Text = Messages.usr_allergy_pageInstruction;

            lsvAllergies = v.FindViewById<ListView>(Resource.Id.lsvAllergies);
            lsvAllergies.ItemClick += ClickAllergyItem;

            mAdapter = new AllergyListAdapter(Activity, mItems, () => mSelectedItemsPosition);
            lsvAllergies.Adapter = mAdapter;

            // Runs after each tap and swaps the two icons depending on whether any position is
            // selected.
            CheckEditAction += (s, e) =>
            {
                if (mSelectedItemsPosition.Count > 0)
                {
                    ivRemove.Visibility = Android.Views.ViewStates.Visible;
                    ivAdd.Visibility = Android.Views.ViewStates.Gone;
                }
                else
                {
                    ivAdd.Visibility = Android.Views.ViewStates.Visible;
                    ivRemove.Visibility = Android.Views.ViewStates.Gone;
                }
            };

            return v;
        }

        /// <summary>
        /// Toggles the tapped position together with the row's selected look. For example, tapping
        /// row 2 gives [2] and shows remove; tapping row 2 again gives [] and shows add.
        /// </summary>
        void ClickAllergyItem(Object sender, AdapterView.ItemClickEventArgs e)
        {
            var selectedPosition = e.Position;

            if (mSelectedItemsPosition.Contains(selectedPosition))
            {
                e.View.RemoveSelectedView();
                mSelectedItemsPosition.Remove(selectedPosition);
            }
            else
            {
                e.View.ShowSelectedView(true);
                mSelectedItemsPosition.Add(selectedPosition);
            }

            CheckEditAction(sender, e);
        }

        /// <summary>
        /// All positions are turned into items before any delegate call, so the later positions
        /// stay valid even if a removal shortens the list. Afterwards the selection is reset and
        /// the icons go back to add.
        /// </summary>
        void RemoveItems(Object sender, EventArgs e)
        {
            List<APPUserAllergy> mSelectedAllergies = new List<APPUserAllergy>();
            foreach (var pos in mSelectedItemsPosition)
            {
                var allergy = (APPUserAllergy)mAdapter.mItems[pos];
                mSelectedAllergies.Add(allergy);
            }

            foreach (var allergy in mSelectedAllergies)
            {
                if (mManageAllergiesDelegate != null)
                {
                    mManageAllergiesDelegate.RemoveAllergy(allergy);
                }
            }
            mSelectedItemsPosition = new List<int>();
            mAdapter.NotifyDataSetChanged();
            ivAdd.Visibility = Android.Views.ViewStates.Visible;
            ivRemove.Visibility = Android.Views.ViewStates.Gone;
        }

        /// <summary>
        /// Builds a dialog in code with one EditText. Add compares the exact text against the
        /// existing names, ignoring case: with "Peanut" listed, "peanut" does nothing. A new
        /// allergy is stamped with local DateTime.Now. Cancel only closes the dialog.
        /// </summary>
        void AddItem(Object sender, EventArgs e)
        {
            Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(mActivity).Create();
            alert.SetTitle(Labels.usr_allergy_add);
            alert.SetMessage(Messages.usr_allergy_pleaseEnter_prompt);
            LinearLayout mainLayout = new LinearLayout(mActivity);
            EditText allergyInput = new EditText(mActivity);
            LinearLayout.LayoutParams mainLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            LinearLayout.LayoutParams childLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            mainLayout.LayoutParameters = mainLayoutParams;
            mainLayout.Orientation = Orientation.Vertical;
            allergyInput.LayoutParameters = childLayoutParams;
            mainLayout.AddView(allergyInput);
            alert.SetView(mainLayout);
            alert.SetButton(Labels.common_add, (c, ev) =>
            {
                var allergyStr = allergyInput.Text;
                var exists = mItems.Any(x => x.AllergyDesc.Equals(allergyStr, StringComparison.InvariantCultureIgnoreCase));
                if (!exists)
                {
                    var allergy = new APPUserAllergy();
                    allergy.AddedOn = DateTime.Now;
                    allergy.AllergyDesc = allergyStr;
                    if (mManageAllergiesDelegate != null)
                    {
                        mManageAllergiesDelegate.AddAllergy(allergy);
                    }
                    mSelectedItemsPosition = new List<int>();
                    mAdapter.NotifyDataSetChanged();
                }
            });
            alert.SetButton2(Labels.common_cancelBtn, (c, ev) =>
            {

            });
            alert.Show();
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// The dialog from StaticHelper.GetLoadingDialog replaces the one created first.
        /// HideLoading dismisses whichever dialog is stored, so ShowLoading must run before it.
        /// </summary>
        public void ShowLoading()
        {
            mProgressDialog = new ProgressDialog(Activity);
            mProgressDialog = StaticHelper.GetLoadingDialog(Activity);
        }

        public void HideLoading()
        {
            mProgressDialog.Dismiss();
        }
    }
}
