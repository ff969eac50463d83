/*
 * Runs a purchase screen for one post. It shows the post's price through a PricingAdapter and
 * picks a payment method in the background: the user's default card if card payment is on,
 * otherwise PayPal. After the user confirms, a card payment goes straight to
 * WebHandler.PayForPost. A PayPal payment first asks the server to create a payment, shows its
 * approval page in a fragment, and calls the same purchase routine when the IPayPalResultDelegate
 * reports success. A successful purchase ends the activity with Result.Ok and the purchased post
 * as JSON in the "data" extra.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Extensions;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.MauiFragments;
using AndroidX.ViewPager.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using TelleLio.Models.Models;
using Newtonsoft.Json;
using PayPalExpressCheckout;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.WebServices;
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;
using BookItCore.AppLocalization;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Purchase Media", MainLauncher = false, Icon = "@drawable/ic_launcher",
        Theme = "@style/MyAppTheme", WindowSoftInputMode = SoftInput.AdjustPan, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = false)]
    public class PurchaseMediaActivity : BaseActivity, IPayPalResultDelegate
    {
        public static int RESULT_PURCHASED = 200;


        /// <summary>
        /// Request code for PaymentMethodsActivity; OnActivityResult matches it to read the chosen
        /// method.
        /// </summary>
        private const int RESULT_SELECT_PAYMENT = 1;

        ListView lvPricing;
        LoadingButton btnPurchase;
        ThemeTextView tvTitle;
        ThemeTextView tvDescription;

        APPUser mUser;
        PricingAdapter mAdapter;

        /// <summary>
        /// Null until SelectMethod or OnActivityResult sets it. StartPurchase checks it for null,
        /// and its Type chooses between the card and PayPal paths.
        /// </summary>
        APPPaymentMethod mSelectedPaymentMethod;

        public BIBasePost mPost;
        public string mTitle;
        public string mDesc;

        /// <summary>
        /// Serializes the whole post into the "post" extra and starts without a result, so the
        /// caller never receives the purchased post back.
        /// </summary>
        public static void OpenActivity(Context pCtx, BIBasePost pPost, string pTitle, string pDesc)
        {
            Intent mIntent = new Intent (pCtx, typeof(PurchaseMediaActivity));
            mIntent.PutExtra ("post", JsonConvert.SerializeObject (pPost));
            mIntent.PutExtra ("title", pTitle);
            mIntent.PutExtra ("desc", pDesc);
            pCtx.StartActivity (mIntent);
        }

        /// <summary>
        /// Only PostId, PricingDetails and PostDate are copied into the extra, and this activity
        /// reads only PostId and PricingDetails. The outcome reaches the fragment's
        /// OnActivityResult under pResultCode.
        /// </summary>
        public static void OpenActivityForResult(Context pCtx, AndroidX.Fragment.App.Fragment pFragment, int pResultCode, BIBasePost pPost, string pTitle, string pDesc)
        {
            Intent mIntent = new Intent (pCtx, typeof(PurchaseMediaActivity));
            var copy = new BIBasePost();
            copy.PostId = pPost.PostId;
            copy.PricingDetails = pPost.PricingDetails;
            copy.PostDate = pPost.PostDate;
            mIntent.PutExtra ("post", JsonConvert.SerializeObject (copy));
            mIntent.PutExtra ("title", pTitle);
            mIntent.PutExtra ("desc", pDesc);
            pFragment.StartActivityForResult (mIntent, pResultCode);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterSubclass(this);

            SetContentView (Resource.Layout.activity_purchase_media);
            string postStr = Intent.GetStringExtra("post");
            // JsonConvert.SerializeObject(null) yields the text "null", so that value and an empty
            // extra both leave mPost unset.
            if (!string.IsNullOrEmpty(postStr) && postStr != "null") {
                mPost = JsonConvert.DeserializeObject<BIBasePost> (postStr);
            }
            mTitle = Intent.GetStringExtra("title");
            mDesc = Intent.GetStringExtra("desc");

            ThemeHelper.ThemeSetting mTheme = BookItApp.Theme;

            AndroidX.AppCompat.Widget.Toolbar mToolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            mToolbar.Title = "";

            ThemeTextView tvTopTitle = FindViewById<ThemeTextView> (Resource.Id.toptitle);
            tvTopTitle.Type = LabelType.Subtitle;
            tvTopTitle.Text = Labels.common_purchase;

            ThemeHelper.SetViewColors(this,  mTheme.NavBarColor, mTheme.NavBarTextColor, mToolbar, false);

            var backBtn = FindViewById<ImageView> (Resource.Id.backbutton);
            backBtn.Clickable = true;
            backBtn.Enabled = true;
            backBtn.Click += (s, e) => Finish ();

            tvTitle = FindViewById<ThemeTextView> (Resource.Id.purchase_title);
            tvTitle.Type = LabelType.TitleText;

            tvDescription = FindViewById<ThemeTextView> (Resource.Id.purchase_subtitle);
            tvDescription.Type = LabelType.Text;

            lvPricing = FindViewById<ListView> (Resource.Id.listView_pricing);
            lvPricing.ItemClick += ClickedPricingList;

            btnPurchase = FindViewById<LoadingButton> (Resource.Id.btn_purchase);
            btnPurchase.IsPrimary = true;
            btnPurchase.Text = Labels.common_purchase;
            btnPurchase.Click += StartPurchase;

            // A one-row list holding the post's pricing; the boolean argument is true only when
            // that pricing's Total is above zero.
            mAdapter = new PricingAdapter(this, new List<APPPricingDetails>{ mPost.PricingDetails }, mPost.PricingDetails.Total > 0, 0, null, null);
            lvPricing.Adapter = mAdapter;


            // Loads the default card and the user's payment methods off the UI thread. The result
            // of GetAllWithChildren is discarded. The choice is then applied on the UI thread: a
            // default card when card payment is enabled, otherwise a PayPal method with an empty
            // CardId if PayPal is enabled. If neither applies, nothing is selected and the button
            // stays disabled.
            ThreadPool.QueueUserWorkItem(async state => {
                var paySvc = await APPPaymentMethodService.NewService();
                var defaultCard = await paySvc.TryGetDefaultCard(BookItApp.Auth);
                await paySvc.GetAllWithChildren(x => x.UserId == BookItApp.Auth.UserId, true);
                RunOnUiThread(()=> {
                    if (defaultCard != null && BookItApp.CurrentCompany.IsCardPaymentEnabled) {
                        SelectMethod(defaultCard);
                    } else if (BookItApp.CurrentCompany.IsPayPalEnabled) {
                        SelectMethod(new APPPaymentMethod { Type = (long)PymtMethodType.paypal, CardId = "" });
                    }
                });
            });

            // While no method is selected, ConfigurePage disables the purchase button;
            // SelectMethod enables it again.
            ConfigurePage ();
        }

        protected override void OnResume()
        {
            base.OnResume();

        }


        void ClickedPricingList (object sender, AdapterView.ItemClickEventArgs e)
        {
            // Only the adapter's payment cell opens the chooser, and only when the company allows
            // card payment; taps on other rows do nothing.
            if (e.Id == PricingAdapter.mPaymentCellIdentifier && BookItApp.CurrentCompany.IsCardPaymentEnabled) {
                e.View.ShowSelectedView(false);
                ChoosePaymentCard ();
            }
        }

        void StartPurchase(object sender, EventArgs e)
        {
			// With no method selected, the alert's callback sends the user to the chooser instead
			// of purchasing.
			if (mSelectedPaymentMethod == null) {
				this.Alert (Labels.common_paymentRequired, Messages.common_paymentRequired_prompt, () => {
					ChoosePaymentCard ();
				});
				return;
			}

            // The amount in the confirmation text comes from the adapter's total, formatted as
            // currency.
            string amt = mAdapter.GetTotal().GetCurrency();
            string msg = string.Format(Messages.post_purchase_prompt,amt);
            
			this.Alert (Labels.common_confirmPurchase, msg, Labels.common_cancelBtn, Labels.common_confirmBtn,null, () => {
                // A card purchases at once with empty PayPal ids; any other Type goes through
                // PayPal first.
                if (mSelectedPaymentMethod.Type == (long)PymtMethodType.card) {
                    Purchase ();
                }
                else {
                    PayByPayPal();
                }
            });
        } 

        public void ChoosePaymentCard()
        {
            // The "isForSelection" flag opens the payment methods screen for picking; its answer
            // comes back under RESULT_SELECT_PAYMENT.
            Intent mChoiceIntent = new Intent (this, typeof(PaymentMethodsActivity));
            mChoiceIntent.PutExtra ("isForSelection",true);
            StartActivityForResult (mChoiceIntent, RESULT_SELECT_PAYMENT);
        }

        /// <summary>
        /// Card purchases use the default empty ids, and the PayPal success callback passes real
        /// ones. The button shows loading until the server answers. A null response is treated as a
        /// connection error, and a response with Success false shows the server's Message.
        /// </summary>
        private void Purchase(string pPaymentId = "", string pPayerId = "")
        {
            btnPurchase.ShowLoading();

            ThreadPool.QueueUserWorkItem(async state => {
                var ret = await WebHandler.Instance.PayForPost(BookItApp.Auth, mPost.PostId, mSelectedPaymentMethod.Type, mSelectedPaymentMethod.CardId, pPaymentId, pPayerId);
                RunOnUiThread(()=>{
                    btnPurchase.HideLoading();
                    if (ret != null) {
                        if (ret.Success) {
                            this.Alert (Labels.common_Purchased+"!", Messages.post_purchase_success, () => {
                                var resultIntent = new Intent();
                                // Only the first post in the response is returned to the caller.
                                var post = ret.Posts[0];
                                // Resources is replaced with an empty list before serializing, so
                                // the returned JSON carries no resources.
                                post.Resources = new List<BIResource>();
                                resultIntent.PutExtra("data", JsonConvert.SerializeObject(post));
                                this.SetResult(Result.Ok, resultIntent);
                                this.Finish();
                            });
                        }
                        else {
                            this.Alert (Labels.common_requestFailed, ret.Message, null);
                        }
                    }

                    else {
                        this.Alert (Labels.common_connectionError, Messages.common_pleaseTryAgainLater, null);
                    }
                });
            });
        }

        public void ConfigurePage()
        {
            tvTitle.Text = mTitle;
            tvDescription.Text = mDesc;

            if (mSelectedPaymentMethod == null) {
                btnPurchase.DisableButton();
            }
        }

        public void SelectMethod(APPPaymentMethod pItem)
        {
            mSelectedPaymentMethod = pItem;
            mAdapter.SelectPaymentMethod (pItem);
            mAdapter.NotifyDataSetChanged ();
            btnPurchase.EnableButton();
        }

        public void PayByPayPal()
        {
            // The client receives this activity as ParentController and ResultDelegate, which
            // routes its outcome to the IPayPalResultDelegate methods below.
            PayPalApiClient mApiClient = new PayPalExpressCheckout.PayPalApiClient();
            ThreadPool.QueueUserWorkItem(async state => {
                // The server creates the PayPal payment for this post and returns the AuthUrl that
                // the web view loads.
                var ret = await WebHandler.Instance.PPCreatePaymentPost(BookItApp.Auth, mPost.PostId);
                RunOnUiThread(()=>{
                    if (ret != null) {
                        if (ret.Success) {
                            PayPalWebView wbFragPay = new PayPalWebView(ret.AuthUrl);
                            MauiPageFragment mFragPaypal = new MauiPageFragment(wbFragPay, 0);


                            mApiClient.ParentController = this;
                            mApiClient.ResultDelegate = this;

                            var transaction = SupportFragmentManager.BeginTransaction();
                            // The PayPal page replaces content_container and goes on the back
                            // stack, so pressing back returns to the purchase screen.
                            transaction.Replace(Resource.Id.content_container,mFragPaypal,"Paypal");
                            transaction.AddToBackStack("paypalFragment");
                            transaction.Commit();

                        }
                        else {
                            this.Alert (Labels.common_requestFailed, ret.Message, null);
                        }
                    }
                    else {
                        this.Alert (Labels.common_connectionError, Messages.common_pleaseTryAgainLater, null);
                    }
                });
            });
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed ();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Results other than Ok, such as a cancelled chooser, keep the current selection.
            if (resultCode == Android.App.Result.Ok) {
                switch (requestCode) {
                    case (RESULT_SELECT_PAYMENT):
                        // The chooser returns the chosen method as JSON in the "data" extra, and
                        // the adapter is refreshed to show it.
                        var payData = JsonConvert.DeserializeObject<APPPaymentMethod>(data.Extras.GetString("data"));
                        mSelectedPaymentMethod = payData;
                        mAdapter.SelectPaymentMethod(payData);
                        mAdapter.NotifyDataSetChanged();
                        break;
                }
            }
        }

        #region IPayPalResultDelegate implementation
        /// <summary>
        /// The delegate supplies the payer id before the payment id, while Purchase takes the
        /// payment id first, so the arguments are swapped here on purpose.
        /// </summary>
        void IPayPalResultDelegate.Success (string pPayerId, string pPaymentId, object pSender)
        {
            Purchase (pPaymentId, pPayerId);
        }

        /// <summary>
        /// The error text pError is not shown; the user sees a generic failure message.
        /// </summary>
        void IPayPalResultDelegate.Error (string pError)
        {
            this.Alert (Labels.pay_paymentFailed, Messages.pay_transactionCouldNotComplete, null);
        }

        /// <summary>
        /// Cancelling PayPal changes nothing, so the selection and the screen stay as they were.
        /// </summary>
        void IPayPalResultDelegate.Cancelled ()
        {

        }
        #endregion
    }
}
