/*
 * Wraps remote service operations as async methods on the shared web handler: class waiting lists,
 * admin class completion and cancellation, packages, loyalty tiers, stored customer payment
 * methods and PayPal payment creation. Every method follows the same sequence. It builds or fills
 * a request with the company, app, user name, password and device language from the LocalAuth,
 * wraps it as { request = ... } and serializes it with the shared mMicrosoftDateFormatSettings. It
 * then sends it through mWebService.MakeRequest under an operation name and parses the response
 * text into the typed return. A parse failure is logged, and the caller gets the freshly built
 * empty return object instead of an exception.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using Newtonsoft.Json;
using SharedCore.AuthServices;
using SharedCore.Helper;
using TelleLio.Models.Enums;

#endregion

namespace SharedCore.WebServices
{
    /// <summary>
    /// Service Calls Layer
    /// </summary>
    public partial class WebHandler
    {
        #region Class/Enroll
        #region Waiting List

        /// <summary>
        /// Joins the waiting list.
        /// </summary>
        /// <param name="pAuth">The authentication.</param>
        /// <param name="pClassScheduleMasterId">The class schedule master identifier.</param>
        /// <param name="pClassId">The class identifier.</param>
        /// <returns>Return Data</returns>
        public async Task<BIClassReturn> JoinWaitingList(LocalAuth pAuth, long pClassScheduleMasterId, long pClassId)
        {
            // Starts as an empty return, so a response that fails to parse still gives the caller
            // a non-null object. Only the deserialization below is guarded, so an exception thrown
            // by MakeRequest itself reaches the caller.
            BIClassReturn ret = new BIClassReturn();
            // The class is identified by its schedule master id and class id. The customer is
            // always the signed-in user from pAuth.UserId, never a parameter.
            var apiRequest = new ClassWaitingListRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                CustomerId = pAuth.UserId,
                ClassId = pClassId,
                ClassScheduleMasterId = pClassScheduleMasterId
            };
            // The anonymous wrapper makes the JSON body an object with a single request member
            // holding the fields above, rather than the bare request. Dates are written according
            // to mMicrosoftDateFormatSettings.
            var jsonObj = JsonConvert.SerializeObject(new { request = apiRequest }, mMicrosoftDateFormatSettings);
            // The string names the remote operation, and the generic argument names the expected
            // return type. pAuth is passed again here, alongside the credentials already copied
            // into the body.
            var resp = await mWebService.MakeRequest<BIClassReturn>("JoinWaitingList", jsonObj, pAuth, true);

            try
            {
                // Replaces the empty default with the parsed result. If the text cannot be read as
                // this type, the catch leaves the default in place.
                ret = JsonConvert.DeserializeObject<BIClassReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("LeaveWaitingList Failed", ex);
            }
            // Because parse failures are swallowed, callers get either the parsed return or an
            // empty default and have to inspect its contents to tell the two apart.
            return ret;
        }




        #endregion

        #region Leave Waiting List


        /// <summary>
        /// Identifies the waiting list entry together with the class's staff member, location and
        /// start time. The overload below uses the schedule master id instead, and both post to the
        /// same LeaveWaitingList operation.
        /// </summary>
        public async Task<BIClassReturn> LeaveWaitingList(LocalAuth pAuth, long pWaitinglistId, long pClassId, long pStaffId, long pLocationId, DateTime pStartTime)
        {
            BIClassReturn ret = new BIClassReturn();
            // pStaffId travels as EmployeeId and pStartTime as ClassDateTime. The time is written
            // with the shared date settings when the request is serialized.
            ClassWaitingListRequest request = new ClassWaitingListRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                CustomerId = pAuth.UserId,
                ClassId = pClassId,
                WaitListId = pWaitinglistId,
                EmployeeId = pStaffId,
                LocationId = pLocationId,
                ClassDateTime = pStartTime
            };
            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            // Same operation name as the schedule-based overload below, so only the filled fields
            // in the body distinguish the two calls.
            var resp = await mWebService.MakeRequest<BIClassReturn>("LeaveWaitingList", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIClassReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("LeaveWaitingList Failed", ex);
            }
            return ret;
        }


        /// <summary>
        /// Schedule-based overload: ClassScheduleMasterId is sent, while EmployeeId, LocationId and
        /// ClassDateTime are not set and keep whatever defaults ClassWaitingListRequest gives them.
        /// </summary>
        public async Task<BIClassReturn> LeaveWaitingList(LocalAuth pAuth, long pWaitinglistId, long pClassScheduleMasterId, long pClassId)
        {
            BIClassReturn ret = new BIClassReturn();
            ClassWaitingListRequest request = new ClassWaitingListRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                CustomerId = pAuth.UserId,
                ClassId = pClassId,
                WaitListId = pWaitinglistId,
                ClassScheduleMasterId = pClassScheduleMasterId
            };
            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            // Sends the same operation as the staff and time overload, with a differently filled
            // ClassWaitingListRequest.
            var resp = await mWebService.MakeRequest<BIClassReturn>("LeaveWaitingList", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIClassReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("LeaveWaitingList Failed", ex);
            }
            return ret;
        }

        #endregion

        #region Cancel / Complete Class Managed Side

        /// <summary>
        /// Completes the class.
        /// </summary>
        /// <param name="pAuth">The authentication.</param>
        /// <param name="pRequest">The class update request.</param>
        /// <returns>
        /// Return Data
        /// </returns>
        public async Task<BIClassReturn> CompleteClassAdmin(LocalAuth pAuth, TelleLio.Models.RequestModels.Impl.ClassUpdateRequest pRequest)
        {
            // Unlike most methods here, the caller supplies the request object and this method
            // writes credentials and language into it. The caller's instance therefore stays
            // changed after the call returns.
            BIClassReturn ret = new BIClassReturn();
            // Credential fields are overwritten unconditionally, so any values the caller put in
            // them are replaced by those from pAuth.
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            // Language is read from the device on each call, so the request carries the device
            // language current at send time.
            pRequest.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();
            var jsonObj = JsonConvert.SerializeObject(new { request = pRequest }, mMicrosoftDateFormatSettings);
            // Whatever class fields the caller set on pRequest are sent as given; nothing here
            // checks or fills them.
            var resp = await mWebService.MakeRequest<BIClassReturn>("CompleteClassAdmin", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIClassReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("CompleteClassAdmin Failed", ex);
            }
            return ret;
        }


        /// <summary>
        /// Cancels the class.
        /// </summary>
        /// <param name="pAuth">The authentication.</param>
        /// <param name="pRequest">The class update request.</param>
        /// <returns>Return Data</returns>
        public async Task<BIClassReturn> CancelClassAdmin(LocalAuth pAuth, TelleLio.Models.RequestModels.Impl.ClassUpdateRequest pRequest)
        {
            // Same sequence as CompleteClassAdmin, sent to the CancelClassAdmin operation, and it
            // also writes credentials into the caller's request object.
            BIClassReturn ret = new BIClassReturn();
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();
            var jsonObj = JsonConvert.SerializeObject(new { request = pRequest }, mMicrosoftDateFormatSettings);
            // The completed and cancelled class calls share the request type and return type and
            // differ only in the operation name.
            var resp = await mWebService.MakeRequest<BIClassReturn>("CancelClassAdmin", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIClassReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("CancelClassAdmin Failed", ex);
            }
            return ret;
        }

        #endregion
        #endregion
        #region Package
        #region Get Packages


        /// <summary>
        /// Gets the packages.
        /// </summary>
        /// <param name="pAuth">The authentication.</param>
        /// <returns>Return Data</returns>
        public async Task<BIPackageReturn> GetPackages(LocalAuth pAuth)
        {
            // Only credentials and language are sent, with no customer id, so this listing request
            // is not narrowed to the signed-in user.
            BIPackageReturn ret = new BIPackageReturn();
            GetPackagesRequest request = new GetPackagesRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
            };
            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            // Package calls share BIPackageReturn, so single-package, list and purchase results
            // are all parsed into the same type.
            var resp = await mWebService.MakeRequest<BIPackageReturn>("GetPackages", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPackageReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetPackages Failed", ex);
            }
            return ret;
        }

        #endregion

        #region GetPackage


        /// <summary>
        /// Gets the package.
        /// </summary>
        /// <param name="pAuth">The authentication.</param>
        /// <param name="pPackageId">The package identifier.</param>
        /// <param name="pDiscountId">The discount identifier.</param>
        /// <returns></returns>
        public async Task<BIPackageReturn> GetPackage(LocalAuth pAuth, long pPackageId, long? pDiscountId = null, string sessionId = "")
        {
            // sessionId defaults to an empty string and is sent as SessionGuid exactly as given.
            // AttachForms is always true here, and CustomerId always comes from the signed-in
            // user.
            BIPackageReturn ret = new BIPackageReturn();
            GetPackageRequest request = new GetPackageRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                PackageId = pPackageId,
                SessionGuid = sessionId,
                AttachForms = true,
                CustomerId = pAuth.UserId
            };

            // DiscountId is set only when a discount is given; otherwise the request keeps its
            // type's default. For example, pDiscountId = 42 sends DiscountId 42, while null leaves
            // the field as constructed.
            if (pDiscountId != null)
            {
                request.DiscountId = (long)pDiscountId;
            }

            // Serialization happens after the optional discount is applied, so the JSON reflects
            // it.
            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            var resp = await mWebService.MakeRequest<BIPackageReturn>("GetPackage", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPackageReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetPackage Failed", ex);
            }
            return ret;
        }

        #endregion

        #region BuyPackage

        
        /// <summary>
        /// Buys the package.
        /// </summary>
        /// <param name="pAuth">The authentication.</param>
        /// <param name="pPackageId">The package identifier.</param>
        /// <param name="pLocationId">The location identifier.</param>
        /// <param name="pDiscountId">The discount identifier.</param>
        /// <param name="pStripeCardId">The stripe card identifier.</param>
        /// <param name="pPaypalPaymentId">The paypal payment identifier.</param>
        /// <param name="pPaypalPayerId">The paypal payer identifier.</param>
        /// <returns></returns>
        public async Task<BIPackageReturn> BuyPackage(LocalAuth pAuth, long pPackageId, long pLocationId, string sessionGuid, bool removeForms, long? pDiscountId = null, string pStripeCardId = "", string pPaypalPaymentId = "", string pPaypalPayerId = "")
        {
            // Payment details depend on which optional argument is filled. A Stripe card wins over
            // PayPal, and with neither filled the request carries no payment type or token set by
            // this method.
            BIPackageReturn ret = new BIPackageReturn();
            PurchasePackageRequest request = new PurchasePackageRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                PackageId = pPackageId,
                LocationId = pLocationId,
                SessionGuid = sessionGuid,
                RemoveForms = removeForms
            };

            if (pDiscountId != null)
            {
                request.DiscountId = (long)pDiscountId;
            }

            // Blank or whitespace-only strings count as absent. For example, a non-blank card id
            // plus PayPal ids takes the Stripe branch and ignores the PayPal ids, while a card id
            // of a single space plus a PayPal payment id takes the PayPal branch.
            if (!String.IsNullOrWhiteSpace(pStripeCardId))
            {
                // For Stripe, the card id is the only identifier sent: TransactionUid is set to an
                // empty string and the card id becomes PaymentToken.
                request.TransactionUid = "";
                request.PaymentToken = pStripeCardId;
                request.PaymentType = PaymentType.Stripe;
            }
            else if (!String.IsNullOrWhiteSpace(pPaypalPaymentId))
            {
                // For PayPal, the payer id becomes PaymentToken and the payment id becomes
                // TransactionUid. This branch only needs pPaypalPaymentId to be non-blank, so
                // pPaypalPayerId is sent as given, even when empty.
                request.PaymentToken = pPaypalPayerId;
                request.TransactionUid = pPaypalPaymentId;
                request.PaymentType = PaymentType.PayPal;
            }

            // Serialized after the payment branch, so the chosen type and tokens are part of the
            // body.
            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            var resp = await mWebService.MakeRequest<BIPackageReturn>("BuyPackage", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPackageReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("BuyPackage Failed", ex);
            }
            return ret;
        }

        #endregion
        #region Get My Packages


        /// <summary>
        /// Gets my packages.
        /// </summary>
        /// <param name="pAuth">The authentication.</param>
        /// <param name="pCustomerId">The customer identifier.</param>
        /// <returns>Return Data</returns>
        public async Task<BIPackageReturn> GetMyPackages(LocalAuth pAuth, long? pCustomerId = null)
        {
            // Unlike most calls here, the customer is not taken from pAuth. CustomerId is set only
            // when pCustomerId is passed, and with null the request type's default is sent.
            BIPackageReturn ret = new BIPackageReturn();
            GetPackagesRequest request = new GetPackagesRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage()
            };

            if (pCustomerId != null)
            {
                request.CustomerId = (long)pCustomerId;
            }

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            // Reuses GetPackagesRequest, the same request type as GetPackages, but a different
            // operation name.
            var resp = await mWebService.MakeRequest<BIPackageReturn>("GetMyPackages", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPackageReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetMyPackages Failed", ex);
            }
            return ret;
        }

        #endregion

        #region GetMyPackage

        /// <summary>
        /// Gets my package.
        /// </summary>
        /// <param name="pAuth">The authentication.</param>
        /// <param name="pPackageId">The package identifier.</param>
        /// <param name="pPackagePurchaseId">The package purchase identifier.</param>
        /// <returns>Return Data</returns>
        public async Task<BIPackageReturn> GetMyPackage(LocalAuth pAuth, long pPackageId, long pPackagePurchaseId)
        {
            // Fetches one purchased package by both package id and purchase id. No CustomerId and
            // no discount or session fields are set on this request.
            BIPackageReturn ret = new BIPackageReturn();
            GetPackageRequest request = new GetPackageRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                PackageId = pPackageId,
                PackagePurchaseId = pPackagePurchaseId
            };
            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            var resp = await mWebService.MakeRequest<BIPackageReturn>("GetMyPackage", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPackageReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetMyPackage Failed", ex);
            }
            return ret;
        }

        #endregion
        #region GetAvailablePackagesForSelection

        /// <summary>
        /// Nullable location, date and quantity are passed through unchanged, null included. The
        /// customer always comes from pAuth.UserId.
        /// </summary>
        public async Task<BIPackageReturn> GetAvailablePackagesForSelection(LocalAuth pAuth, long pServiceId, long? pLocationId, DateTime? pDate, int? pQty, List<BIAddOn> pAddOns = null)
        {
            BIPackageReturn ret = new BIPackageReturn();
            // AddOns starts as an empty list, so when no add-ons are given the request carries an
            // empty list rather than null.
            GetAvailablePackagesRequest request = new GetAvailablePackagesRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                CustomerId = pAuth.UserId,
                ServiceId = pServiceId,
                LocationId = pLocationId,
                RequestedDate = pDate,
                Qty = pQty,
                AddOns = new List<BIAddOn>()
            };

            // A supplied list replaces the empty one by reference, so the caller's own list
            // instance is what gets serialized.
            if (pAddOns != null)
            {
                request.AddOns = pAddOns;
            }

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            // RequestedDate, when present, is written with the shared date settings along with the
            // rest of the body.
            var resp = await mWebService.MakeRequest<BIPackageReturn>("GetAvailablePackagesForSelection", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPackageReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetAvailablePackagesForSelection Failed", ex);
            }
            return ret;
        }

        #endregion


        #endregion

        #region Auth
        #region Get Auth


        /// <summary>
        /// Gets the loyalty tiers.
        /// </summary>
        /// <param name="pAuth">The authentication.</param>
        /// <returns>Return Data</returns>
        public async Task<BILoyaltyTierReturn> GetLoyaltyTiers(LocalAuth pAuth)
        {
            // Loyalty tiers are requested with credentials and language only; no customer id is
            // sent.
            BILoyaltyTierReturn ret = new BILoyaltyTierReturn();
            GetLoyaltyTiersRequest request = new GetLoyaltyTiersRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage()
            };
            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            var resp = await mWebService.MakeRequest<BILoyaltyTierReturn>("GetLoyaltyTiers", jsonObj, pAuth, true);

            try
            {
                // A parse failure leaves an empty BILoyaltyTierReturn, in the same way as the
                // package and class calls.
                ret = JsonConvert.DeserializeObject<BILoyaltyTierReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetLoyaltyTiers Failed", ex);
            }
            return ret;
        }

        #endregion


        #endregion

        #region Customer

        /// <summary>
        /// Takes a request built by the caller and writes credentials and language into it before
        /// sending, as the admin class calls do. The result is parsed as BIUserReturn.
        /// </summary>
        public async Task<BIUserReturn> UpdateCustomerPaymentM(LocalAuth pAuth, UpdateCustomerPaymentMRequest pRequest)
        {
            BIUserReturn ret = new BIUserReturn();
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();

            var jsonObj = JsonConvert.SerializeObject(new { request = pRequest }, mMicrosoftDateFormatSettings);
            // Payment fields already on pRequest are sent as the caller set them; only credential
            // and language fields are touched here.
            var resp = await mWebService.MakeRequest<BIUserReturn>("UpdateCustomerPaymentM", jsonObj, pAuth, true);
            
            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("UpdateCustomerPaymentM Failed", ex);
            }
            return ret;
        }

        public async Task<BIUserReturn> GetCustomerPaymentM(LocalAuth pAuth)
        {
            // Reads stored payment methods. No customer or card id is set on the request, only
            // credentials and language.
            BIUserReturn ret = new BIUserReturn();
            GetCustomerPaymentMRequest request = new GetCustomerPaymentMRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage()
            };

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            var resp = await mWebService.MakeRequest<BIUserReturn>("GetCustomerPaymentM", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetCustomerPaymentM Failed", ex);
            }
            return ret;
        }

        public async Task<BIUserReturn> DeleteCustomerPaymentM(LocalAuth pAuth, string pCardId)
        {
            BIUserReturn ret = new BIUserReturn();
            // The card id to remove is sent in the CustomerSource field. An empty or null pCardId
            // is passed on without a check.
            DeleteCustomerPaymentMRequest request = new DeleteCustomerPaymentMRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                CustomerSource = pCardId
            };

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            var resp = await mWebService.MakeRequest<BIUserReturn>("DeleteCustomerPaymentM", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("DeleteCustomerPaymentM Failed", ex);
            }
            return ret;
        }

        #endregion

        #region PayPal


        /// <summary>
        /// Creates a PayPal payment for a quote item. It posts to the same PPCreatePayment
        /// operation as the appointment method below and differs only in carrying QuoteId and
        /// QuoteItemId instead of AppointmentId.
        /// </summary>
        public async Task<BIPayPalReturn> PPCreatePaymentWithQuote(LocalAuth pAuth, long pQuoteId, long pQuoteItemId, bool pIsDeposit)
        {
            BIPayPalReturn ret = new BIPayPalReturn();
            // IsDeposit is sent as given, so one call shape serves both deposit and non-deposit
            // quote payments.
            PurchaseAppointmentRequest request = new PurchaseAppointmentRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                IsDeposit = pIsDeposit,
                QuoteId = pQuoteId,
                QuoteItemId = pQuoteItemId
            };

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            // Because both PayPal appointment and quote payments use this operation name, the
            // filled ids in the body are the only difference between the two requests.
            var resp = await mWebService.MakeRequest<BIPayPalReturn>("PPCreatePayment", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPayPalReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PPCreatePayment Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Appointment variant: AppointmentId is set, and QuoteId and QuoteItemId are left at their
        /// defaults.
        /// </summary>
        public async Task<BIPayPalReturn> PPCreatePayment(LocalAuth pAuth, long pAppointmentId, bool pIsDeposit)
        {
            BIPayPalReturn ret = new BIPayPalReturn();
            PurchaseAppointmentRequest request = new PurchaseAppointmentRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                IsDeposit = pIsDeposit,
                AppointmentId = pAppointmentId
            };

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            var resp = await mWebService.MakeRequest<BIPayPalReturn>("PPCreatePayment", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPayPalReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PPCreatePayment Failed", ex);
            }
            return ret;
        }
        /// <summary>
        /// Sends only the package id. Location, discount, session and payment fields of
        /// PurchasePackageRequest are left unset here, unlike in BuyPackage.
        /// </summary>
        public async Task<BIPayPalReturn> PPCreatePaymentPkg(LocalAuth pAuth, long pPackageId)
        {
            BIPayPalReturn ret = new BIPayPalReturn();
            PurchasePackageRequest request = new PurchasePackageRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                PackageId = pPackageId
            };

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            // The parsed BIPayPalReturn is handed back as is; nothing in this method reads its
            // contents.
            var resp = await mWebService.MakeRequest<BIPayPalReturn>("PPCreatePaymentPkg", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPayPalReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PPCreatePaymentPkg Failed", ex);
            }
            return ret;
        }
        /// <summary>
        /// Sends only the post id in a PurchasePostRequest, against the PPCreatePaymentPost
        /// operation.
        /// </summary>
        public async Task<BIPayPalReturn> PPCreatePaymentPost(LocalAuth pAuth, long pPostId)
        {
            BIPayPalReturn ret = new BIPayPalReturn();
            PurchasePostRequest request = new PurchasePostRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                PostId = pPostId
            };

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            var resp = await mWebService.MakeRequest<BIPayPalReturn>("PPCreatePaymentPost", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPayPalReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PPCreatePaymentPost Failed", ex);
            }
            return ret;
        }
        /// <summary>
        /// Uses a PurchaseAppointmentRequest with just the appointment id, with no IsDeposit value
        /// set, against the PPCreateCancelPayment operation.
        /// </summary>
        public async Task<BIPayPalReturn> PPCreateCancelPayment(LocalAuth pAuth, long pAppointmentId)
        {
            BIPayPalReturn ret = new BIPayPalReturn();
            PurchaseAppointmentRequest request = new PurchaseAppointmentRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                AppointmentId = pAppointmentId
            };

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            var resp = await mWebService.MakeRequest<BIPayPalReturn>("PPCreateCancelPayment", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPayPalReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PPCreateCancelPayment Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// The tip is a decimal sent unchanged as GratuityAmount. No range check is made here, so
        /// zero or negative amounts reach the service as given.
        /// </summary>
        public async Task<BIPayPalReturn> PPCreateGratuityPayment(LocalAuth pAuth, long pApptId, decimal pTipAmt)
        {
            BIPayPalReturn ret = new BIPayPalReturn();
            AppointmentGratuityRequest request = new AppointmentGratuityRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage(),
                AppointmentId = pApptId,
                GratuityAmount = pTipAmt
            };

            var jsonObj = JsonConvert.SerializeObject(new { request = request }, mMicrosoftDateFormatSettings);
            // Like every PayPal call in this region, the result is parsed as BIPayPalReturn, and a
            // parse failure yields an empty instance after logging.
            var resp = await mWebService.MakeRequest<BIPayPalReturn>("PPCreateGratuityPayment", jsonObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIPayPalReturn>(resp);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PPCreateGratuityPayment Failed", ex);
            }
            return ret;
        }

        #endregion
        

    }
}
