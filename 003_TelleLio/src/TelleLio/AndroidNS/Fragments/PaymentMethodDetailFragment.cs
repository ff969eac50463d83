/*
 * Shows one saved card, with its last four digits and expiry, and lets the user delete it after
 * confirming. The card arrives through the one-argument constructor; PaymentMethodsFragment uses
 * it when a card row is tapped. Confirming the delete shows a loading dialog and, on a thread-pool
 * thread, sends the delete request and downloads the payment methods again. On the UI thread it
 * then hides the dialog and shows an alert: success, the server's message, or a connection error.
 * Closing the success alert goes back to the previous screen.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using SharedCore.Domain;
using SharedCore.WebServices;
using System;
using System.Threading;
using AndroidX.Fragment.App;
using Android.Views;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.fragments
{
    public class PaymentMethodDetailFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Captured in OnCreate and used by the back button, the alerts and RunOnUiThread after the
        /// delete request.
        /// </summary>
        private Activity mActivity;
        /// <summary>
        /// Set only by the one-argument constructor; when it is null, OnCreateView goes back.
        /// </summary>
        public APPPaymentMethod mPayment;
        /// <summary>
        /// Set by ShowLoading and dismissed by HideLoading, so HideLoading must come after a
        /// ShowLoading call.
        /// </summary>
        private ProgressDialog mProgressDialog;

        public PaymentMethodDetailFragment()
        {

        }
        /// <summary>
        /// Used when a card row is tapped in the payment methods list.
        /// </summary>
        public PaymentMethodDetailFragment(APPPaymentMethod pPayment)
        {
            mPayment = pPayment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.payment_card_detail, container, false);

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
            lbl_top_header.Text = AppLocalization.Labels.pay_card;
            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

            // The back arrow calls the activity's back handling, which pops this fragment when it
            // was added to the back stack.
            ImageView imgBack = view.FindViewById<ImageView>(Resource.Id.button_back);
            imgBack.Clickable = true;
            imgBack.Enabled = true;
            imgBack.Click += ((object s, EventArgs e) =>
            {
                mActivity.OnBackPressed();
            });

            ThemeTextView mTvLast4;
            ThemeTextView mTvExpiryTxt;
            ThemeTextView mTvExpiry;
            Button mBtnDeleteCard;

            mTvLast4 = view.FindViewById<ThemeTextView>(Resource.Id.card_last4);
            mTvExpiryTxt = view.FindViewById<ThemeTextView>(Resource.Id.lbl_expiry);
            mTvExpiry = view.FindViewById<ThemeTextView>(Resource.Id.expiry);
            // The layout's btn_save button is reused here as the delete button, with the theme's
            // error color for its text.
            mBtnDeleteCard = view.FindViewById<Button>(Resource.Id.btn_save);
            mBtnDeleteCard.Click += DeleteCard;
            mBtnDeleteCard.Text = AppLocalization.Labels.common_deleteBtn;
            mBtnDeleteCard.SetTextColor(theme.BGError);

            mTvExpiryTxt.Text = AppLocalization.Labels.pay_expiryDate;
            mTvExpiryTxt.Type = LabelType.SubtitleText;
            if (mPayment == null)
            {
                // Recreated by the system without a card to show; return to the previous screen.
                view.Post(() => mActivity.OnBackPressed());
                return view;
            }
            // Only the last four digits are shown, after four mask dots.
            mTvLast4.Text = "•••• " + mPayment.Last4;
            // Month and year are printed as stored, with no zero padding; month 3 and year 27 give
            // "3/27".
            mTvExpiry.Text = mPayment.ExpiryMonth.ToString() + "/" + mPayment.ExpiryYear.ToString();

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

        private void DeleteCard(object sender, EventArgs e)
        {
            // One callback is empty, so cancelling does nothing; the other runs the deletion.
            mActivity.Alert(AppLocalization.Labels.pay_deleteCard, AppLocalization.Messages.pay_deleteCardPrompt, AppLocalization.Labels.common_no, AppLocalization.Labels.common_yesDeleteBtn, () =>
            {
            }, () =>
            {
                ShowLoading();
                ThreadPool.QueueUserWorkItem(async (object state) =>
                {
                    // The card is identified to the server by its CardId.
                    var ret = await WebHandler.Instance.DeleteCustomerPaymentM(BookItApp.Auth, mPayment.CardId);
                    // The payment methods are downloaded again even when the delete failed.
                    // PaymentMethodsFragment reads the local store first, so this keeps that list
                    // in step when it reloads on resume.
                    await DataHelper.DownloadCustomerPaymentMethods(BookItApp.Auth);
                    mActivity.RunOnUiThread(() =>
                    {
                        HideLoading();
                        // A null result means no response at all, which is reported as a
                        // connection error and not as a failed request.
                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                mActivity.Alert(AppLocalization.Labels.common_deleted, AppLocalization.Messages.pay_card_deleted, () =>
                                {
                                    // The screen goes back only after the user closes the success
                                    // alert; after a failure it stays open.
                                    mActivity.OnBackPressed();
                                });
                            }
                            else
                            {
                                mActivity.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
                            }
                        }
                        else
                        {
                            mActivity.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
                        }
                    });
                });
            });
        }

        /// <summary>
        /// The dialog returned by GetLoadingDialog is the one stored and later dismissed by
        /// HideLoading.
        /// </summary>
        public void ShowLoading()
        {
            mProgressDialog = new ProgressDialog(Activity);
            mProgressDialog = Activity.GetLoadingDialog();
        }

        public void HideLoading()
        {
            // Throws if called before ShowLoading, since mProgressDialog is still null then.
            mProgressDialog.Dismiss();
        }
    }
}
