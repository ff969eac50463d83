/*
 * Hosts a card entry form and submits the card token it produces to the server as a new payment
 * method. OnCreate embeds the form page in a fragment and passes it three callbacks: DisplayError
 * for form errors, RemoveError, and FinishAddingMethod, which receives the token, brand, last four
 * digits and billing address. A local broadcast receiver registered under
 * StripeFormViewHandlerChangeListener.KEY drives the progress bar through StartProgress and
 * StopProgress. FinishAddingMethod sends the token, downloads the customer's payment methods
 * again, and then on the UI thread shows a success alert, the server's failure message, a
 * connection error, or an email prompt that repeats the whole call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.MauiFragments;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using BookItCore;
using CustomControls.Android;
using SharedCore;
using SharedCore.CustomControls;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.WebServices;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace TelleLio.AndroidNS
{
    [Activity(
        Label = "Add Payment Method",
        MainLauncher = false,
        Icon = "@drawable/ic_launcher",
        Theme = "@style/MyAppTheme",
        WindowSoftInputMode = SoftInput.AdjustPan,
        ScreenOrientation = ScreenOrientation.Portrait,
        Exported = false)]
    public class AddPaymentMethodActivity : BaseActivity
    {
        private WebView wbStripe;
        private ProgressBar pbLoader;
        /// <summary>
        /// Filled only when the first returned user has a payment method whose Last4 matches the
        /// card just added; otherwise it stays null.
        /// </summary>
        public APPPaymentMethod mPayment;
        /// <summary>
        /// Starts the screen with no extras, because everything it needs comes from BookItApp.
        /// </summary>
        public static void OpenActivity(Context pCtx)
        {
            Intent intent = new Intent(pCtx, typeof(AddPaymentMethodActivity));
            pCtx.StartActivity(intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);

            SetContentView(Resource.Layout.activity_add_payment_method);

            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            //Top Bar
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.Title = "";
            ThemeTextView tvNavTitle = FindViewById<ThemeTextView>(Resource.Id.tvNavTitle);
            tvNavTitle.Type = LabelType.Subtitle;
            tvNavTitle.Text = AppLocalization.Labels.appt_payment_card;
            tvNavTitle.Clickable = true;
            tvNavTitle.Enabled = true;
            // Both the title and the nav icon close the screen.
            tvNavTitle.Click += (s, e) =>
            {
                Finish();
            };

            ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar);
            var imgNavIcon = (View)FindViewById<ImageView>(Resource.Id.imgNavIcon);
            imgNavIcon.Clickable = true;
            imgNavIcon.Enabled = true;
            imgNavIcon.Click += (s, e) =>
            {
                Finish();
            };

            pbLoader = FindViewById<ProgressBar>(Resource.Id.pbLoader);
            // The loader starts visible and stays visible until StopProgress runs, either through
            // the receiver registered below or after a submission finishes.
            pbLoader.Visibility = ViewStates.Visible;

            // The form page calls back into this activity through ShowError and RemoveError for
            // validation feedback, and through GetToken once a card token is ready.
            MauiPageFragment pageFrag = new MauiPageFragment(new StripeFormPageCS
            {
                ShowError = DisplayError,
                RemoveError = RemoveError,
                GetToken = FinishAddingMethod                
            });
            FragmentTransaction trans = SupportFragmentManager.BeginTransaction();
            // Replace under the "Stripe" tag swaps out whatever already sits in
            // contentStripeFrame.
            trans.Replace(Resource.Id.contentStripeFrame, pageFrag, "Stripe");
            trans.Commit();

            StripeFormViewHandlerChangeListener stripeViewOpen = new StripeFormViewHandlerChangeListener(StartProgress, StopProgress, this);
            // The receiver is registered with this activity's context, and only broadcasts with
            // the KEY action reach it.
            LocalBroadcastManager.GetInstance(this).RegisterReceiver(stripeViewOpen, new IntentFilter(StripeFormViewHandlerChangeListener.KEY));
        }
        public void StartProgress()
        {
            pbLoader.Visibility = ViewStates.Visible;
        }
        public void StopProgress()
        {
            pbLoader.Visibility = ViewStates.Gone;
        }
        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// The retry after the email prompt passes pShowLoading as true, because the prompt's
        /// callback has just hidden the loader.
        /// </summary>
        public async Task FinishAddingMethod(string pToken, string pBrand, string pLast4Digits, BIAddress pBillingAddress, bool pShowLoading = false)
        {
            // The completion source makes the calling thread wait until the UI thread has made the
            // loader visible, and only then is the request sent.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            if (pShowLoading)
            {
                RunOnUiThread(() =>
                {
                    StartProgress();
                    tcs.TrySetResult(true);
                });

                tcs.Task.Wait();
            }
            
            UpdateCustomerPaymentMRequest request = new UpdateCustomerPaymentMRequest();
            request.Address = pBillingAddress;
            request.CardToken = pToken;
            // Cards added here are never marked as the default.
            request.IsDefault = false;
            BIUserReturn ret = await WebHandler.Instance.UpdateCustomerPaymentM(BookItApp.Auth, request);

            // The stored list is downloaded again before any result is shown, whether or not the
            // update succeeded, and the result of this download is not examined.
            await DataHelper.DownloadCustomerPaymentMethods(BookItApp.Auth);

            RunOnUiThread(() =>
            {
                StopProgress();

                if (ret != null)
                {
                    if (ret.Success)
                    {
                        // Checks each step of the chain, because First() throws on an empty Users
                        // list and a null or empty PaymentMethods list has nothing to match.
                        if (ret.Users.Count > 0 && ret.Users.First().PaymentMethods != null && ret.Users.First().PaymentMethods.Count > 0)
                        {
                            // Matching is by last four digits only, so if two saved cards share
                            // them, the first in server order is chosen.
                            BIUserPayment bIUserPayment = ret.Users.First().PaymentMethods.Where(x => x.Last4 == pLast4Digits).FirstOrDefault();
                            if (bIUserPayment != null)
                            {
                                mPayment = new APPPaymentMethod(bIUserPayment, BookItApp.Auth.UserId);
                            }
                        }

                        // The message names the card by its last four digits and brand, and Finish
                        // runs from the alert's callback.
                        this.Alert(AppLocalization.Labels.common_added, string.Format(AppLocalization.Messages.pay_card_added, pLast4Digits, pBrand), () =>
                        {
                            Finish();
                        });
                    }
                    else
                    {
                        // The RequireValidEmail sub-status starts an email prompt, and on success
                        // the whole method runs again with the same token, brand, digits and
                        // address.
                        if (ret.SubStatus == ReturnCodes.RequireValidEmail.ToString())
                        {
                            StartProgress();
                            PromptEmailForAction(async (success) =>
                            {
                                RunOnUiThread(() =>
                                {
                                    StopProgress();
                                });

                                if (success)
                                {
                                    await FinishAddingMethod(pToken, pBrand, pLast4Digits, pBillingAddress, true);
                                }
                            },true);
                        } else {
                            // Any other failure shows the server's own message.
                            this.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
                        }
                    }                    
                }
                else
                {
                    // A null return is reported as a connection error.
                    this.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                }
            });
        }

        /// <summary>
        /// Null or empty messages produce no toast.
        /// </summary>
        public void DisplayError(string pMessage)
        {
            RunOnUiThread(() =>
            {
                if (!string.IsNullOrEmpty(pMessage))
                {
                    this.ToastMessage(pMessage, ToastMessageStatus.Warning, ToastLength.Long);
                }
            });
        }
        /// <summary>
        /// Errors appear only as toasts, which close by themselves, so the UI-thread action has
        /// nothing to clear.
        /// </summary>
        public void RemoveError()
        {
            RunOnUiThread(() =>
            {

            });
        }
    }
}
