/*
 * Holds the activity, result delegate and sender for a PayPal payment, and reports the outcome
 * back to that delegate. The instance setters write static fields, so every instance shares one
 * slot, and the last values set win. The static Post methods can then be called without an
 * instance. Each one does nothing unless both the delegate and the activity are set. When the
 * activity is an AppCompatActivity, it pops the top fragment back-stack entry before calling the
 * delegate.
 */
using Android.App;
using Android.Content;
using System;
using TelleLio.AndroidNS;
using AndroidX.AppCompat.App;
using SharedCore;

namespace PayPalExpressCheckout
{
    public class PayPalApiClient : IPayPalApiClient
    {
        /// <summary>
        /// Write-only, and it stores into the shared static field rather than into the instance.
        /// </summary>
        public Activity ParentController
        {
            set
            {
                mParentActivity = value;
            }
        }
        public TelleLio.AndroidNS.Delegates.IPayPalResultDelegate ResultDelegate
        {
            set
            {
                mResultDelegate = value;
            }
        }
        public Object Sender
        {
            set
            {
                mSender = value;
            }
        }

        /// <summary>
        /// Static and shared by all instances and the Post methods, so setting it through any
        /// instance replaces the value used for every later result.
        /// </summary>
        public static Activity mParentActivity;

        public static TelleLio.AndroidNS.Delegates.IPayPalResultDelegate mResultDelegate;
        public static Object mSender;


        public PayPalApiClient()
        {
        }

        /// <summary>
        /// Pops the back stack first, so the delegate runs with the previous fragment back in
        /// place, and then passes the payer and payment IDs along with the stored sender.
        /// </summary>
        public static void PostPaymentSuccess(string pPayerId, string pPaymentId)
        {
            if (mResultDelegate != null && mParentActivity != null)
            {
                if (mParentActivity is AndroidX.AppCompat.App.AppCompatActivity)
                {
                    ((AndroidX.AppCompat.App.AppCompatActivity)mParentActivity).SupportFragmentManager.PopBackStack();
                }
                mResultDelegate.Success(pPayerId, pPaymentId, mSender);
            }
        }

        /// <summary>
        /// Needs the same two fields as success. The sender is not passed to the delegate on error.
        /// </summary>
        public static void PostPaymentError(String error)
        {
            if (mResultDelegate != null && mParentActivity != null)
            {
                if (mParentActivity is AndroidX.AppCompat.App.AppCompatActivity)
                {
                    ((AndroidX.AppCompat.App.AppCompatActivity)mParentActivity).SupportFragmentManager.PopBackStack();
                }
                mResultDelegate.Error(error);
            }
        }

        /// <summary>
        /// Closes the same way as the other outcomes, but calls Cancelled with no arguments.
        /// </summary>
        public static void PostPaymentCancel()
        {
            if (mResultDelegate != null && mParentActivity != null)
            {
                if (mParentActivity is AndroidX.AppCompat.App.AppCompatActivity)
                {
                    ((AndroidX.AppCompat.App.AppCompatActivity)mParentActivity).SupportFragmentManager.PopBackStack();
                }
                mResultDelegate.Cancelled();
            }
        }
    }
}
