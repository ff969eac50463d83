/*
 * Sends booking, payment and coupon calls to the service through one shared helper, PostBooking.
 * Each public call packs its arguments into an anonymous object. PostBooking turns that object
 * into JSON, adds the account fields from the given auth, wraps it under the method name plus
 * "Request", and posts it to the endpoint of the same name through mWebService. The reply is
 * parsed into the requested type, and any exception while sending or parsing is logged and gives
 * null. PayForAppointments and RedeemCoupon read the login from TelleLio.AndroidNS.BookItApp.Auth
 * instead of taking it as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.AuthServices;
using SharedCore.Domain;
using SharedCore.Helper;
using SharedCore.Helpers;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;

namespace SharedCore.WebServices
{
    /// <summary>
    /// Booking calls of the appointment screens. Each posts to the endpoint of its own name with the
    /// request wrapped in "&lt;Name&gt;Request", and returns null when the reply cannot be read.
    /// </summary>
    public partial class WebHandler
    {
        public async Task<BIUserInformationReturn> GetUserInformation(LocalAuth pAuth)
        {
            // The anonymous member takes the property's name, so the only booking field sent is
            // UserId, next to the account fields that PostBooking adds.
            return await PostBooking<BIUserInformationReturn>(pAuth, "GetUserInformation", new { pAuth.UserId });
        }

        public async Task<BIAppointmentReturn> UpdateFields(LocalAuth pAuth, AppointmentAPIRequest pRequest)
        {
            return await PostBooking<BIAppointmentReturn>(pAuth, "UpdateFields", pRequest);
        }

        public async Task<BIAppointmentReturn> ReserveAppointment(LocalAuth pAuth, TimeSpan pTimeFrom, TimeSpan pTimeTo, long pProviderId, long pServiceId, string pNotes, long pLocationId, long pClientId, long pQuoteItemId, long pAppointmentStatus, bool pIsRecurring, bool pIsPublic, long? pRoomId, long? pBlockId, long? pFormTemplateId, string pClassName, string pClassDescription)
        {
            // These property names become the JSON keys the service reads, so renaming one changes
            // the request.
            return await PostBooking<BIAppointmentReturn>(pAuth, "ReserveAppointment", new
            {
                TimeFrom = pTimeFrom, TimeTo = pTimeTo, ProviderId = pProviderId, ServiceId = pServiceId, Notes = pNotes,
                LocationId = pLocationId, ClientId = pClientId, QuoteItemId = pQuoteItemId, AppointmentStatus = pAppointmentStatus,
                IsRecurring = pIsRecurring, IsPublic = pIsPublic, RoomId = pRoomId, BlockId = pBlockId,
                FormTemplateId = pFormTemplateId, ClassName = pClassName, ClassDescription = pClassDescription
            });
        }

        public async Task<BIPaymentMethod> GetPaymentMethodForAppointment(LocalAuth pAuth, long pAppointmentId)
        {
            return await PostBooking<BIPaymentMethod>(pAuth, "GetPaymentMethodForAppointment", new { AppointmentId = pAppointmentId });
        }

        /// <summary>
        /// Books every appointment in one call; the reply holds one payload per appointment.
        /// </summary>
        public async Task<BIBookMultipleAppointmentsReturn> BookMultipleAppointments(LocalAuth pAuth, List<APPAppointmentItem> pAppointments, APPPaymentMethod pPayment, string pPaypalPayerId, string pPaypalPaymentId)
        {
            // Each appointment is cut down to the listed fields. Staff and StoreLocation send only
            // their ids, or null when the object is missing. With no pPayment, PaymentType is 0
            // and CardId is null. A null pAppointments throws in Select before PostBooking runs,
            // so that error is not caught.
            return await PostBooking<BIBookMultipleAppointmentsReturn>(pAuth, "BookMultipleAppointments", new
            {
                Appointments = pAppointments.Select(a => new
                {
                    a.AppointmentId, a.ServiceId, a.AppointmentDate, a.TimeFrom, a.TimeTo, a.ClientId, a.QuoteItemId,
                    a.CouponId, a.PackagePurchaseId, a.IsMobile, MobileAddress = a.MobileAddress?.ToBIAddress(), a.SpecialRequestMessage, StaffId = a.Staff?.EmployeeId,
                    LocationId = a.StoreLocation?.LocationId
                }).ToList(),
                PaymentType = pPayment?.Type ?? 0,
                CardId = pPayment?.CardId,
                PaypalPayerId = pPaypalPayerId,
                PaypalPaymentId = pPaypalPaymentId
            });
        }

        /// <summary>
        /// Pays for booked appointments with the saved card, for the signed-in account. Blocks until
        /// the reply arrives, since the booking screen calls it from its worker thread.
        /// </summary>
        public BIPayForAppointmentsReturn PayForAppointments(List<BIBookAppointmentPayload> pPayloads, string pCardId, Dictionary<long, List<CustomizedItem>> pCustomizedItems, List<CustomizedItemDisplay> pItemDisplays, List<FormValidationItem> pForms, string pPromoCode, long? pTryClaimPackage = null)
        {
            // The login is read on the calling thread before the work moves to the thread pool.
            var auth = TelleLio.AndroidNS.BookItApp.Auth;
            // The post starts inside Task.Run, so its continuations run on pool threads while this
            // thread waits on Result. The request object is built inside the lambda, so a null
            // pPayloads surfaces from Result as an AggregateException. FormUrls holds only
            // submitted forms, and is null when pForms is null.
            return Task.Run(() => PostBooking<BIPayForAppointmentsReturn>(auth, "PayForAppointments", new
            {
                AppointmentIds = pPayloads.Select(p => p.Appointment.AppointmentId).ToList(),
                CardId = pCardId,
                CustomizedItems = pCustomizedItems,
                ItemDisplays = pItemDisplays,
                FormUrls = pForms?.Where(f => f.IsSubmitted).Select(f => f.FormUrl).ToList(),
                PromoCode = pPromoCode,
                TryClaimPackageId = pTryClaimPackage
            })).Result;
        }

        /// <summary>
        /// Tells the server how many times the signed-in user has used the coupon; the reply is not read.
        /// </summary>
        public async void RedeemCoupon(long pCouponId, int pUseCount)
        {
            // The caller gets no task to wait on, so it cannot tell when the post finished or
            // whether it succeeded.
            await PostBooking<SvcReturn>(TelleLio.AndroidNS.BookItApp.Auth, "RedeemCoupon", new { CouponId = pCouponId, UseCount = pUseCount });
        }

        /// <summary>
        /// Adds the account fields every request carries to pFields and posts it.
        /// </summary>
        private async Task<T> PostBooking<T>(LocalAuth pAuth, string pMethod, object pFields) where T : class
        {
            // Building the object with the same settings as the final serialization keeps date
            // values in pFields in one format.
            var request = Newtonsoft.Json.Linq.JObject.FromObject(pFields, JsonSerializer.Create(mMicrosoftDateFormatSettings));
            // These keys are set after the conversion, so they overwrite any field of the same
            // name in pFields.
            request["CompanyId"] = pAuth.CompanyId;
            request["AppId"] = pAuth.AppId;
            request["UserName"] = pAuth.UserName;
            request["Password"] = pAuth.Password;
            request["Lang"] = LanguageHelper.GetDeviceLanguage();
            // For example, "RedeemCoupon" gives the body {"RedeemCouponRequest": {...}}.
            var input = new Newtonsoft.Json.Linq.JObject { [pMethod + "Request"] = request };
            try
            {
                // MakeRequest returns the raw reply text, which is parsed on the next line.
                var response = await mWebService.MakeRequest<T>(pMethod, JsonConvert.SerializeObject(input, mMicrosoftDateFormatSettings), pAuth);
                return JsonConvert.DeserializeObject<T>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg(pMethod + " Failed", ex);
                // Callers must check for null, because a failed send and an unreadable reply both
                // end here.
                return null;
            }
        }
    }
}
