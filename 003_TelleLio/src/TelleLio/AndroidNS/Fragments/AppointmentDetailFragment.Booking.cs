/*
 * Books the appointments on this detail screen and charges for them when payment is chosen.
 * DownloadNeededData loads the user's payment methods and preselects the default card, then
 * fetches request photos or applies a preselected coupon. SelectPaymentMethod, ToggleBookButtons
 * and CheckEnableBookButton keep the Book and Book-and-pay buttons in line with the pricing and
 * the chosen method. BookAndPay confirms the cost, then sends PayPal through PayPalByPayPal's web
 * page and cards through BookAppointment, which books, charges, counts coupon claims and uploads
 * photos on a pool thread before ContinueBookingResults shows the outcome on the UI thread.
 * mAppointments is shared state rewritten from the server's answers, and
 * mAppointmentsPendingPaypalPayments chooses which appointments a PayPal payment covers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TelleLio.Models;
using SharedCore.Domain;
using SharedCore.Helpers;
using SharedCore.WebServices;
using JavaLang = Java.Lang;
using BookItCore.AppLocalization;
using SharedCore.DataServices.Implementation;
using System.Threading;
using BookItCore;
using TelleLio.AndroidNS.Adapters;
using Android.Graphics;
using TelleLio.AndroidNS.Helpers;
using SharedCore.CustomControls;
using TelleLio.Models.Models;
using TelleLio.AndroidNS.MauiFragments;
using Android.Webkit;
using PayPalExpressCheckout;
using Microsoft.Maui;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using TelleLio.AndroidNS.Delegates;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Core.App;
using AndroidX.DrawerLayout.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.Tabs;
using Xamarin.Auth;
using TelleLio.AndroidNS.Services;
using Plugin.Connectivity;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment :AWFragment, IRedeemableAppointmentDelegate, IPayPalResultDelegate, SharedCore.WebServices.WebServiceUploadCallbacks, IAppointmentReselectDateTimeDelegate
    {
        /// <summary>
        /// Loads the user's payment methods, preselects the default card and then, depending on
        /// AWController, either downloads the first appointment's request photos or applies the
        /// controller's preselected coupon.
        /// </summary>
        private async Task DownloadNeededData()
        {
            // Nothing is loaded before the views exist, because the UI callbacks below write to
            // the pricing adapter and, through SelectPaymentMethod, to the payment warning and the
            // buttons.
            if (!mViewsInitialized)
            {
                return;
            }

            // Completed on the UI thread once the payment method is selected; the wait below keeps
            // the photo and coupon steps from running before that.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            APPPaymentMethodService paySvc = await APPPaymentMethodService.NewService();
            // Locally stored methods are read first, keeping only those whose UserId is the
            // signed-in user.
            mUserPaymentMethods = await paySvc.GetAllWithChildren(x => x.UserId == BookItApp.Auth.UserId);

            // The server's list replaces the local one only when nothing is stored locally and
            // card payment is on. Otherwise an empty list stays empty, and CheckEnableBookButton
            // then skips its card branch.
            if (mUserPaymentMethods.Count == 0 && BookItApp.CurrentCompany.IsCardPaymentEnabled)
            {
                var resList = await DataHelper.DownloadCustomerPaymentMethods(BookItApp.Auth);
                mUserPaymentMethods = resList;
            }
            // The default card is looked up even when the list came from the server; null means
            // nothing gets preselected.
            var defaultCard = await paySvc.TryGetDefaultCard(BookItApp.Auth);


            mActivity.RunOnUiThread(() =>
            {
                // A default card goes through SelectPaymentMethod, which also puts its card id on
                // the appointments and reevaluates the buttons; without one only the pricing rows
                // are redrawn.
                if (defaultCard != null)
                {
                    SelectPaymentMethod(defaultCard);
                }
                else
                {
                    mPricingAdapter.NotifyDataSetChanged();
                }
                tcs.SetResult(true);
            });

            tcs.Task.Wait();

            // Without a controller the photos are fetched for the first appointment's id, and
            // every returned photo is put on that first appointment.
            if (AWController == null)
            {
                mActivity.RunOnUiThread(() =>
                    {

                    }
                    );

                BIAppointmentReturn wRet = await WebHandler.Instance.GetAppointmentPhotos(BookItApp.Auth, mAppointments.First().AppointmentId);
                if (wRet != null && wRet.Success)
                {
                    // The list is replaced, not appended to, so running this again does not
                    // duplicate photos. Each returned photo is a Base64 string decoded to bytes.
                    mAppointments[0].SpecialRequestPhotos = new List<byte[]>();
                    foreach (string item in wRet.Appointments[0].Photos)
                    {
                        mAppointments[0].SpecialRequestPhotos.Add(System.Convert.FromBase64String(item));
                    }
                    mActivity.RunOnUiThread(() =>
                    {
                        // The service rows show the request photos.
                        RefreshPage();
                    });
                }
            }
            else if (AWController != null && AWController.mPreSelectedCouponId != null)
            {
                // The preselected coupon is put on the first appointment only; the discount holds
                // just its id, and the pricing rows are redrawn with it.
                mAppointments.First().CouponId = AWController.mPreSelectedCouponId.Value;
                mAppointments.First().PricingDetails.AppliedDiscount = new TelleLio.Models.Models.BIServiceDiscount
                {
                    DiscountId = AWController.mPreSelectedCouponId.Value,
                };
                mAppliedCouponId = AWController.mPreSelectedCouponId.Value;

                mActivity.RunOnUiThread(() =>
                        {
                            // The adapter gets a fresh list of every appointment's pricing, so it
                            // picks up the discount just placed on the first appointment, and the
                            // discount row is marked as changed.
                            mPricingAdapter.UpdateSource(mAppointments.Select(x => x.PricingDetails).ToList());
                            mPricingAdapter.MarkChangedDetail(Labels.common_pricing_discount);
                            mPricingAdapter.NotifyDataSetChanged();
                        }
                    );
            }


        }

        /// <summary>
        /// Stores the chosen method, puts its card id on the appointments unless it is PayPal,
        /// tells the pricing adapter, hides the payment warning and reevaluates which buttons are
        /// enabled.
        /// </summary>
        private void SelectPaymentMethod(APPPaymentMethod pItem)
        {
            mPaymentSelected = pItem;
            // Type 2 is the PayPal method, as BookAppointment also treats it; PayPal leaves the
            // appointments' PaymentId and the list of methods unchanged.
            if (mPaymentSelected.Type != 2)
            {
                foreach (var appointment in mAppointments)
                {
                    appointment.PaymentId = pItem.CardId;
                }
                ////applies only to android because the rest of the devices handle payment method adding in a new way
                if (mUserPaymentMethods.Count == 0)
                {
                    // Adding the card to an empty list makes mUserPaymentMethods.Count positive,
                    // so CheckEnableBookButton uses its card branch for it.
                    mUserPaymentMethods.Add(pItem);
                }
            }

            mPricingAdapter.SelectPaymentMethod(pItem);
            mPricingAdapter.NotifyDataSetChanged();
            // A chosen method hides the payment warning; nothing in these methods shows it again.
            mllPaymentWarning.Visibility = ViewStates.Gone;

            CheckEnableBookButton();
        }

        /// <summary>
        /// Without a selected method the user is told one is required and sent to the card chooser.
        /// Otherwise the amount in mPaymentToBePaid is formatted as currency and shown in a yes/no
        /// confirmation.
        /// </summary>
        public void BookAndPay(object sender, EventArgs args)
        {
            if (mPaymentSelected == null)
            {
                mActivity.Alert(Labels.common_paymentRequired, Messages.common_paymentRequired_prompt, () =>
                {
                    ChoosePaymentCard();
                });
                return;
            }
            string cost = SharedCore.Helpers.StringFormatHelper.GetCurrency(mPaymentToBePaid);
            string message = string.Format(Messages.appt_book_paymentPrompt, cost);
            // The no button gets a null action and does nothing; only yes goes on to payment.
            mActivity.Alert(Labels.common_almostDone, message, Labels.common_no, Labels.common_yes, null, () =>
            {
                // PayPal sets the appointments aside and opens the PayPal page, while
                // BookAppointment takes the PayPal payment and payer ids for that path; a card
                // books and charges at once.
                if (mPaymentSelected.Type == 2)
                {
                    mAppointmentsPendingPaypalPayments = mAppointments;
                    PayByPayPal();
                }
                else
                {
                    BookAppointment(true);

                }
            });
        }


        /// <summary>
        /// Books every appointment in mAppointments and, with a selected method, pays for them,
        /// then records coupon use and uploads request photos. Errors are collected by appointment
        /// id, bookingErrors for failed bookings and paymentErrors for failed charges, and handed
        /// to ContinueBookingResults. Everything after the loading spinner runs on a pool thread,
        /// so UI changes go through RunOnUiThread.
        /// </summary>
        public void BookAppointment(bool pPaymentRequired, string pPaypalPaymentId = "", string pPaypalPayerId = "")
        {
            // Notifications stay held until ShowSuccessBookScreen releases them.
            BookItApp.ShouldHoldNotications = true;


            Dictionary<long, string> bookingErrors = new Dictionary<long, string>();
            Dictionary<long, string> paymentErrors = new Dictionary<long, string>();


            // pPaymentRequired picks which button spins here and which one ContinueBookingResults
            // stops later.
            if (pPaymentRequired)
            {
                mBookAndPayBtn.ShowLoading();
            }
            else
            {
                mBookBtn.ShowLoading();
            }

            ThreadPool.QueueUserWorkItem(async delegate
            {
                if (mPaymentSelected != null && mPaymentSelected.Type == 2)//if paypal, make cancel waiting at payment page
                {
                    mAppointmentsPendingPaypalPayments = mAppointments;
                }
                else
                {
                    // With no appointments or an empty pending list, the pending list becomes the
                    // same list object as mAppointments, so later changes to mAppointments show
                    // through it.
                    if (mAppointments.Count == 0)
                    {
                        mAppointmentsPendingPaypalPayments = mAppointments;
                    }
                    else if (mAppointmentsPendingPaypalPayments.Count == 0)
                    {
                        mAppointmentsPendingPaypalPayments = mAppointments;
                    }
                }

                // On the card path the PayPal ids keep their default empty strings.
                var wRet = await WebHandler.Instance.BookMultipleAppointments(BookItApp.Auth, mAppointments, mPaymentSelected, pPaypalPayerId, pPaypalPaymentId);

                if (wRet != null && wRet.Success)
                {
                    foreach (var item in wRet.Payloads)
                    {
                        // One payload per appointment sent, in order (new items have no id yet): the
                        // local item takes its booked id, which the request photos are uploaded to.
                        APPAppointmentItem itemToEdit = mAppointments[wRet.Payloads.IndexOf(item)];
                        itemToEdit.CopyFromReturn(item.Appointment, true);
                        // A coupon the server dropped is cleared on the local item too, so the
                        // coupon claims below skip that appointment.
                        if (item.WasAppliedCouponRemoved == true)
                        {
                            itemToEdit.PricingDetails.AppliedDiscount = null;
                            itemToEdit.CouponId = null;
                        }
                        // Failed bookings are keyed by the appointment id the server returned.
                        if (!item.AppointmentSuccess)
                        {
                            bookingErrors.Add(item.Appointment.AppointmentId, item.Message);
                        }
                    }
                    //Payment
                    if (mPaymentSelected != null)
                    {

                        // customizedItems is keyed by appointment id and keeps only items that
                        // have a value or are customizable and required for purchase; appointments
                        // with none get no entry. Every appointment gets a display entry, in
                        // mAppointments order.
                        Dictionary<long, List<CustomizedItem>> customizedItems = new Dictionary<long, List<CustomizedItem>>();
                        List<CustomizedItemDisplay> customizedItemDisplays = new List<CustomizedItemDisplay>();

                        foreach (var item in mAppointments)
                        {
                            var temp = CustomizedItemDisplay.CreateFromAppointmentItem(item);


                            customizedItemDisplays.Add(temp);

                            if (item.CustomizedItems != null && item.CustomizedItems.Count > 0)
                            {
                                customizedItems.Add(item.AppointmentId, item.CustomizedItems.Where(x => x.CustomizedItemValue != null || (x.AllowsCustomization && x.IsRequiredForPurchase)).ToList());
                            }
                        }

                        // The charge uses the booking payloads, the selected card id, the
                        // controller's quote forms, the adapter's promo code and mAppliedPackageId
                        // as the package to claim.
                        var payRet = WebHandler.Instance.PayForAppointments(wRet.Payloads.ToList(), mPaymentSelected.CardId, customizedItems, customizedItemDisplays, AWController.mQuoteForms, mPricingAdapter.mPromoCodeApplied, pTryClaimPackage: mAppliedPackageId);
                        if (payRet != null)
                        {
                            // Only when the payment call returned results is mAppointments rebuilt
                            // and each item's mLatestPaymentResult set; an empty result list
                            // leaves paymentErrors empty.
                            if (payRet.PostBookItemsResults.Any())
                            {
                                // mAppointments is rebuilt in payload order from a copy, keeping
                                // the same item objects and refreshing each from its payload.
                                List<APPAppointmentItem> mAppointmentCopy = new List<APPAppointmentItem>();
                                mAppointmentCopy.AddRange(mAppointments);
                                mAppointments.Clear();

                                foreach (var item in wRet.Payloads)
                                {
                                    // Payment results are matched by booking id rather than by
                                    // position; a payload with no matching result gets null.
                                    var correspondingPaymentResult = payRet.PostBookItemsResults.FirstOrDefault(x => x.expenseOrderItem != null &&
                                     x.expenseOrderItem.booking != null &&
                                     x.expenseOrderItem.booking.BookingID == item.Appointment.AppointmentId);

                                    var correspondingAppointment = mAppointmentCopy[wRet.Payloads.IndexOf(item)];
                                    correspondingAppointment.CopyFromReturn(item.Appointment);
                                    mAppointments.Add(correspondingAppointment);

                                    bool shouldMapExpenseOrderItem = false;
                                    // Three cases: a result with an expense order item is stored
                                    // as it is and is an error only when unsuccessful; a result
                                    // without one is always an error and is wrapped; no result at
                                    // all is wrapped with no error entry. Each wrapped result
                                    // carries the "could not complete" line.
                                    if (correspondingPaymentResult != null && correspondingPaymentResult.expenseOrderItem != null)
                                    {
                                        shouldMapExpenseOrderItem = true;
                                        if (!correspondingPaymentResult.Success)
                                        {
                                            // The no-charge message gets the "could not complete"
                                            // line appended on a new line; other messages are kept
                                            // as they are.
                                            paymentErrors.Add(item.Appointment.AppointmentId, correspondingPaymentResult.Message == Messages.stripe_NoCharge ? correspondingPaymentResult.Message + "\n" + Messages.stripe_couldNotComplete : correspondingPaymentResult.Message);
                                        }
                                    }
                                    else
                                    {
                                        if (correspondingPaymentResult != null)
                                        {
                                            paymentErrors.Add(item.Appointment.AppointmentId, correspondingPaymentResult.Message == Messages.stripe_NoCharge ? correspondingPaymentResult.Message + "\n" + Messages.stripe_couldNotComplete : correspondingPaymentResult.Message);
                                        }

                                        // This runs when there is no expense order item, or no
                                        // payment result at all; the latter keeps only the "could
                                        // not complete" line.
                                        BasicResponseItem dummyResponse = new BasicResponseItem()
                                        {
                                            Status = correspondingPaymentResult?.Status,
                                            Message = correspondingPaymentResult?.Message + "\n" + Messages.stripe_couldNotComplete,
                                            actionPerformed = correspondingPaymentResult?.actionPerformed,
                                            redirectUrl = correspondingPaymentResult?.redirectUrl
                                        };


                                        correspondingAppointment.mLatestPaymentResult = dummyResponse;
                                    }

                                    if (shouldMapExpenseOrderItem)
                                    {
                                        correspondingAppointment.mLatestPaymentResult = correspondingPaymentResult;
                                    }
                                }
                            }

                        }
                    }

                    //Add Coupon 
                    if (mAppliedCouponId != null)
                    {
                        // The claim row is read by the stored coupon id, created for the current
                        // company with use count 0 when missing, raised by one, saved, and the new
                        // count is then sent with RedeemCoupon.
                        IATCouponClaim couponClaimSvc = await IATCouponClaim.NewService();
                        // The coupon is taken from the first appointment that still has a
                        // discount, and is null when the server removed them all.
                        BICoupon buffCoupon = mAppointments.FirstOrDefault(x => x.PricingDetails != null && x.PricingDetails.AppliedDiscount != null)?.PricingDetails.AppliedDiscount.ToBICoupon();

                        var existingCoupon = await couponClaimSvc.GetByPrimaryKey((long)mAppliedCouponId);
                        // The saved claim is counted on; a new one starts from 0.
                        CouponClaim orig = existingCoupon ?? new CouponClaim();
                        if (existingCoupon == null)
                        {
                            orig.CouponId = (int)mAppliedCouponId;
                            orig.UseCount = 0;
                            orig.CompanyId = BookItApp.CurrentCompany.CompanyId;
                        }
                        orig.LastUseTime = DateTime.UtcNow;
                        // A stored claim with a null use count restarts at 1. For example a stored
                        // count of 2 becomes 3 and RedeemCoupon is sent 3, while a new claim goes
                        // from 0 to 1.
                        orig.UseCount = orig.UseCount != null ? (orig.UseCount + 1) : 1;
                        if (existingCoupon != null)
                        {
                            couponClaimSvc.ApplyEdits(orig);
                        }
                        else
                        {
                            couponClaimSvc.ApplyInserts(orig);
                        }
                        await couponClaimSvc.SaveChanges();
                        WebHandler.Instance.RedeemCoupon((long)mAppliedCouponId, (int)orig.UseCount);
                    }
                    else if (AWController != null && mPricingAdapter.mPromoCodeApplied != null && mPricingAdapter.mPromoCodeApplied.Trim().Length > 0)
                    {
                        // With a promo code but no stored coupon id, each appointment that kept a
                        // discount has the claim for its own coupon id counted. Each pass saves
                        // before the next one looks its claim up, so two appointments with the
                        // same coupon raise its count twice.
                        IATCouponClaim couponClaimSvc = await IATCouponClaim.NewService();
                        for (int i = 0; i < mAppointments.Count; i++)
                        {
                            if (mAppointments[i].PricingDetails != null && mAppointments[i].PricingDetails.AppliedDiscount != null)
                            {
                                BICoupon buffCoupon = mAppointments[i].PricingDetails.AppliedDiscount.ToBICoupon();

                                var existingCoupon = await couponClaimSvc.GetByPrimaryKey((long)buffCoupon.CouponId);
                                CouponClaim orig = existingCoupon ?? new CouponClaim();
                                if (existingCoupon == null)
                                {
                                    orig.CouponId = (int)(buffCoupon.CouponId);
                                    orig.UseCount = 0;
                                    orig.CompanyId = BookItApp.CurrentCompany.CompanyId;
                                }
                                orig.LastUseTime = DateTime.UtcNow;
                                orig.UseCount = orig.UseCount != null ? (orig.UseCount + 1) : 1;
                                if (existingCoupon != null)
                                {
                                    couponClaimSvc.ApplyEdits(orig);
                                }
                                else
                                {
                                    couponClaimSvc.ApplyInserts(orig);
                                }
                                await couponClaimSvc.SaveChanges();
                                WebHandler.Instance.RedeemCoupon((long)buffCoupon.CouponId, (int)orig.UseCount);
                            }

                        }
                    }
                }
                // When photos exist, results are shown only after the upload queue finishes,
                // through its callback.
                if (wRet != null && wRet.Success && mAppointments.Any(x => x.SpecialRequestPhotos.Count > 0))
                {
                    // QueueUpload runs this callback on the UI thread once every photo has been
                    // tried; ContinueBookingResults then posts its own UI work.
                    await QueueUpload(() => ContinueBookingResults(pPaymentRequired, bookingErrors, paymentErrors));
                }
                else
                {
                    mActivity.RunOnUiThread(() => ContinueBookingResults(pPaymentRequired, bookingErrors, paymentErrors));
                }
            });
        }

        /// <summary>
        /// Builds a new item from the server's appointment and keeps the local photos, copied into
        /// a new list, and the local add-ons, as the same list or an empty one when null. When the
        /// returned appointment has quote items, only the first is applied.
        /// </summary>
        public APPAppointmentItem CopyFromReturn(APPAppointmentItem pLocal, TelleLio.Models.Models.BIAppointment pReturned)
        {
            APPAppointmentItem temp = new APPAppointmentItem();
            List<byte[]> specialReqPics = pLocal.SpecialRequestPhotos.ToList();
            List<BIAddOn> localAddons = new List<BIAddOn>();
            if (pLocal.AvailableAddOns != null)
            {
                localAddons = pLocal.AvailableAddOns;
            }
            temp = new APPAppointmentItem(pReturned);
            if (pReturned.Quote != null &&
                    pReturned.Quote.Items.Count > 0)
            {
                temp.ApplyQuoteItem(pReturned.Quote.Items.First());
            }
            temp.SpecialRequestPhotos = specialReqPics;
            temp.AvailableAddOns = localAddons;
            return temp;
        }

        /// <summary>
        /// The shown progress is bytesUploaded / mTotalBytesToStream plus mCompletedUploadProgress,
        /// and it only moves forward. When a new file restarts bytesUploaded and the sum drops
        /// below the shown value, that value becomes the new base. With 1000 total bytes, 500 sent
        /// shows 0.5; the next file reporting 100 gives 0.6 &gt; 0.5, so 0.6 is shown and later
        /// reports keep adding on top of mCompletedUploadProgress until a sum falls back below the
        /// shown value.
        /// </summary>
        public void UploadProgress(long bytesUploaded, long totalBytes)
        {
            double individualProgressPercent = bytesUploaded / (1.0 * mTotalBytesToStream);
            individualProgressPercent += mCompletedUploadProgress;
            if (individualProgressPercent > mCurrentUploadProgress)
            {
                mCurrentUploadProgress += (individualProgressPercent - mCurrentUploadProgress);
            }
            else
            {
                mCompletedUploadProgress = mCurrentUploadProgress;
            }

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            mActivity.RunOnUiThread(() =>
            {
                // The fraction is scaled to 0–100 and truncated, so 0.734 shows as 73.
                AWController.mProgressView.SetProgress((int)(mCurrentUploadProgress * 100), true);
                tcs.TrySetResult(true);
            }
            );
            // The upload callback waits here until the UI has taken the new value.
            tcs.Task.Wait();
        }

        /// <summary>
        /// Resets the progress counters, shows the progress bar, uploads each appointment's request
        /// photos one at a time to that appointment's id, then hides the bar and calls pCallback on
        /// the UI thread. A failed upload does not stop the loop.
        /// </summary>
        public async Task QueueUpload(Action pCallback)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            mCurrentUploadProgress = 0;
            mCompletedUploadProgress = 0;

            AWController.RunOnUiThread(() =>
            {
                AWController.ShowProgressBar();
                AWController.mProgressView.ShowProgress(Labels.appt_preparingToBook);
                tcs.TrySetResult(true);

            });
            tcs.Task.Wait();

            int uploadSuccessCount = 0;
            int actualUploadAttempt = 0;

            mActivity.RunOnUiThread(() =>
            {
                AWController.mProgressView.ShowProgress(Labels.common_uploadPhotos);
                tcs.TrySetResult(true);
            });
            tcs.Task.Wait();
            foreach (var item in mAppointments)
            {
                foreach (byte[] img in item.SpecialRequestPhotos)
                {
                    actualUploadAttempt++;
                    // A null entry is skipped but still counted as an attempt.
                    if (img == null)
                    {
                        continue;
                    }
                    // The file name is built from the current DateTime ticks, and every photo is
                    // sent as PNG.
                    string filename = ("Lannenix_Appointment_" + string.Format("{0}.png", DateTime.Now.Ticks));
                    string mimeType = ("image/png");

                    // this goes in as the WebServiceUploadCallbacks object, whose UploadProgress
                    // moves the progress bar.
                    var wRet = await WebHandler.Instance.UploadPhotoFor(BookItApp.Auth, this, filename, mimeType, img, item.AppointmentId, null);
                    if (wRet.Success)
                    {
                        uploadSuccessCount++;
                    }
                }
            }

            mActivity.RunOnUiThread(() =>
            {
                AWController.mProgressView.FinishProgress();
                AWController.RemoveProgressBar();
                pCallback();
                tcs.TrySetResult(true);
            });
            tcs.Task.Wait();
        }

        /// <summary>
        /// When any appointment needs confirmation the message says the request was submitted,
        /// otherwise that the booking is confirmed. The result screen opens, this activity
        /// finishes, and held notifications are released.
        /// </summary>
        void ShowSuccessBookScreen()
        {
            string msg = "";
            if (mAppointments.Any(x => x.IsConfirmationRequired))
            {
                msg = Messages.appt_request_submitSuccess;
            }
            else
            {
                msg = Messages.appt_confirmed_bookSuccess;
            }
            ResultActivity.OpenActivity(mActivity, Labels.common_thankYou, msg);
            mActivity.Finish();
            BookItApp.ShouldHoldNotications = false;
        }

        /// <summary>
        /// Booking errors come first: when any booking failed, booking and payment messages are
        /// joined into one alert and nothing is cancelled. Only when every booking succeeded do
        /// payment errors lead to cancelling the unpaid appointments. With no errors, form pages
        /// submit themselves when there are any, otherwise the success screen opens. The spinner on
        /// the button that started the booking is stopped in every case.
        /// </summary>
        void ContinueBookingResults(bool pPaymentRequired, Dictionary<long, string> bookingErrors, Dictionary<long, string> paymentErrors)
        {
            mActivity.RunOnUiThread(() =>
            {
                if (bookingErrors.Count == 0 && paymentErrors.Count == 0)
                {
                    if (AWController?.mFormPageInstances != null && AWController.mFormPageInstances.Count > 0)
                    {
                        //if it has custom queue its form to save at the right time
                        MauiPageFragment currentPageFragment;
                        foreach (FormExtPageCS form in AWController.mFormPageInstances)
                        {
                            if (form != null)
                            {
                                // A form page is matched to its fragment by the form's Index and
                                // the fragment's Id.
                                currentPageFragment = mFragmentList.FirstOrDefault(x => x.Id == form.Index);
                                (currentPageFragment.MauiPageView._handler as CustomControls.Android.FormExtViewHandler).SubmitForm();
                            }
                        }
                    }
                    else
                    {
                        ShowSuccessBookScreen();
                    }
                }
                else if (bookingErrors.Count > 0)
                {
                    List<string> errorMessages = bookingErrors.Select(x => x.Value).ToList();
                    List<string> paymentErrorMessages = paymentErrors.Select(x => x.Value).ToList();
                    errorMessages.AddRange(paymentErrorMessages);
                    // Each error becomes its own line, booking errors first and payment errors
                    // after.
                    string mergedBookingErrorMessage = string.Join("\n", errorMessages.ToArray());

                    // For PayPal, Messages.appt_bookFailed_noChargeInfo is added after a blank
                    // line.
                    if (mPaymentSelected?.Type == 2)
                    {
                        mergedBookingErrorMessage += System.Environment.NewLine;
                        mergedBookingErrorMessage += System.Environment.NewLine;
                        mergedBookingErrorMessage += Messages.appt_bookFailed_noChargeInfo;
                    }

                    mActivity.Alert(Labels.appt_unableToBook, mergedBookingErrorMessage, () =>
                    {
                    });
                }
                else if (paymentErrors.Count > 0)
                {
                    // Only appointments whose id has a payment error are passed on.
                    TryCancelBecauseOfNonPayment(mAppointments.Where(x => paymentErrors.Keys.Contains(x.AppointmentId)).ToList());
                }



                if (pPaymentRequired)
                {
                    mBookAndPayBtn.HideLoading();
                }
                else
                {
                    mBookBtn.HideLoading();
                }
            }
            );

        }

        /// <summary>
        /// With a controller but no current quote it stops with an alert. On a pool thread it asks
        /// the server for a PayPal payment: a cancel payment for the first pending appointment, a
        /// quote-based one when there is a controller, or one for the first pending appointment
        /// otherwise. Both non-cancel requests take the deposit flag from mAppointments[0]. On
        /// success the returned AuthUrl opens in a web view page; on failure the server message or
        /// a connection error is shown.
        /// </summary>
        public void PayByPayPal(bool pIsForCancel = false)
        {
            if (AWController != null && AWController.mCurrentQuote == null)
            {
                AWController.Alert(Labels.appt_quoteISNull, Messages.appt_quoteIsNull_Instruction, null);
                return;
            }

            PayPalApiClient client = new PayPalApiClient();
            ProgressDialog progress = new ProgressDialog(mActivity);
            progress = StaticHelper.GetLoadingDialog(mActivity);

            ThreadPool.QueueUserWorkItem(async delegate
            {
                BIPayPalReturn ret = new BIPayPalReturn();

                // A missing or empty pending list falls back to mAppointments, so the payment
                // covers the screen's appointments when nothing was set aside.
                if (mAppointmentsPendingPaypalPayments == null)
                {
                    mAppointmentsPendingPaypalPayments = mAppointments;

                }
                else if (mAppointmentsPendingPaypalPayments.Count == 0)
                {
                    mAppointmentsPendingPaypalPayments = mAppointments;
                }

                if (pIsForCancel)
                {
                    ret = await WebHandler.Instance.PPCreateCancelPayment(BookItApp.Auth, mAppointmentsPendingPaypalPayments.First().AppointmentId);
                    client.Sender = mBtnCancel;
                }
                else if (AWController != null)
                {
                    ret = await WebHandler.Instance.PPCreatePaymentWithQuote(BookItApp.Auth, AWController.mCurrentQuote.QuoteId,
                                                                                                        mAppointmentsPendingPaypalPayments.First().QuoteItemId,
                                                                                                        IsDepositBeingPaid(mAppointments[0]));
                }
                else
                {
                    ret = await WebHandler.Instance.PPCreatePayment(BookItApp.Auth, mAppointmentsPendingPaypalPayments.First().AppointmentId,
                                                                                                        IsDepositBeingPaid(mAppointments[0]));
                }
                mActivity.RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                        if (ret != null)
                        {
                            if (ret.Success)
                            {
                                MauiPageFragment frag;


                                PayPalWebView ppView = new PayPalWebView(ret.AuthUrl);
                                frag = new MauiPageFragment(ppView, 0);
                                client.ParentController = mActivity;
                                // This fragment receives the outcome through
                                // IPayPalResultDelegate.
                                client.ResultDelegate = this;

                                AndroidX.Fragment.App.FragmentTransaction transaction = ((AppCompatActivity)mActivity).SupportFragmentManager.BeginTransaction();

                                // With a controller the page replaces the wizard's pager
                                // container, otherwise it goes into a fixed container id. Either
                                // way it is added to the back stack, so Back returns to this
                                // screen.
                                if (AWController != null)
                                {
                                    transaction.Replace(Resource.Id.framePagerContainer, frag, "Paypal");
                                    transaction.AddToBackStack("paypalFragment");
                                    transaction.Commit();
                                }
                                else
                                {
                                    transaction.Replace(2131296587, frag, "Paypal");
                                    transaction.AddToBackStack("paypalFragment");
                                    transaction.Commit();
                                }
                            }
                            else
                            {
                                mActivity.Alert(Labels.common_error, ret.Message, null);
                            }

                        }
                        else
                        {
                            mActivity.Alert(Labels.common_error, Messages.paypal_couldNotConnect, null);
                        }
                    }
                    );

            });
        }

        /// <summary>
        /// Opens the payment methods screen in selection mode; request code 3 tells its result
        /// apart from the wizard's code 1.
        /// </summary>
        public void ChoosePaymentCard()
        {
            Intent intent = new Intent(mActivity, typeof(PaymentMethodsActivity));
            intent.PutExtra("isForSelection", true);
            StartActivityForResult(intent, 3);
        }

        /// <summary>
        /// Opens the wizard in state 2 with the first appointment's service, location, mobile
        /// details and date, plus every appointment's service id, sent as JSON; request code 1
        /// marks its result.
        /// </summary>
        private void AddServiceInit(object sender, EventArgs e)
        {
            var firstAppt = mAppointments.First();
            AddAppointmentServiceDelegate del = new AddAppointmentServiceDelegate()
            {
                OriginalRequestServiceId = firstAppt.ServiceId,
                OriginalRequestStoreLocation = firstAppt.StoreLocation,
                OriginalRequestIsMobile = firstAppt.IsMobile,
                OriginalRequestMobileAddress = firstAppt.MobileAddress,
                OriginalRequestAppointmentDate = firstAppt.AppointmentDate,
                AllRequestServiceIds = mAppointments.Select(x => x.ServiceId).ToList()
            };





            Intent intent = new Intent(mActivity, typeof(WizardActivity));
            intent.PutExtra("state", 2);

            intent.PutExtra("multiServiceDelegate", JsonConvert.SerializeObject(del));
            StartActivityForResult(intent, 1);
        }

        /// <summary>
        /// Joins the message of each appointment whose policy must be agreed, each followed by a
        /// blank line and headed by its service name when there are several appointments; Trim
        /// drops the final blank lines. Two appointments give "A\nmsgA\n\nB\nmsgB". Agree ticks the
        /// checkbox and reevaluates the buttons, and close changes nothing.
        /// </summary>
        private void ViewCancellationPolicy(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in mAppointments.Where(x => x.CancellationOptions != null && x.CancellationOptions.CancellationToBeAgreed))
            {
                if (mAppointments.Count > 1)
                {
                    sb.Append(item.ServiceName + "\n");
                }
                sb.Append(item.CancellationOptions.CancellationMessage + "\n" + "\n");
            }
            mActivity.Alert(Labels.appt_cancellationPolicy_title, sb.ToString().Trim(), Labels.common_agree, Labels.common_close, () =>
            {
                mCBAgreeToPolicy.Checked = true;
                CheckEnableBookButton();
            }, () =>
            {

            });
        }

        /// <summary>
        /// Chooses which of Book and Book-and-pay are shown and how they read. A total of 0 shows
        /// only Book. Any appointment requiring payment shows only Book-and-pay, worded for a
        /// deposit when one is needed unless every appointment comes from a package. Otherwise Book
        /// is shown, and Book-and-pay too unless confirmation is required, the company has no
        /// pre-pay or a price is hidden. Company payments being off always hides Book-and-pay.
        /// </summary>
        private void ToggleBookButtons()
        {
            if (mAppointments.Any(x => x.IsConfirmationRequired))
            {
                mBookBtn.Text = Labels.appt_submitRequest;
                mBookAndPayBtn.Text = Labels.appt_submitAndPay;
            }
            // The no-charge check comes first, so a zero total hides Book-and-pay even when an
            // appointment would otherwise require payment.
            if (mPricingAdapter.GetTotal() == 0)//no charge
            {
                mBookAndPayBtn.Visibility = ViewStates.Gone;
                mBookBtn.Visibility = ViewStates.Visible;
            }
            else if (mAppointments.Any(x => x.IsPaymentRequiredOverride(x.PricingDetails.Price, x.PricingDetails.Deposit)))
            {
                mBookBtn.Visibility = ViewStates.Gone;
                mBookAndPayBtn.Visibility = ViewStates.Visible;

                if (mAppointments.Any(x => x.IsDepositRequired))
                {

                    if (mAppointments.Any(x => x.IsConfirmationRequired))
                    {
                        mBookAndPayBtn.Text = Labels.appt_submitAndPay_deposit;

                        if (mAppointments.All(x => x.PackagePurchaseId != null))
                        {//packaage
                            mBookAndPayBtn.Text = Labels.appt_submitAndPay;
                        }



                    }
                    else
                    {

                        mBookAndPayBtn.Text = Labels.appt_bookAndpay_deposit;
                        if (mAppointments.All(x => x.PackagePurchaseId != null))
                        {//packaage
                            mBookAndPayBtn.Text = Labels.appt_bookAndpay;
                        }

                    }
                }
            }
            else
            {
                if (mAppointments.Any(x => x.IsConfirmationRequired))
                {
                    mBookBtn.Visibility = ViewStates.Visible;
                    mBookAndPayBtn.Visibility = ViewStates.Gone;
                }
                else
                {
                    mBookBtn.Visibility = ViewStates.Visible;
                    mBookAndPayBtn.Visibility = ViewStates.Visible;
                }




                if (BookItApp.CurrentCompany.NoPrePay || mAppointments.Any(x => x.PricingDetails.HidePrice))
                {
                    mBookAndPayBtn.Visibility = ViewStates.Gone;
                }
            }

            if (!BookItApp.CurrentCompany.IsPaymentEnabled)
            {
                mBookAndPayBtn.Visibility = ViewStates.Gone;
            }

            // The primary flag follows the final visibility, so Book is primary whenever
            // Book-and-pay is hidden.
            if (mBookAndPayBtn.Visibility == ViewStates.Gone)
            {
                mBookAndPayBtn.IsPrimary = false;
                mBookBtn.IsPrimary = true;
            }
            else
            {
                mBookAndPayBtn.IsPrimary = true;
                mBookBtn.IsPrimary = false;
            }



            CheckEnableBookButton();
        }

        /// <summary>
        /// Book-and-pay is enabled when any appointment requires payment only if company payments
        /// are on, a method is selected, and cards are enabled with stored methods or PayPal is
        /// enabled; without a payment requirement it needs just a selected method. Book is enabled
        /// unless IsPaymentMethodRequired is true and nothing is selected. An unticked policy
        /// checkbox that must be agreed, or invalid quote forms, disables both.
        /// </summary>
        private void CheckEnableBookButton()
        {
            bool isPaymentMethodValid = true;

            if (mAppointments.Any(x => x.IsPaymentRequiredOverride(x.PricingDetails.Price, x.PricingDetails.Deposit)))
            {
                if (BookItApp.CurrentCompany.IsPaymentEnabled)
                {
                    if (BookItApp.CurrentCompany.IsCardPaymentEnabled && mUserPaymentMethods.Count > 0)
                    {
                        if (mPaymentSelected != null)
                        {
                            isPaymentMethodValid = true;
                        }
                        else
                        {
                            isPaymentMethodValid = false;
                        }
                    }
                    else if (BookItApp.CurrentCompany.IsPayPalEnabled)
                    {
                        if (mPaymentSelected != null)
                        {
                            isPaymentMethodValid = true;
                        }
                        else
                        {
                            isPaymentMethodValid = false;
                        }
                    }
                    else
                    {
                        isPaymentMethodValid = false;
                    }
                }
                else
                {
                    isPaymentMethodValid = false;
                }
            }
            else
            {
                if (mPaymentSelected == null)
                {
                    isPaymentMethodValid = false;
                }
                else
                {
                    isPaymentMethodValid = true;
                }
            }

            // Reads as "no method required, or one is selected".
            bool isBookButtonValid = (!IsPaymentMethodRequired()) || (IsPaymentMethodRequired() && mPaymentSelected != null);

            List<APPAppointmentItem> appointmentsWithPolicy = mAppointments.Where(x => x.CancellationOptions != null).ToList();
            
            if (appointmentsWithPolicy.Count > 0)
            {
                if (appointmentsWithPolicy.Any(x => x.CancellationOptions.CancellationToBeAgreed))
                {
                    if (!mCBAgreeToPolicy.Checked)
                    {
                        isPaymentMethodValid = false;
                        isBookButtonValid = false;
                    }
                }
            }

            if (AWController != null && AWController.mQuoteForms != null)
            {
                if (AWController.CheckIfFormsValid() == false)
                {
                    isPaymentMethodValid = false;
                    isBookButtonValid = false;
                }
            }

            if (isPaymentMethodValid)
            {
                mBookAndPayBtn.EnableButton();
            }
            else
            {
                mBookAndPayBtn.DisableButton();
            }

            if (isBookButtonValid)
            {
                mBookBtn.EnableButton();
            }
            else
            {
                mBookBtn.DisableButton();
            }
        }


        /// <summary>
        /// The page redraws and reloads its data only when mShouldRefreshOnResume is set.
        /// DownloadNeededData is started without being awaited, and the flag is cleared at once so
        /// later resumes skip this.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (mShouldRefreshOnResume)
            {
                RefreshPage();
                DownloadNeededData();

                mShouldRefreshOnResume = false;
            }
        }

        public override void OnResumeFragment()
        {
            base.OnResumeFragment();
        }
    }
}
