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
using TelleLio.AndroidNS.activities;
using TelleLio.AndroidNS.Base;
using TelleLio.AndroidNS.controllers;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.Models;
using TelleLio.AndroidNS.Subclasses;
using BookIt.BL.Controllers;
using TelleLio.Models.Models;
using BookItCore;
using BookIt.BL.Controllers.Base;
using SharedCore.Domain;
using SharedCore.Enums.SelectorItems;
using SharedCore.Extensions;
using SharedCore.Helpers;
using SharedCore.UXControllers;
using DocumentController = SharedCore.UXControllers.DocumentController;

using APPQuestionnaire = TelleLio.AndroidNS.Models.APPQuestionnaire;
using APPQuestionnaireAnswer = TelleLio.AndroidNS.Models.APPQuestionnaireAnswer;
using AppointmentController = TelleLio.AndroidNS.controllers.AppointmentController;
using BIAppointmentQuestionnaire = TelleLio.Models.Models.BIAppointmentQuestionnaire;
using BIAppointmentQuestionnaireAnswer = TelleLio.Models.Models.BIAppointmentQuestionnaireAnswer;
using BIDocument = TelleLio.Models.Models.BIDocument;
using BIPackage = TelleLio.Models.Models.BIPackage;
using BIPackageServices = TelleLio.Models.Models.BIPackageService;
using BIQuestionnaire = TelleLio.Models.Models.BIQuestionnaire;
using BIQuestionnaireQuestion = TelleLio.Models.Models.BIQuestionnaireQuestion;
using BIQuestionnaireQuestionOption = TelleLio.Models.Models.BIQuestionnaireQuestionOption;
using BIQuote = TelleLio.Models.Models.BIQuote;
using BIService = TelleLio.Models.Models.BIService;
using BIServiceDiscount = TelleLio.Models.Models.BIServiceDiscount;
using Android.Content.PM;
using Android.Util;
using Java.IO;
using Debug = System.Diagnostics.Debug;
using BIPaymentType = TelleLio.Models.Models.BIPaymentType;
using Uri = Android.Net.Uri;
using views = BookItCore.AppLocalization;
using JsonHelper = SharedCore.Helpers.JsonHelper;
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
        /// <summary>
        /// Removes one service from the review list: its quote item is released on the server
        /// first, and the local list is only changed after that await, on the UI thread, so the
        /// adapter never sees the list mutate from a pool thread.
        /// </summary>
        void RemoveAppointment(int pIndex)
        {
            // Captured before the background work because the item is removed by index later and
            // the toast still needs its name.
            String serviceName = mAppointments[pIndex].ServiceName;

            ShowLoading();

            ThreadPool.QueueUserWorkItem(async state =>
            {
                await AWController.ReleaseQuoteItem(mAppointments[pIndex]);

                mActivity.RunOnUiThread(() =>
                {
                    HideLoading();

                    // pIndex is read again after the await, so the list must not be reordered or
                    // shortened in the meantime or a different appointment would be removed.
                    mAppointments.RemoveAt(pIndex);
                    
                    RefreshPage();
                    
                    ActivityExtensions.ToastMessage(mActivity, string.Format(views.Messages.appt_svcHasBeenRemoved, serviceName), ToastMessageStatus.Success);
                    
                    CheckEnableBookButton();
                });
            });
        }

        #region Promo Code
        /// <summary>
        /// Applies a promo code to every appointment whose pricing lists it among its available
        /// coupons; appointments that do not offer the code keep their current pricing and are not
        /// re-reserved.
        /// </summary>
        void btnPromoCode_Click(LoadingButton pButton, BIServiceDiscount pDiscount)
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                foreach (APPAppointmentItem appt in mAppointments)
                {
                    // Matching is by DiscountId only, so the same discount object is attached to
                    // every eligible appointment.
                    var searchResult = appt.PricingDetails.AvailableCoupons.Any(x => x.DiscountId == pDiscount.DiscountId);
                    if (searchResult)
                    {
                        appt.CouponId = pDiscount.DiscountId;
                        appt.PricingDetails.AppliedDiscount = pDiscount;
                        // Stored screen-wide so later package redeem and release calls re-send the
                        // same coupon with each quote reservation.
                        mAppliedCouponId = pDiscount.DiscountId;

                        // Reservations run one after another because each is awaited inside the
                        // loop; the UI is updated only after all of them finish.
                        await AWController.ReserveQuote(appt, false, mAppliedCouponId, mAppliedPackageId, mAppliedPurchasedPackageId);
                    }
                }

                mActivity.RunOnUiThread(() =>
                {
                    pButton.HideLoading();

                    mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                    // Only the discount and total rows are flagged as changed; the other pricing
                    // rows are left unmarked.
                    mPricingAdapter.MarkChangedDetail("DISCOUNT");
                    mPricingAdapter.MarkChangedDetail("TOTAL");

                    // refresh ListView
                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();

                    string msg = string.Format(views.Messages.appt_discount_appliedCode, pDiscount.DiscountCode);
                    ActivityExtensions.ToastMessage(mActivity, msg, ToastMessageStatus.Success);
                    ToggleBookButtons();
                });
            });
        }

        /// <summary>
        /// Despite its name, this drops the promo code: it clears the coupon from every appointment
        /// and re-reserves each quote without it.
        /// </summary>
        void ShowPromoCodeLoading(LoadingButton pButton)
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                foreach (APPAppointmentItem appt in mAppointments)
                {
                    appt.CouponId = null;
                    appt.PricingDetails.AppliedDiscount = null;
                    // Cleared before the first reservation so every call in the loop sends a null
                    // coupon together with whatever package is still applied.
                    mAppliedCouponId = null;

                    await AWController.ReserveQuote(appt, false, mAppliedCouponId, mAppliedPackageId, mAppliedPurchasedPackageId);
                }

                mActivity.RunOnUiThread(() =>
                {
                    pButton.HideLoading();
                    mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();

                    string msg = string.Format(views.Messages.appt_discount_removeCode);
                    ActivityExtensions.ToastMessage(mActivity, msg, ToastMessageStatus.Info);

                    ToggleBookButtons();
                });
            });
        }

        #endregion Promo Code

        #region Redeem & Paypal
        /// <summary>
        /// Redeems a prepaid package against the appointments. When a redeemable package is pending
        /// and continuation is enabled, the separate redeem screen is opened instead and nothing is
        /// reserved here.
        /// </summary>
        void btnUsePackage_Click(LoadingButton pButton, ThemeTextView pLabel, APPUserPackages pRedeemSpecificPackage)
        {
            APPAppointmentItem pAppt = null;
            bool pAnimate = true;

            if (mRedeemablePackage != null && mPackageContinue)
            {
                this.ParentFragmentManager
                .BeginTransaction()
                .Add(Resource.Id.content_frame, new fragments.RedeemPackageFragment(this, mRedeemablePackage))
                .AddToBackStack(null)
                .Commit();

                return;
            }

            // Redeem specific package, used when more than 1 package used for rebooking etc..
            if (pRedeemSpecificPackage != null)
            {
                //Here we grab the specific package from the list in mWeOwnQuote by filtering with the purchased ID
                //For each one that meets the purchaseID We apply it to the appointments
                var package = mWeOwnQuote.RedeemablePackages.FirstOrDefault(x =>
                    x.PackagePurchaseId == pRedeemSpecificPackage.PackagePurchaseId);

                // No purchase in the quote matches the chosen package, so the user is told it
                // cannot be redeemed and no appointment is changed.
                if (package != null)
                {
                    mAppliedPackageId = package.PackageId;
                    mAppliedPurchasedPackageId = package.PackagePurchaseId;
                    // Animation is suppressed when packages continue across bookings.
                    pAnimate = !Common.PackagesContinue;
                    
                    for (int i = 0; i < mAppointments.Count; i++)
                    {
                        // Copied into a local so each queued callback keeps its own index rather
                        // than the loop variable's final value.
                        var apptIndex = i;
                        pAppt = mAppointments[apptIndex];

                        #region UIAppointmentItem
                        // A package applies only when the appointment's own pricing lists a
                        // redeemable package for the same service and start time; otherwise that
                        // appointment is skipped with an alert, and the loop goes on with the
                        // rest.
                        var usePackage = pAppt.PricingDetails.RedeemablePackages.FirstOrDefault(x =>
                                             x.ServiceId == pAppt.ServiceId && x.TimeFrom == pAppt.TimeFrom) != null;
                        if (usePackage)
                        {
                            pAppt.PricingDetails.AppliedPackageId = package.PackageId;
                            pAppt.PricingDetails.AppliedPurchasePackageId = package.PackagePurchaseId;
                        }
                        else
                        {
                            mActivity.RunOnUiThread(() =>
                            {
                                ActivityExtensions.Alert(mActivity, views.Labels.package_cannotRedeem, views.Messages.package_redeem_unavailableForApptDate);
                                pButton.HideLoading();
                            });

                            continue;
                        }

                        #endregion UIAppointmentItem

                        // Each appointment is reserved on its own pool thread, so reservations can
                        // finish in any order, and the button and book state are refreshed once
                        // per completed appointment.
                        ThreadPool.QueueUserWorkItem(async state =>
                        {
                            await AWController.ReserveQuote(mAppointments[apptIndex], false, mAppliedCouponId,
                                mAppliedPackageId, mAppliedPurchasedPackageId);

                            mActivity.RunOnUiThread(() =>
                            {
                                pButton.HideLoading();
                                ShowRedeemPackageChanges(pButton, pLabel, mAppointments[apptIndex], pAnimate);

                                ToggleBookButtons();
                                SetFormsList(mAppointments[apptIndex]);
                            });
                        });
                    }
                }
                else
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        ActivityExtensions.Alert(mActivity, views.Labels.package_cannotRedeem, views.Messages.package_redeem_unavailableForApptDate);
                        pButton.HideLoading();
                    });
                }
            }

            // field checks for normal service calls
            else
            {
                // With no specific package chosen, the first redeemable package in the quote is
                // used for every appointment.
                mAppliedPackageId = mWeOwnQuote.RedeemablePackages.FirstOrDefault()?.PackageId;
                mAppliedPurchasedPackageId = mWeOwnQuote.RedeemablePackages.FirstOrDefault()?.PackagePurchaseId;

                for (int i = 0; i < mAppointments.Count; i++)
                {
                    var apptIndex = i;
                    pAppt = mAppointments[apptIndex];

                    #region UIAppointmentItem
                    // If the quote has no redeemable packages, this is null, yet it is still
                    // dereferenced when an appointment's pricing allows a package.
                    var package = mWeOwnQuote.RedeemablePackages.FirstOrDefault();

                    var usePackage = pAppt.PricingDetails.RedeemablePackages.FirstOrDefault(x =>
                                         x.ServiceId == pAppt.ServiceId && x.TimeFrom == pAppt.TimeFrom) != null;
                    if (usePackage)
                    {
                        pAppt.PricingDetails.AppliedPackageId = package.PackageId;
                        pAppt.PricingDetails.AppliedPurchasePackageId = package.PackagePurchaseId;
                    }
                    else
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            ActivityExtensions.Alert(mActivity, views.Labels.package_cannotRedeem, views.Messages.package_redeem_unavailableForApptDate);
                            pButton.HideLoading();
                        });

                        continue;
                    }
                    #endregion UIAppointmentItem

                    ThreadPool.QueueUserWorkItem(async state =>
                    {
                        // The user's package list is fetched again before each reservation so
                        // remaining counts stay current.
                        await DataHelper.GetMyPackages(BookItApp.Auth);

                        await AWController.ReserveQuote(mAppointments[apptIndex], false, mAppliedCouponId, mAppliedPackageId, mAppliedPurchasedPackageId);

                        mActivity.RunOnUiThread(() =>
                        {
                            pButton.HideLoading();
                            ShowRedeemPackageChanges(pButton, pLabel, mAppointments[apptIndex], pAnimate);
                            ToggleBookButtons();
                            SetFormsList(mAppointments[apptIndex]);
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Releases the applied package from every appointment and re-reserves each quote without
        /// it. Only the package id is cleared; the purchased-package id is still sent with each
        /// reservation.
        /// </summary>
        void btnUnusePackage_Click(LoadingButton pButton, ThemeTextView pLabel, APPUserPackages pPackage)
        {
            // Stops the next redeem tap from routing to the redeem screen.
            if (mRedeemablePackage != null && mPackageContinue)
            {
                mPackageContinue = false;
            }

            pLabel.Text = Services.Resources.Labels.package_remaining;
            mAppliedPackageId = null;

            for (int i = 0; i < mAppointments.Count; i++)
            {
                var apptIndex = i;
                
                APPAppointmentItem pAppt = mAppointments[apptIndex];
                pAppt.RemovePackage();

                ThreadPool.QueueUserWorkItem(async state =>
                {
                    await AWController.ReserveQuote(mAppointments[apptIndex], false, mAppliedCouponId, mAppliedPackageId, mAppliedPurchasedPackageId);

                    mActivity.RunOnUiThread(() =>
                    {
                        pButton.HideLoading();
                        ActivityExtensions.ToastMessage(mActivity, views.Messages.package_unredeem_success, ToastMessageStatus.Info);
                        
                        ShowUnredeemPackageChanges(pButton, pLabel, mAppointments[apptIndex], true);
                        SetFormsList(mAppointments[apptIndex]);
                    });
                });
            }
        }
        #endregion Redeem & Paypal

        #region Show Service Details

        private void ShowServiceDetailView(SelectListItem item)
        {
            // Both lookups use First, so they throw if no appointment or service view matches. The
            // appointment is found by the item's Id, while the packages below are matched by
            // PackagePurchaseId against that same Id.
            var appt = mAppointments.First(x => x.Id == item.Id);
            var serviceDetailView = serviceViews.First(x =>
                x.mAppointment.ServiceId == appt.ServiceId && x.mAppointment.TimeFrom == appt.TimeFrom &&
                x.mAppointment.Staff?.EmployeeId == appt.Staff.EmployeeId);

            ThreadPool.QueueUserWorkItem(async state =>
            {
                // call API for current package data
                List<APPUserPackages> sPackages = await DataHelper.DownloadMyPackages(BookItApp.Auth);
                var userPackage = sPackages.Where(x => x.PackagePurchaseId == item.Id).FirstOrDefault();
                mActivity.RunOnUiThread(() =>
                {
                    // Existing package rows are cleared first so showing the view again does not
                    // duplicate them.
                    serviceDetailView.RemovePackages();
                    if (userPackage != null)
                    {
                        // When the user owns a matching package, it is shown along with the quote;
                        // otherwise only the quote's packages are shown.
                        serviceDetailView.ShowPackages(mWeOwnQuote, appt, userPackage);
                    }
                    else
                    {
                        serviceDetailView.ShowPackages(mWeOwnQuote, appt);
                    }

                    serviceDetailView.ToggleShowHide();
                });
            });
        }

        #endregion Show Service Details

        #region Paypal

        /// <summary>
        /// Called once PayPal reports success; the booking is then made through the book button
        /// found in the service view so its loading state is used.
        /// </summary>
        public void OnPayPalResultSuccess()
        {
            var pView = View.RootView.FindViewById<LinearLayout>(Resource.Id.serviceView);
            var pButton = pView.FindViewById<LoadingButton>(Resource.Id.btnBook);
            
            DoBookAppointment(pButton);
        }

        #endregion Paypal
    }
}
