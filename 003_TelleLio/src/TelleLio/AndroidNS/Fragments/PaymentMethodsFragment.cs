/*
 * Lists the current user's saved cards and, when the company has PayPal enabled, one added PayPal
 * entry. Tapping a card opens PaymentMethodDetailFragment in frag_container on the back stack, and
 * a footer button opens the add-card screen when card payments are enabled. GetPaymentMethods runs
 * on view creation, on pull-to-refresh and on every resume. It reads the local store and downloads
 * only when that is empty, marks every stored item as a card, adds the PayPal entry and binds a
 * new adapter on the UI thread.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.SwipeRefreshLayout.Widget;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using SharedCore.Domain;
using SharedCore.DataServices.Implementation;
using SharedCore.Helpers;
using SharedCore.WebServices;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TelleLio.AndroidNS.fragments
{
    public class PaymentMethodsFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Local type codes: GetPaymentMethods assigns them and ClickItem reads them; they do not
        /// come from the stored data.
        /// </summary>
        private const long PaymentTypeCard = 1;
        private const long PaymentTypePayPal = 2;

        private Activity mActivity;
        private PaymentMethodsAdapter mAdapter;
        private ProgressDialog mProgressDialog;
        /// <summary>
        /// Set to false in OnCreate and passed to every adapter built here.
        /// </summary>
        private bool mIsForPaymentSelection;
        private ListView mLvItems;

        public PaymentMethodsFragment()
        {

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
            mIsForPaymentSelection = false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.fragment_ind_paymentmethods, container, false);

            AppCompatActivity activity = (AppCompatActivity)Activity;
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            // Android support toolbar
            var toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.navToolbar);
            activity.SetSupportActionBar(toolbar);
            toolbar.Title = "";

            //customize the top bar
            ThemeTextView lbl_top_header;
            lbl_top_header = view.FindViewById<ThemeTextView>(Resource.Id.top_header);
            lbl_top_header.Type = LabelType.Subtitle;
            lbl_top_header.Text = AppLocalization.Labels.menu_payments;
            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

            ImageView imgBack = view.FindViewById<ImageView>(Resource.Id.button_back);
            imgBack.Clickable = true;
            imgBack.Enabled = true;
            imgBack.Click += ((object s, EventArgs e) =>
            {
                activity.OnBackPressed();
            });

            mLvItems = view.FindViewById<ListView>(Resource.Id.lv_payment_methods);
            mLvItems.ItemClick += ClickItem;

            // The add-card footer exists only when the company allows card payments; it is added
            // once each time the view is created.
            if (BookItApp.CurrentCompany.IsCardPaymentEnabled)
            {
                Button btnAdd = new Button(mActivity);
                btnAdd.SetBackgroundColor(Color.Transparent);
                btnAdd.SetTextColor(Color.Black);
                btnAdd.TextAlignment = TextAlignment.Center;
                btnAdd.SetAllCaps(false);
                btnAdd.Typeface = BookItApp.Theme.SubtitleFont;
                btnAdd.Text = AppLocalization.Labels.pay_addCardBtn.ToLower();
                // The size is 12dp converted to pixels and applied in Px units, so it is not
                // scaled a second time.
                btnAdd.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(12, mActivity));
                btnAdd.Click += AddPaymentMethod;
                mLvItems.AddFooterView(btnAdd);
            }

            GetPaymentMethods();

            // Set listview and swipe container event listeners
            SwipeRefreshLayout srlRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srl_refresh_payment_methods);
            // Awaiting GetPaymentMethods stops the refresh indicator once the data is read and the
            // bind has been posted to the UI thread.
            srlRefresh.Refresh += async delegate {
                await GetPaymentMethods();
                srlRefresh.Refreshing = false;
            };

            return view;
        }

        private void AddPaymentMethod(object sender, EventArgs e)
        {
            AddPaymentMethodActivity.OpenActivity(mActivity);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Reloading on resume brings in cards added in AddPaymentMethodActivity, and picks up
            // removals after returning from the detail screen.
            GetPaymentMethods();
        }

        private void ClickItem(object sender, AdapterView.ItemClickEventArgs e)
        {
            APPPaymentMethod pm = mAdapter.GetItemFromPosition(e.Position);
            // Only card entries open details; tapping the PayPal entry does nothing.
            if (pm.Type == PaymentTypeCard)
            {
                e.View.ShowSelectedView(false);
                AndroidX.Fragment.App.FragmentTransaction mFragTrans = ((FragmentActivity)mActivity).SupportFragmentManager.BeginTransaction();
                PaymentMethodDetailFragment detail = new PaymentMethodDetailFragment(pm);
                mFragTrans.Replace(Resource.Id.frag_container, detail);
                // With the back-stack entry, going back from the detail fragment restores this
                // list, which then reloads in OnResume.
                mFragTrans.AddToBackStack("paymentMethodDetail");
                mFragTrans.Commit();
            }
        }

        public async Task GetPaymentMethods()
        {
            // The dialog is posted to the UI thread because this method also runs from refresh and
            // resume paths before its first await.
            Activity.RunOnUiThread(() =>
            {
                ShowLoading();
            });

            var sqlManager = await APPPaymentMethodService.NewService();
            var items = await sqlManager.GetAllWithChildren(x => x.UserId == BookItApp.Auth.UserId, true);

            // An empty local store starts a server download, so a user with no saved cards causes
            // a download on every call.
            if (items.Count == 0)
            {
                items = await DataHelper.DownloadCustomerPaymentMethods(BookItApp.Auth);
            }

            // Every stored or downloaded item is marked as a card, whatever Type it arrived with.
            items = items.Select(x => { x.Type = PaymentTypeCard; return x; }).ToList();

            // We are using a fake type of PaymentMethod that represents the PayPal payment method option
            if (BookItApp.CurrentCompany.IsPayPalEnabled)
            {
                // The PayPal entry has an empty CardId and is the default only when no card is:
                // two cards with neither default give true, and one default card gives false. With
                // no cards, All is true for an empty list, so PayPal becomes the default.
                items.Add(new APPPaymentMethod { CardId = "", Type = PaymentTypePayPal, IsDefault = items.All(x => !x.IsDefault) });
            }

            var activity = Activity;
            // Activity is null once the fragment has detached during the awaits; the dialog is
            // hidden and the list is left unbound.
            if (activity == null)
            {
                HideLoading();
                return;
            }

            activity.RunOnUiThread(() =>
            {
                // A new adapter is built on each call instead of updating the old one, and
                // ClickItem reads items from it.
                mAdapter = new PaymentMethodsAdapter(activity, items, mIsForPaymentSelection);
                mLvItems.Adapter = mAdapter;
                mAdapter.NotifyDataSetChanged();
                HideLoading();
            });
        }

        /// <summary>
        /// The dialog is replaced on each call; an earlier one is dismissed first.
        /// </summary>
        public void ShowLoading()
        {
            mProgressDialog?.Dismiss();
            mProgressDialog = new ProgressDialog(Activity);
            mProgressDialog = Activity.GetLoadingDialog();
        }

        public void HideLoading()
        {
            // Dismisses only the dialog most recently created by ShowLoading.
            mProgressDialog.Dismiss();
        }

    }
}
