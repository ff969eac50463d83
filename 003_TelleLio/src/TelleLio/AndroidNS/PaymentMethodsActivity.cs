/*
 * Shows the signed-in user's payment methods in a list, either for browsing or, when opened for
 * selection, for picking one method and returning it to the caller. GetPaymentMethods reads the
 * local payment-method service and downloads only when that store is empty. It then marks every
 * loaded entry as a card and appends a PayPal entry when the company allows PayPal.
 * Pull-to-refresh builds the same list from the download alone. Both paths load on a thread-pool
 * thread and build a new PaymentMethodsAdapter on the UI thread. The list reloads on each resume,
 * when the fragment back stack empties, and after a card is made default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using TelleLio.AndroidNS.backend;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.fragments;
using Plugin.Connectivity;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using Android.Graphics;
using TelleLio.AndroidNS.Helpers;
using static TelleLio.AndroidNS.Helpers.ThemeHelper;
using AndroidX.SwipeRefreshLayout.Widget;
using SharedCore.Helpers;
using Java.Util;
using TelleLio.Models.Enums;
using Newtonsoft.Json;

namespace TelleLio.AndroidNS
{
    [Activity(
    Label = "Payment Methods",
    MainLauncher = false,
    Theme = "@style/MyAppTheme",
    ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = false)]
    public class PaymentMethodsActivity : BaseActivity
    {
        /// <summary>
        /// Replaced by a new adapter on each reload rather than updated in place; ClickItem reads
        /// the tapped item from whichever adapter is current.
        /// </summary>
        private PaymentMethodsAdapter mAdapter; //Adapter for payment method items
        /// <summary>
        /// True when the caller opened the screen to pick a method: a tap then returns the item
        /// instead of opening details, and the adapter shows radio buttons.
        /// </summary>
        private bool mIsForPaymentSelection;
        private ListView mLvItems;
        private ProgressBar pbLoader;

        /// <summary>
        /// Open this activity
        /// </summary>
        public static void OpenActivity(Context pCtx, bool pIsForSelection)
        {
            Intent act = new Intent(pCtx, typeof(PaymentMethodsActivity));
            // OnCreate reads this back under the same "isForSelection" key.
            act.PutExtra("isForSelection", pIsForSelection);
            pCtx.StartActivity(act);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);
            SetContentView(Resource.Layout.paymentMethodsActivity);

            ThemeSetting theme = TelleLioApp.Theme;

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            // The toolbar's own title is blanked; the visible title is the tvTitle view set below.
            toolbar.Title = "";
            var tvTitle = FindViewById<ThemeTextView>(Resource.Id.tvTitle);
            tvTitle.Type = LabelType.Subtitle;
            tvTitle.Text = AppLocalization.Labels.menu_payments;

            SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar);

            var ivBack = FindViewById<ImageView>(Resource.Id.ivBack);
            ivBack.Clickable = true;
            ivBack.Enabled = true;
            ivBack.Click += (s, e) =>
            {
                Finish();
            };

            pbLoader = FindViewById<ProgressBar>(Resource.Id.pbLoader);
            // A missing extra reads as false, so a plain start behaves as a browse screen.
            mIsForPaymentSelection = Intent.GetBooleanExtra("isForSelection", false);
            mLvItems = FindViewById<ListView>(Resource.Id.lvItems);
            mLvItems.ItemClick += ClickItem;
            // Popping the detail fragment does not resume this screen, so the list reloads when it closes.
            SupportFragmentManager.BackStackChanged += (s, e) =>
            {
                // The count drops to 0 once the detail fragment pushed in ClickItem is popped.
                if (SupportFragmentManager.BackStackEntryCount == 0)
                {
                    GetPaymentMethods();
                }
            };

            var srlRefreshHome = FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshHome);
            srlRefreshHome.Refresh += delegate
            {
                srlRefreshHome.Refreshing = false; //Don't show loading indicator
                ThreadPool.QueueUserWorkItem(async state => //Run in background
                {
                    // Unlike GetPaymentMethods, this path skips the local service, always
                    // downloads and never shows pbLoader.
                    var items = await DataHelper.DownloadCustomerPaymentMethods(TelleLioApp.Auth);
                    RunOnUiThread(() =>
                    {
                        // Type is set to Card on every downloaded item before PayPal is appended,
                        // so the PayPal entry keeps its own type.
                        items = items.Select(x => { x.Type = (long)AppPaymentMethodTypes.Card; return x; }).ToList();
                        if (TelleLioApp.CurrentCompany.IsPayPalEnabled)
                        {
                            // PayPal is marked default only when no card is default: cards with
                            // IsDefault false and false give PayPal true, while one default card
                            // leaves it false.
                            var paypal = new APPPaymentMethod
                            {
                                CardId = "",
                                Type = (long)AppPaymentMethodTypes.Paypal,
                                IsDefault = items.All(x => !x.IsDefault)
                            };
                            items.Add(paypal);
                        }
                        mAdapter = new PaymentMethodsAdapter(this, items, mIsForPaymentSelection);
                        mLvItems.Adapter = mAdapter;
                        mAdapter.NotifyDataSetChanged(); //Update list
                        srlRefreshHome.Refreshing = false;
                    });
                });
            };

            // The add-card footer exists only when card payments are enabled; it sits after the
            // last row and opens AddPaymentMethodActivity.
            if (TelleLioApp.CurrentCompany.IsCardPaymentEnabled)
            {
                Button btnAdd = new Button(this);
                btnAdd.SetBackgroundColor(Color.Transparent);
                btnAdd.SetTextColor(Color.Black);
                btnAdd.TextAlignment = TextAlignment.Center;
                btnAdd.SetAllCaps(false);
                btnAdd.Typeface = TelleLioApp.Theme.SubtitleFont;
                btnAdd.Text = AppLocalization.Labels.pay_addCardBtn.ToLower();
                // 12dp is converted to pixels and set in Px units, so the size follows screen
                // density but not the user's font scale.
                btnAdd.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(12, this));
                btnAdd.Click += AddPaymentMethod;
                mLvItems.AddFooterView(btnAdd);
            }
        }

        /// <summary>
        /// Add payment Method
        /// </summary>
        private void AddPaymentMethod(object sender, EventArgs e)
        {
            // No result is awaited; the new card appears through the reload in OnResume.
            AddPaymentMethodActivity.OpenActivity(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The list reloads every time the screen comes back, including after
            // AddPaymentMethodActivity closes, so a new card shows up without a manual refresh.
            GetPaymentMethods();
        }

        /// <summary>
        /// Click event of list item
        /// </summary>
        private void ClickItem(object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = mAdapter.GetItemFromPosition(e.Position);
            if (mIsForPaymentSelection)
            {
                // Picking a card also makes it the default on the server, while PayPal is returned
                // without that call; ChangedDefaultMethod is async void, so Finish runs without
                // waiting for it.
                if (item.Type == (long)AppPaymentMethodTypes.Card)
                {
                    ChangedDefaultMethod(item);
                }
                var it = new Intent();
                // The caller receives the chosen item as Json.NET text under the "data" extra with
                // Result.Ok.
                it.PutExtra("data", JsonConvert.SerializeObject(item));
                SetResult(Result.Ok, it);
                Finish();
            }
            else
            {
                // In browse mode only Card and ApplePay entries open details; tapping the PayPal
                // entry does nothing.
                if (item.Type == (long)AppPaymentMethodTypes.Card || item.Type == (long)AppPaymentMethodTypes.ApplePay)
                {
                    e.View.ShowSelectedView(false);
                    var transaction = SupportFragmentManager.BeginTransaction();
                    var f = new PaymentMethodDetailFragment(item);
                    transaction.Replace(Resource.Id.flContainer, f);
                    // Putting it on the back stack lets Back pop the detail fragment, which fires
                    // the BackStackChanged handler that reloads the list.
                    transaction.AddToBackStack("paymentMethodDetail");
                    transaction.Commit();
                }
            }
        }

        public void ShowLoading()
        {
            pbLoader.Visibility = ViewStates.Visible;
        }

        public void HideLoading()
        {
            pbLoader.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Get and update the information about payment methods
        /// </summary>
        public void GetPaymentMethods()
        {
            // Posting the loader change to the UI thread keeps this method valid to call from any
            // thread.
            RunOnUiThread(() =>
            {
                ShowLoading();
            });
            ThreadPool.QueueUserWorkItem(async state => //Run in background thread
            {
                // Results are filtered to the signed-in user; only an empty local result triggers
                // the download, so a nonempty local store is shown without contacting the server.
                var service = await APPPaymentMethodService.NewService();
                var items = await service.GetAllWithChildren(x => x.UserId == TelleLioApp.Auth.UserId);
                if (items.Count == 0)
                {
                    items = await DataHelper.DownloadCustomerPaymentMethods(TelleLioApp.Auth);
                }
                // As in the refresh path, every loaded entry becomes a Card before the optional
                // PayPal entry is added.
                items = items.Select(x => { x.Type = (long)AppPaymentMethodTypes.Card; return x; }).ToList();
                if (TelleLioApp.CurrentCompany.IsPayPalEnabled)
                {
                    var paypal = new APPPaymentMethod
                    {
                        CardId = "",
                        Type = (long)AppPaymentMethodTypes.Paypal,
                        IsDefault = items.All(x => !x.IsDefault)
                    };
                    items.Add(paypal);
                }
                RunOnUiThread(() =>
                {
                    // The adapter must be set on the UI thread; HideLoading closes the indicator
                    // shown at the start of this method.
                    mAdapter = new PaymentMethodsAdapter(this, items, mIsForPaymentSelection);
                    mLvItems.Adapter = mAdapter;
                    mAdapter.NotifyDataSetChanged(); //Update the list with new situation

                    HideLoading();
                });
            });
        }

        /// <summary>
        /// After the server marks the card as default, the list reloads so the radio buttons show
        /// the new default; callers cannot await this async void method.
        /// </summary>
        public async void ChangedDefaultMethod(APPPaymentMethod pItem)
        {
            var service = await APPPaymentMethodService.NewService();
            await service.SetPaymentMethodAsDefault(pItem.CardId, TelleLioApp.Auth);
            GetPaymentMethods();
        }
    }

    /// <summary>
    /// Adapter for payment methods items
    /// </summary>
    public class PaymentMethodsAdapter : BaseAdapter<APPPaymentMethod>
    {
        /// <summary>
        /// Holds the caller's list by reference, so the activity and adapter share the same List
        /// instance.
        /// </summary>
        public List<APPPaymentMethod> mItems; //Items of list
        Activity mContext; //Activity of list
        /// <summary>
        /// When false, no radio buttons appear; PayPal rows hide theirs in either case.
        /// </summary>
        bool mShowRadioButton;

        public PaymentMethodsAdapter(Activity c, List<APPPaymentMethod> pItems, bool pShowRadioBtn) : base()
        {
            mItems = pItems; //Initialize mItems property
            mContext = c; //Initialize mContext property
            mShowRadioButton = pShowRadioBtn;
        }

        public override APPPaymentMethod this[int position] => mItems[position];

        public override int Count => mItems.Count;

        /// <summary>
        /// Ids are plain positions, so they change whenever the list is rebuilt.
        /// </summary>
        public override long GetItemId(int position) => position;

        public APPPaymentMethod GetItemFromPosition(int position)
        {
            return mItems[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = mItems[position]; //Get item from position
            // convertView is a recycled row; expiry visibility, radio visibility and text colours
            // are reset below before the row is filled.
            View view = convertView;
            if (view == null) //If View is not created 
                view = mContext.LayoutInflater.Inflate(Resource.Layout.paymentMethodsItem, null); //Inflate item layout
            //Initiliaze components
            var tvNum = view.FindViewById<ThemeTextView>(Resource.Id.tvNum);
            var tvExp = view.FindViewById<ThemeTextView>(Resource.Id.tvExp);
            var ivRadioButton = view.FindViewById<ImageView>(Resource.Id.ivRadioButton);
            var ivBrand = view.FindViewById<ImageView>(Resource.Id.ivBrand);
            tvExp.Visibility = ViewStates.Gone;
            ivRadioButton.Visibility = ViewStates.Gone;
            tvNum.SetTextColor(Color.Black);
            tvExp.SetTextColor(Color.Black);
            if (item.Type == (long)AppPaymentMethodTypes.Card)
            {
                // For example, Last4 "4242" shows as "•••• 4242".
                tvNum.Text = "•••• " + item.Last4;
            }
            else
            {
                // Every non-card row, ApplePay included, gets the PayPal checkout label, or empty
                // text when that label is null.
                tvNum.Text = AppLocalization.Labels.pay_paypalCheckout ?? "";
            }

            if (item.Type == (long)AppPaymentMethodTypes.Paypal)
            {
                ivBrand.SetImageDrawable(mContext.GetDrawable(Resource.Drawable.card_paypal));
            }
            else if (!string.IsNullOrEmpty(item.Brand))
            {
                // The brand maps to a drawable named "card_" plus the lowercased brand without
                // spaces, e.g. "American Express" becomes card_americanexpress; GetIdentifier
                // returns 0 when no such drawable exists, which selects card_other.
                int resId = mContext.Resources.GetIdentifier("card_" + item.Brand.Replace(" ", "").ToLower(), "drawable", mContext.PackageName);
                if (resId > 0)
                {
                    ivBrand.SetImageDrawable(mContext.GetDrawable(resId));
                }
                else
                {
                    ivBrand.SetImageDrawable(mContext.GetDrawable(Resource.Drawable.card_other));
                }
            }

            // The checked or unchecked image is set on every row; whether it is visible is decided
            // below.
            if (item.IsDefault)
                ivRadioButton.SetImageDrawable(mContext.GetDrawable(Resource.Drawable.ic_checked));
            else
                ivRadioButton.SetImageDrawable(mContext.GetDrawable(Resource.Drawable.ic_unchecked));

            //If paypal hide radio button
            if (item.Type == (long)AppPaymentMethodTypes.Paypal)
                ivRadioButton.Visibility = ViewStates.Gone;
            else if (mShowRadioButton)
                ivRadioButton.Visibility = ViewStates.Visible;
            else
                ivRadioButton.Visibility = ViewStates.Gone;

            return view; //return View
        }
    }
}
