/*
 * Handles the callbacks of the appointment detail screen: removing a package redemption, showing
 * the redeemed or unredeemed state, results from child screens, PayPal results, choosing a new
 * date and time, and turning promo codes off or applying them. Most handlers follow the same
 * order. They change an appointment in mAppointments and the shared mAppliedCouponId,
 * mAppliedPackageId and mAppliedPurchasedPackageId. They then await AWController.ReserveQuote on a
 * thread-pool thread, which reserves with those values. Finally they use RunOnUiThread to refresh
 * mPricingAdapter, the buttons and the loading indicators. The applied ids must be set or cleared
 * before ReserveQuote is called, because the reservation reads them at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using TelleLio.Models.Models;
using Android.Runtime;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Enums;
using BookItCore;
using BookItCore.AppLocalization;
using TelleLio.AndroidNS.domain;
using Newtonsoft.Json;
using SharedCore;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.WebServices;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment : AWFragment, IRedeemableAppointmentDelegate, IPayPalResultDelegate, WebServiceUploadCallbacks,
        IAppointmentReselectDateTimeDelegate
    {
        #region IRedeemableAppointmentDelegate

        /// <summary>
        /// Removes the package from the appointment and reserves the quote again, still passing
        /// mAppliedCouponId, so a coupon stays applied while both package ids are now null. Returns
        /// true at once, before the background work finishes, so the caller never learns whether
        /// the reservation succeeded.
        /// </summary>
        public bool UnRedeemFromPackage(APPAppointmentItem pAppt, LoadingButton pButton, ThemeTextView pLabel)
        {
            // Clears the controller's mRedeemFromPackage before the local package state is reset.
            if (AWController != null)
                AWController.mRedeemFromPackage = null;

            var theme = BookItApp.Theme;

            // The entry is matched by AppointmentId, and the fields are changed on the entry in
            // mAppointments, which may be a different object from pAppt.
            int apptIndex = mAppointments.FindIndex(appt => appt.AppointmentId == pAppt.AppointmentId);
            mAppointments[apptIndex].PackageId = null;
            mAppointments[apptIndex].PackagePurchaseId = null;
            mAppointments[apptIndex].RedeemablePackage = null;
            // These are cleared before ReserveQuote runs below, so the new reservation is made
            // without any package.
            mAppliedPackageId = null;
            mAppliedPurchasedPackageId = null;
            
            pButton.ShowLoading();

            // The release and the reserve run one after the other on a pool thread, and each view
            // change is sent back through RunOnUiThread.
            ThreadPool.QueueUserWorkItem(async state =>
            {
                // The held quote item is released first, so the reserve that follows books it
                // again without the package.
                await AWController.ReleaseQuoteItem(pAppt);
                
                var reserved = await AWController.ReserveQuote(
                    pAppt,
                    false,
                    mAppliedCouponId,
                    mAppliedPackageId,
                    mAppliedPurchasedPackageId
                );

                // On success the pricing rows are rebuilt from every appointment's PricingDetails,
                // and the TOTAL row is flagged as changed before the list is redrawn.
                if (reserved)
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        mPricingAdapter.UpdateSourceAndPaymentRequirement(mAppointments.Select(x => x.PricingDetails).ToList(),
                            IsPaymentMethodRequired(),
                            mPaymentSelected);

                        mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());

                        mPricingAdapter.MarkChangedDetail("TOTAL");

                        mPricingAdapter.NotifyDataSetChanged();

                        mActivity.ToastMessage(Messages.package_unredeem_success, ToastMessageStatus.Info);
                        // Resets the button and the label to their unredeemed look; true only
                        // makes the call count as animated.
                        ShowUnredeemPackageChanges(pButton, pLabel, pAppt, true);
                    });
                }
                else
                {
                    // On failure the package fields stay cleared. The pricing is refreshed, and
                    // the button is rebuilt here to offer redeeming again.
                    theme = BookItApp.Theme;

                    mPricingAdapter.UpdateSourceAndPaymentRequirement(
                        mAppointments.Select(appt => appt.PricingDetails).ToList(),
                        IsPaymentMethodRequired(),
                        mPaymentSelected);

                    mPricingAdapter.UpdateSource(mAppointments.Select(appt => appt.PricingDetails).ToList());

                    mPricingAdapter.NotifyDataSetChanged();

                    mActivity.RunOnUiThread(() =>
                    {
                        pButton.Text = Labels.package_redeemFromPackage.ToLower();
                        pButton.SetCompoundDrawablesRelativeWithIntrinsicBounds((Drawable) null, null, null, null);
                        pButton.IsPrimary = false;
                        // With exactly one available package the label shows its name; with two or
                        // more it shows the select-from-options prompt.
                        if (pAppt.PackagesAvailableIn.Count == 1)
                            pLabel.Text = pAppt.PackagesAvailableIn.First().PackageName;
                        else
                            pLabel.Text = Labels.pkg_select_from_options.ToLower();

                        // With more than one package and at least one membership, the button reads
                        // the package-or-membership text. If every package is a membership, it
                        // reads the membership text. Otherwise it reads the package text. With
                        // more than one package and no membership, the lowercase text set above
                        // stays.
                        if (pAppt.PackagesAvailableIn.Count > 1)
                        {
                            if (pAppt.PackagesAvailableIn.Any(r => r.PackageType == Package.PackageTypes.Membership))
                            {
                                if (pAppt.PackagesAvailableIn.Any(r => r.PackageType == Package.PackageTypes.Membership))
                                {
                                    pButton.Text = Labels.pkg_redeem_from_package_membership;
                                }
                                else
                                {
                                    pButton.Text = Labels.pkg_redeem_from_package;
                                }
                            }
                        }
                        else if (
                            pAppt.PackagesAvailableIn.All(r => r.PackageType == Package.PackageTypes.Membership))
                        {
                            pButton.Text = Labels.pkg_redeem_from_membership;
                        }
                        else
                        {
                            pButton.Text = Labels.pkg_redeem_from_package;
                        }

                        ToggleBookButtons();
                    });
                }

                // Runs after either branch, so the loading spinner on the button is hidden whether
                // the reserve succeeded or not.
                mActivity.RunOnUiThread(() =>
                {
                    theme = BookItApp.Theme;
                    pButton.HideLoading();
                });
            });
            return true;
        }

        /// <summary>
        /// Shows an applied package. It refreshes the pricing, flags the TOTAL and REDEEMED rows,
        /// puts the package name in the label and gives the button its success color and text.
        /// </summary>
        public void ShowRedeemPackageChanges(LoadingButton pButton, ThemeTextView pLabel, APPAppointmentItem pAppt,
            bool pAnimate)
        {
            mPricingAdapter.UpdateSourceAndPaymentRequirement(mAppointments.Select(x => x.PricingDetails).ToList(),
                IsPaymentMethodRequired(),
                mPaymentSelected);

            mPricingAdapter.MarkChangedDetail("TOTAL");
            mPricingAdapter.MarkChangedDetail("REDEEMED");

            mPricingAdapter.NotifyDataSetChanged();

            pLabel.Text = pAppt.AppliedPackageName;
            pButton.Text = BookItCore.AppLocalization.Labels.pkg_redeemed_from_package;
            // A membership replaces the package wording set just above.
            if (pAppt.AppliedPackageType == Package.PackageTypes.Membership)
                pButton.Text = BookItCore.AppLocalization.Labels.pkg_redeemed_from_membership;
            pButton.SetBackgroundColor(BookItApp.Theme.BGSuccess);
            pButton.SetTextColor(Color.White);

            // pAnimate controls only the success toast; the other view changes happen either way.
            if (pAnimate)
            {
                mActivity.ToastMessage(BookItCore.AppLocalization.Messages.package_redeem_success,
                    ToastMessageStatus.Success,
                    ToastLength.Short);
            }

            ToggleBookButtons();
        }

        /// <summary>
        /// Brings the button and label back to the unredeemed state after the pricing has been
        /// refreshed.
        /// </summary>
        public void ShowUnredeemPackageChanges(LoadingButton pButton, ThemeTextView pLabel, APPAppointmentItem pAppt,
            bool pAnimate)
        {
            mPricingAdapter.UpdateSourceAndPaymentRequirement(mAppointments.Select(x => x.PricingDetails).ToList(),
                IsPaymentMethodRequired(),
                mPaymentSelected);

            mPricingAdapter.NotifyDataSetChanged();
            pButton.Text = BookItCore.AppLocalization.Labels.package_redeemFromPackage.ToLower();
            pButton.SetCompoundDrawablesRelativeWithIntrinsicBounds((Drawable) null, null, null, null);
            pButton.IsPrimary = false;
            // One available package puts its name in the label; any other count shows the
            // lowercase select-from-options prompt.
            if (pAppt.PackagesAvailableIn.Count == 1)
                pLabel.Text = pAppt.PackagesAvailableIn.First().PackageName;
            else pLabel.Text = BookItCore.AppLocalization.Labels.pkg_select_from_options.ToLower();

            // Examples: [package, membership] gives the package-or-membership text, [membership]
            // gives the membership text, [package] or [package, package] gives the package text.
            // An empty list gets the membership text, because All is true for no elements.
            if (pAppt.PackagesAvailableIn.Count > 1 &&
                pAppt.PackagesAvailableIn.Any(r => r.PackageType == Package.PackageTypes.Membership))
            {
                pButton.Text = BookItCore.AppLocalization.Labels.pkg_redeem_from_package_membership;
            }
            else if (pAppt.PackagesAvailableIn.All(r => r.PackageType == Package.PackageTypes.Membership))
            {
                pButton.Text = BookItCore.AppLocalization.Labels.pkg_redeem_from_membership;
            }
            else
            {
                pButton.Text = BookItCore.AppLocalization.Labels.pkg_redeem_from_package;
            }

            ToggleBookButtons();
        }

        #endregion

        /// <summary>
        /// Sends each child-screen result to its handler by request code: 0 package chosen, 1 date
        /// and time chosen, 2 request sent, 3 payment chosen, 4 tip. When the controller exists,
        /// the book button is checked again at the end.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Any result other than Ok returns here, so the book-button check at the end is
            // skipped too.
            if (resultCode != (int) Result.Ok)
            {
                return;
            }

            // package selected
            if (requestCode == 0)
            {
                // The "data" extra holds the chosen SelectListItem as JSON, and "sender" holds the
                // appointment it was chosen for.
                var item = JsonConvert.DeserializeObject<SelectListItem>(data.Extras.GetString("data"));
                var appt = JsonConvert.DeserializeObject<APPAppointmentItem>(data.Extras.GetString("sender"));

                // appt is a fresh object deserialized from the "sender" extra, so the view is
                // matched by the service, start time and staff it carries.
                var serviceDetailView = mServiceDetailViews.FirstOrDefault(sdv => sdv.mAppointment.ServiceId == appt.ServiceId
                    && sdv.mAppointment.TimeFrom == appt.TimeFrom && sdv.mAppointment.Staff?.EmployeeId == appt.Staff?.EmployeeId);

                // If no detail view matches the returned appointment, the result is dropped
                // without any feedback.
                if (serviceDetailView != null)
                {
                    serviceDetailView.btnRedeemFromPackage.ShowLoading();

                    ThreadPool.QueueUserWorkItem(async state =>
                    {
                        // The chosen purchase (the item's id) is redeemed through the same path as
                        // a specific package.
                        var userPackages = await DataHelper.DownloadMyPackages(BookItApp.Auth);
                        // chosen is null when none of the user's purchases has the selected item's
                        // id; it is still passed on to RedeemFromPackage.
                        var chosen = userPackages.FirstOrDefault(x => x.PackagePurchaseId == item.Id);

                        mActivity.RunOnUiThread(() =>
                        {
                            serviceDetailView.btnRedeemFromPackage.HideLoading();
                            RedeemFromPackage(serviceDetailView.mAppointment, serviceDetailView.btnRedeemFromPackage,
                                serviceDetailView.tvPackageLabel, true, chosen);
                        });
                    });
                }
            }

            // date time selected
            if (requestCode == 1)
            {
                // The added appointment is read from the cache under "addedAppointmentItem" for
                // the current user, not from the intent, and nothing happens when that cache entry
                // is missing.
                var quote = DataHelper.GetCachedData<APPAppointmentItem>("addedAppointmentItem", BookItApp.Auth.UserId);
                if (quote != null)
                {
                    var item = quote.Data;
                    AWController.ShowLoading();

                    // The new item copies its store location, its mobile flag and its mobile
                    // address from the first appointment, so mAppointments must not be empty here.
                    var fromLoc = mAppointments[0];
                    item.StoreLocation = fromLoc.StoreLocation;
                    item.IsMobile = fromLoc.IsMobile;
                    item.MobileAddress = fromLoc.MobileAddress;

                    ThreadPool.QueueUserWorkItem(async state =>
                    {
                        // The added item joins the held quote; once reserved it is listed with the others.
                        var reserved = await AWController.ReserveQuote(item, false);
                        mActivity.RunOnUiThread(() =>
                        {
                            AWController.HideLoading();
                            if (reserved)
                            {
                                // The item joins mAppointments only after a successful
                                // reservation; on failure a connection-error toast is shown and
                                // the list stays as it was.
                                mAppointments.Add(item);
                                UpdateServices(mAppointments);
                            }
                            else
                                Toast.MakeText(mActivity, Messages.appt_connectionErrorMessage, ToastLength.Long).Show();
                        });
                    });
                }
            }

            // request sent
            if (requestCode == 2)
            {
                // The returned appointment replaces the first entry.
                var sentRequest = JsonConvert.DeserializeObject<APPAppointmentItem>(data.Extras.GetString("data"));

                // The current first entry's photos are copied to a new list and put on the
                // returned item before the swap, so they survive it.
                var photoBytes = mAppointments[0].SpecialRequestPhotos.ToList();
                sentRequest.SpecialRequestPhotos = photoBytes;
                mAppointments[0] = sentRequest;
                RefreshPage();
                mActivity.ToastMessage(BookItCore.AppLocalization.Messages.appt_reschedule_requestSentSuccess,
                    ToastMessageStatus.Success,ToastLength.Short);
            }

            // payment selected
            if (requestCode == 3)
            {
                // The "data" extra is the chosen payment method as JSON, and it becomes
                // mPaymentSelected.
                var paymentKey = data.Extras.GetString("data");
                var payment = JsonConvert.DeserializeObject<APPPaymentMethod>(paymentKey);
                mPaymentSelected = payment;

                // A credit card is added to mUserPaymentMethods only when that list is null or
                // empty. For example, if the list already holds one card, the new card is selected
                // but not added.
                if (payment.Type == BIPaymentMethod.TypeEnum.CREDITCARD)
                {
                    if (mUserPaymentMethods != null)
                    {
                        if (mUserPaymentMethods.Count == 0)
                        {
                            mUserPaymentMethods.Add(payment);
                        }
                    }
                    else
                    {
                        mUserPaymentMethods = new List<APPPaymentMethod>()
                        {
                            payment
                        };
                    }
                }

                // The adapter marks the payment as chosen, the missing-payment warning is hidden,
                // and the book button is checked again before the redraw.
                mPricingAdapter.SelectPaymentMethod(payment);

                mllPaymentWarning.Visibility = ViewStates.Gone;

                CheckEnableBookButton();
                mPricingAdapter.NotifyDataSetChanged();
            }

            // tip added
            if (requestCode == 4)
            {
                // "data" tells whether a tip was added, and "tip" is a double that is stored as a
                // decimal on the first appointment's pricing.
                var added = data.Extras.GetBoolean("data");
                if (added)
                {
                    var tip = data.Extras.GetDouble("tip");
                    mAppointments[0].PricingDetails.Tip = (decimal) tip;
                    RefreshPage();
                }

                // The payment prompt follows whether or not a tip was added.
                PromptPayment();
            }

            if (AWController != null) CheckEnableBookButton();
        }

        /// <summary>
        /// Routes a PayPal approval by where it started. From the cancel button it pays for the
        /// cancellation. With a controller present it books the appointments. Otherwise it pays for
        /// the appointments waiting on PayPal. PayForCancel takes the payment id before the payer
        /// id.
        /// </summary>
        void IPayPalResultDelegate.Success(string pPayerId, string pPaymentId, object pSender)
        {
            if (pSender == mBtnCancel)
                PayForCancel(pPaymentId, pPayerId);
            else if (AWController != null)
                BookAppointment(true, pPaymentId, pPayerId);
            else
                PayForAppointment(mAppointmentsPendingPaypalPayments, pPaymentId, pPayerId);
        }

        /// <summary>
        /// Shows the PayPal error text in an alert titled as a failed payment authorization.
        /// </summary>
        void IPayPalResultDelegate.Error(string pError)
        {
            mActivity.Alert(Labels.appt_paymentNotAuthorized, pError, null);
        }

        /// <summary>
        /// A cancelled PayPal flow leaves the screen as it is.
        /// </summary>
        void IPayPalResultDelegate.Cancelled()
        {
        }

        /// <summary>
        /// Writes the new date, start time and end time onto the target appointment, then releases
        /// and reserves it again with the coupon and package ids that are applied now.
        /// </summary>
        void IAppointmentReselectDateTimeDelegate.ReselectedAvailability(DateTime pDate, BIAvailability pTime)
        {
            mAppointmentReselectDateTimeTarget.AppointmentDate = pDate;
            mAppointmentReselectDateTimeTarget.TimeFrom = pTime.StartTime;
            mAppointmentReselectDateTimeTarget.TimeTo = pTime.EndTime;

            ShowLoading();

            ThreadPool.QueueUserWorkItem(async state =>
            {
                await AWController.ReleaseQuoteItem(mAppointmentReselectDateTimeTarget);
                var reserved = await AWController.ReserveQuote(
                    mAppointmentReselectDateTimeTarget,
                    false,
                    mAppliedCouponId,
                    mAppliedPackageId,
                    mAppliedPurchasedPackageId,
                    () =>
                    {
                        HideLoading();

                        AWDateTimeFragment fragment = new AWDateTimeFragment(this);
                        AndroidX.Fragment.App.FragmentTransaction transaction = ((FragmentActivity)mActivity).SupportFragmentManager.BeginTransaction();
                        transaction.Replace(Resource.Id.appts_detail_fragment_frame, fragment, "ReselectAvailability");
                        transaction.AddToBackStack("reselectAvailabilityFragment");
                        transaction.Commit();
                    });

                // Loading is hidden in every case, but the service details and the pricing table
                // are rebuilt only when the reservation succeeded.
                mActivity.RunOnUiThread(() =>
                {
                    HideLoading();

                    if (reserved)
                    {
                        SetupServiceDetails();
                        ReloadPricingTable();
                    }
                });
            });
        }
        
        /// <summary>
        /// Removes the coupon, the applied discount and the package from one appointment. It also
        /// clears the shared applied ids, which covers every appointment, not just pAppt.
        /// </summary>
        private void ClearRedemptionsAndDiscounts(APPAppointmentItem pAppt)
        {
            pAppt.CouponId = null;
            pAppt.PricingDetails.AppliedDiscount = null;
            mAppliedCouponId = null;
            pAppt.PackageId = null;
            pAppt.PackagePurchaseId = null;
            pAppt.RedeemablePackage = null;
            mAppliedPackageId = null;
            mAppliedPurchasedPackageId = null;
        }
        
        /// <summary>
        /// Clears any applied promo and sets whether the promo field is used. It then reserves
        /// again each appointment that had a coupon or a package purchase, one at a time. Both
        /// kinds are cleared, so switching the promo field also drops package redemptions.
        /// </summary>
        void IRedeemableAppointmentDelegate.TogglePromoCode(bool pShow)
        {
            mPricingAdapter.ClearPromoApplied();

            mPricingAdapter.mUsePromoCode = pShow;

            ShowLoading();

            ThreadPool.QueueUserWorkItem(async state =>
            {
                // Appointments with neither a coupon nor a package purchase are not reserved
                // again.
                foreach (var appt in mAppointments)
                {
                    if (appt.CouponId != null || appt.PackagePurchaseId != null)
                    {
                        ClearRedemptionsAndDiscounts(appt);

                        await AWController.ReserveQuote(
                            appt,
                            false
                        );
                    }
                }

                mActivity.RunOnUiThread(() =>
                {
                    HideLoading();

                    mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();
                });
            });
        }

        void IRedeemableAppointmentDelegate.TryApplyPromoCode(EditText pTextField, string pCode)
        {
            // An empty or null code returns before any state changes.
            if (string.IsNullOrEmpty(pCode)) return;

            // The field loses focus and the soft keyboard is hidden before the network checks
            // start.
            pTextField.ClearFocus();

            var imm = (InputMethodManager) AWController.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(pTextField.WindowToken, 0);

            ShowLoading();

            ThreadPool.QueueUserWorkItem(async state =>
            {
                bool isValid = false;
                string errorMessage = "";

                foreach (var appt in mAppointments)
                {
                    // The location id comes from the store location, else from the mobile
                    // distance's starting location, and is null when neither is set.
                    long? locationId = null;

                    if (appt.StoreLocation != null) locationId = appt.StoreLocation.LocationId;
                    else if (appt.MobileLocationDistance != null) locationId = appt.MobileLocationDistance.FromLocationId;

                    // addOnIds stays null when no add-ons are selected, rather than being an empty
                    // list.
                    List<long> addOnIds = null;
                    if (appt.SelectedAddOns != null && appt.SelectedAddOns.Count > 0)
                    {
                        addOnIds = appt.SelectedAddOns.Select(r => r.AddOnId).ToList();
                    }

                    var response = await WebHandler.Instance.CheckPromoCode(
                        BookItApp.Auth,
                        pCode,
                        appt.ServiceId,
                        false,
                        0,
                        BookItApp.Auth.UserId,
                        appt.AppointmentDate,
                        appt.TimeFrom,
                        appt.TimeTo,
                        appt.Qty,
                        locationId,
                        appt.Staff.EmployeeId,
                        addOnIds,
                        appt.QuoteItemId
                    );

                    if (response != null)
                    {
                        if (response.Success)
                        {
                            // Any earlier coupon or package is cleared first, so the new coupon
                            // replaces a package redemption rather than being added to it.
                            ClearRedemptionsAndDiscounts(appt);

                            appt.CouponId = response.Discount.DiscountId;
                            appt.PricingDetails.AppliedDiscount = response.Discount;
                            mAppliedCouponId = response.Discount.DiscountId;

                            mPricingAdapter.mPromoCodeApplied = pCode;

                            var reserved = await AWController.ReserveQuote(
                                appt,
                                false,
                                response.Discount.DiscountId
                            );
                            // isValid is ORed across appointments. For example, if appointment A
                            // reserves with the code and B does not, isValid ends as true.
                            isValid |= reserved;

                            // A failed reservation removes the coupon again and sets the error
                            // text to empty.
                            if (!reserved)
                            {                                
                                errorMessage = "";
                                ClearRedemptionsAndDiscounts(appt);                                
                            }
                        }
                        else
                        {
                            // errorMessage is overwritten for each appointment, so the message
                            // shown comes from the last one that failed. For example, if A is
                            // rejected and B then hits a connection error, the connection error is
                            // shown.
                            errorMessage = response.Message;
                            
                            ClearRedemptionsAndDiscounts(appt);
                        }
                    }
                    else
                    {
                        errorMessage = Messages.common_connectionError_message;
                        
                        ClearRedemptionsAndDiscounts(appt);
                    }
                }

                mActivity.RunOnUiThread(() =>
                {
                    // isValid is true if any appointment accepted the code and was reserved with
                    // it. In that case the success text is shown even when others failed.
                    mPricingAdapter.mIsPromoCodeValid = isValid;
                    
                    if (isValid) mPricingAdapter.mPromoCodeMessage = $"'{pCode}' applied successfully!";
                    else mPricingAdapter.mPromoCodeMessage = errorMessage;

                    // After the loading indicator is hidden, the pricing rows are rebuilt from
                    // every appointment, the list is redrawn and the book buttons are updated to
                    // match the new totals.
                    HideLoading();
                    mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());

                    mListView.Invalidate();
                    mPricingAdapter.NotifyDataSetChanged();

                    ToggleBookButtons();
                });
            });
        }
    }
}
