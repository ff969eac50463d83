/*
 * Removes an appointment from the booking and applies or clears a promo code across the fragment's
 * appointment list. Each method runs its AWController calls on a thread-pool thread, then returns
 * to the activity's UI thread to change the list, adapter and buttons. The promo code methods
 * re-reserve quotes with the fragment's shared coupon, package and purchased-package ids, so the
 * current values of those fields decide what each quote is reserved with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Content;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Models;
using BookItCore;
using SharedCore.Domain;
using SharedCore.Helpers;

using BIPackage = TelleLio.Models.Models.BIPackage;
using BIPackageServices = TelleLio.Models.Models.BIPackageService;
using BIQuote = TelleLio.Models.Models.BIQuote;
using BIService = TelleLio.Models.Models.BIService;
using BIServiceDiscount = TelleLio.Models.Models.BIServiceDiscount;
using Android.Content.PM;
using Android.Util;
using Java.IO;
using Debug = System.Diagnostics.Debug;
using Uri = Android.Net.Uri;
using Message = Android.OS.Message;
using Path = Android.Graphics.Path;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment : AWFragment
        , IRedeemableAppointmentDelegate
        , IPayPalResultDelegate
        , SharedCore.WebServices.WebServiceUploadCallbacks
        , IAppointmentReselectDateTimeDelegate
    {
        void RemoveAppointment(int pIndex)
        {
            // The service name is read before the removal so the toast can still name it after
            // RemoveAt.
            String serviceName = mAppointments[pIndex].ServiceName;

            ShowLoading();

            ThreadPool.QueueUserWorkItem(async state =>
            {
                // The quote item is released before the entry leaves the list; pIndex is read
                // again here on the background thread.
                await AWController.ReleaseQuoteItem(mAppointments[pIndex]);

                mActivity.RunOnUiThread(() =>
                {
                    HideLoading();

                    // The removal happens on the UI thread, only after the release has been
                    // awaited.
                    mAppointments.RemoveAt(pIndex);
                    
                    RefreshPage();
                    
                    ActivityExtensions.ToastMessage(mActivity, string.Format(AppLocalization.Messages.appt_svcHasBeenRemoved, serviceName), ToastMessageStatus.Success);
                    
                    CheckEnableBookButton();
                });
            });
        }

        #region Promo Code
        /// <summary>
        /// Assigns the discount to each appointment that offers it and re-reserves those quotes,
        /// then refreshes the pricing list; the caller's button is left loading until the UI step.
        /// </summary>
        void btnPromoCode_Click(LoadingButton pButton, BIServiceDiscount pDiscount)
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                foreach (APPAppointmentItem appt in mAppointments)
                {
                    var searchResult = appt.PricingDetails.AvailableCoupons.Any(x => x.DiscountId == pDiscount.DiscountId);
                    // Appointments whose AvailableCoupons lack this DiscountId keep their current
                    // coupon and are not re-reserved.
                    if (searchResult)
                    {
                        appt.CouponId = pDiscount.DiscountId;
                        appt.PricingDetails.AppliedDiscount = pDiscount;
                        mAppliedCouponId = pDiscount.DiscountId;

                        // Quotes are reserved one at a time, each awaited before the next
                        // appointment is checked.
                        await AWController.ReserveQuote(appt, false, mAppliedCouponId, mAppliedPackageId, mAppliedPurchasedPackageId);
                    }
                }

                mActivity.RunOnUiThread(() =>
                {
                    pButton.HideLoading();

                    mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                    // Only the apply path flags the DISCOUNT and TOTAL details as changed in the
                    // adapter.
                    mPricingAdapter.MarkChangedDetail("DISCOUNT");
                    mPricingAdapter.MarkChangedDetail("TOTAL");

                    // refresh ListView
                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();

                    string msg = string.Format(AppLocalization.Messages.appt_discount_appliedCode, pDiscount.DiscountCode);
                    ActivityExtensions.ToastMessage(mActivity, msg, ToastMessageStatus.Success);
                    ToggleBookButtons();
                });
            });
        }

        /// <summary>
        /// Despite its name, this clears the coupon from every appointment and re-reserves each
        /// quote with no coupon, keeping any applied package ids.
        /// </summary>
        void ShowPromoCodeLoading(LoadingButton pButton)
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                foreach (APPAppointmentItem appt in mAppointments)
                {
                    appt.CouponId = null;
                    appt.PricingDetails.AppliedDiscount = null;
                    // Set to null before each ReserveQuote, so every call passes no coupon id.
                    mAppliedCouponId = null;

                    await AWController.ReserveQuote(appt, false, mAppliedCouponId, mAppliedPackageId, mAppliedPurchasedPackageId);
                }

                mActivity.RunOnUiThread(() =>
                {
                    pButton.HideLoading();
                    // The adapter source is rebuilt from each appointment's PricingDetails, so
                    // cleared discounts show after the redraw.
                    mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();

                    // string.Format with no arguments returns the localized text as it is.
                    string msg = string.Format(AppLocalization.Messages.appt_discount_removeCode);
                    ActivityExtensions.ToastMessage(mActivity, msg, ToastMessageStatus.Info);

                    ToggleBookButtons();
                });
            });
        }

        #endregion Promo Code
    }
}
