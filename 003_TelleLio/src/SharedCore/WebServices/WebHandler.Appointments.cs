/*
 * Client-side wrappers for the appointment web service: availability lookup, slot blocking,
 * appointment queries, booking, payment and status changes. Each method follows the same path. It
 * stamps the company, app, user name, password and device language from the LocalAuth onto a
 * request object and wraps that object in a one-property envelope whose property name becomes the
 * JSON key. It then serializes the envelope with the shared mMicrosoftDateFormatSettings, sends it
 * through mWebService under an operation name, and parses the reply text into a return type. Parse
 * failures are logged through MasterLogger and the freshly created empty return object is returned
 * instead. Exceptions from the send step reach the caller in every method except
 * GetCachedAdminAppointments.
 */
using System;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels;
using TelleLio.Models.RequestModels.Impl;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SharedCore.AuthServices;
using SharedCore.Helper;
using SharedCore.Helpers;
using TelleLio.Models.Enums;

namespace SharedCore.WebServices
{
    public partial class WebHandler
    {
        /// <summary>
        /// Sends the caller's AvailabilityRequest to the "GetAvailabilityV2" operation and returns
        /// the reply parsed as a BIAppointmentReturn.
        /// </summary>
        public async Task<BIAppointmentReturn> GetAvailability(LocalAuth pAuth, AvailabilityRequest pRequest)
        {
            // This default object is what the caller gets when the reply cannot be parsed, so a
            // malformed body yields an empty result rather than an exception.
            var ret = new BIAppointmentReturn();

            // These assignments overwrite whatever the caller put in the credential and language
            // fields, and the caller's object still holds them after the method returns.
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            // The anonymous property name is serialized as the JSON key, giving a body shaped like
            // {"GetAvailabilityV2Request": {...}}, so renaming the property changes what the
            // service receives.
            var vInput = new
            {
                GetAvailabilityV2Request = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // This await sits outside the try below, so an exception thrown while sending
            // propagates to the caller instead of being logged here.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("GetAvailabilityV2", vJson, pAuth);

            try
            {
                // If the reply is the JSON literal null, ret becomes null rather than keeping the
                // default object.
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging under the text "GetService Failed", and
                // the default ret from above is returned.
                MasterLogger.LogMsg("GetService Failed",ex);
            }

            return ret;
        }

        /// <summary>
        /// Sends one BlockAvailabilityRequest to the "BlockSlot" operation. UnBlockSlot takes the
        /// same request type and envelope key and differs only in the operation name.
        /// </summary>
        public async Task<BIAppointmentReturn> BlockSlot(LocalAuth pAuth, BlockAvailabilityRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            // The singular key "BlockAvailabilityRequest" is shared with UnBlockSlot, while
            // BlockSlots uses the plural "BlockAvailabilitiesRequest".
            var vInput = new
            {
                BlockAvailabilityRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // As in every method here except GetCachedAdminAppointments, send failures are not
            // caught at this point.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("BlockSlot", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                // A reply that fails to parse is logged and the empty BIAppointmentReturn is
                // returned.
                MasterLogger.LogMsg("BlockSlot Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Multi-slot variant of BlockSlot that sends a BlockAvailabilitiesRequest to the
        /// "BlockSlots" operation.
        /// </summary>
        public async Task<BIAppointmentReturn> BlockSlots(LocalAuth pAuth, BlockAvailabilitiesRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            // The plural envelope key must match the plural request type that the "BlockSlots"
            // operation reads.
            var vInput = new
            {
                BlockAvailabilitiesRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("BlockSlots", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                // This log text is the same one BlockSlot and UnBlockSlot use, so the message
                // alone does not tell the three operations apart.
                MasterLogger.LogMsg("BlockSlot Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Uses the same request type as BlockSlot, so a request built for blocking can be passed
        /// here. Its credentials and language are stamped again before sending.
        /// </summary>
        public async Task<BIAppointmentReturn> UnBlockSlot(LocalAuth pAuth, BlockAvailabilityRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            var vInput = new
            {
                BlockAvailabilityRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // Only this operation name separates the call from BlockSlot. The body is built
            // identically.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("UnBlockSlot", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("BlockSlot Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Builds its own GetAppointmentRequest from the id, so unlike the methods that take a
        /// request object, nothing the caller owns is modified.
        /// </summary>
        public async Task<BIAppointmentReturn> GetAppointment(LocalAuth pAuth, long pAppointmentId)
        {
            var ret = new BIAppointmentReturn();

            // GetAppointmentPhotos and HasBalance build this same shape and key. Only the
            // operation name and, for HasBalance, the return type differ.
            var vRequest = new GetAppointmentRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = LanguageHelper.GetDeviceLanguage(),
                AppointmentId = pAppointmentId
            };

            var vInput = new
            {
                GetAppointmentRequest = vRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // Requests the single appointment identified by pAppointmentId from the
            // "GetAppointment" operation.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("GetAppointment", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetAppointment Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Fetches appointments for the authenticated user with no filters. The body carries only
        /// the credential and language values.
        /// </summary>
        public async Task<BIAppointmentReturn> GetAppointments(LocalAuth pAuth)
        {
            var ret = new BIAppointmentReturn();

            // The body is assembled as a JObject and passed to MakeRequest directly instead of
            // being serialized to a string. As a result, mMicrosoftDateFormatSettings is not
            // applied, and the body has no date fields for it to affect.
            var vRequest = new JObject();
            vRequest.Add("CompanyId", pAuth.CompanyId);
            vRequest.Add("AppId", pAuth.AppId);
            vRequest.Add("UserName", pAuth.UserName);
            vRequest.Add("Password", pAuth.Password);
            vRequest.Add("Lang", LanguageHelper.GetDeviceLanguage());

            var vInput = new JObject();
            // The envelope key is "GetAppointmentsRequest", added by hand because no anonymous
            // wrapper is used here.
            vInput.Add("GetAppointmentsRequest", vRequest);
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("GetAppointments", vInput, pAuth);
            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetAppointments Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Admin query in which each filter parameter is optional. Null means the filter is not set
        /// on the request at all.
        /// </summary>
        public async Task<BIAppointmentReturn> GetAdminAppointments(LocalAuth pAuth, DateTime? pStartDate = null, long? pNumberOfDays = null, long? pEmployeeId = null, long? pLocationId = null)
        {
            var ret = new BIAppointmentReturn();

            var vRequest = new GetAppointmentsRequest();
            vRequest.CompanyId = pAuth.CompanyId;
            vRequest.AppId = pAuth.AppId;
            vRequest.UserName = pAuth.UserName;
            vRequest.Password = pAuth.Password;
            vRequest.Lang = LanguageHelper.GetDeviceLanguage();
            // Each filter is copied only when supplied. For example, passing only pEmployeeId = 7
            // sends EmployeeId 7 and leaves StartDate, NumberOfDays and LocationId at the values a
            // new GetAppointmentsRequest starts with.
            if(pStartDate.HasValue)
                vRequest.StartDate = pStartDate.Value;
            if (pNumberOfDays.HasValue)
                vRequest.NumberOfDays = pNumberOfDays.Value;
            if (pEmployeeId.HasValue)
                vRequest.EmployeeId = pEmployeeId.Value;
            if (pLocationId.HasValue)
                vRequest.LocationId = pLocationId.Value;

            // The key "GetAdminAppointmentsRequest" is also used by GetCachedAdminAppointments and
            // GetAppointmentsBy, which send the same request type.
            var vInput = new
            {
                GetAdminAppointmentsRequest = vRequest
            };
            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("GetAdminAppointments", vJson, pAuth);
            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetAdminAppointments Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Incremental admin fetch that sends a LastCycle start point and returns a
        /// BICachedAppointmentReturn rather than a BIAppointmentReturn.
        /// </summary>
        public async Task<BICachedAppointmentReturn> GetCachedAdminAppointments(LocalAuth pAuth, DateTime? pLasCycle = null)
        {
            var ret = new BICachedAppointmentReturn();

            var vRequest = new GetAppointmentsRequest();
            vRequest.CompanyId = pAuth.CompanyId;
            vRequest.AppId = pAuth.AppId;
            vRequest.UserName = pAuth.UserName;
            vRequest.Password = pAuth.Password;
            vRequest.Lang = LanguageHelper.GetDeviceLanguage();
            // DateTime.MinValue is what is sent when pLasCycle is null, so a first call without a
            // previous cycle asks from the earliest possible date.
            vRequest.LastCycle = DateTime.MinValue;
            if (pLasCycle.HasValue)
            {
                // The supplied value is passed through ToSpecificTimeZone with "EST" before being
                // stored. The 30-minute shift below applies to this converted value, not to the
                // caller's original.
                vRequest.LastCycle = pLasCycle.Value.ToSpecificTimeZone("EST");
                // This moves the start back 30 minutes so the window overlaps the previous fetch.
                // For example, a converted 14:00 is sent as 13:30, so records from 13:30 to 14:00
                // come back a second time.
                vRequest.LastCycle = vRequest.LastCycle.AddMinutes(-30);
            }
            
            var vInput = new
            {
                GetAdminAppointmentsRequest = vRequest
            };
            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // Here the send itself is inside the try, and MakeRequestV2 hands back the typed
            // result with no separate parse step. Any exception from the call is therefore logged,
            // and the empty BICachedAppointmentReturn is returned.
            try
            {
                ret = await mWebService.MakeRequestV2<BICachedAppointmentReturn>("GetCachedAdminAppointmentsV2", vJson, pAuth);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetCachedAdminAppointmentsV2 Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Runs a caller-built GetAppointmentsRequest with all its filters as given. Only the
        /// credential and language fields are overwritten.
        /// </summary>
        public async Task<BIAppointmentReturn> GetAppointmentsBy(LocalAuth pAuth, GetAppointmentsRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            // The envelope uses the admin key even though the operation is "GetAppointmentsBy", so
            // the service receives the same body shape that GetAdminAppointments sends.
            var vInput = new
            {
                GetAdminAppointmentsRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("GetAppointmentsBy", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetAppointmentsBy Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Sends the caller's GetPastAppointmentsRequest to the "GetPastAppointments" operation.
        /// The caller's object is stamped in place like the other request-taking methods.
        /// </summary>
        public async Task<BIAppointmentReturn> GetPastAppointments(LocalAuth pAuth, GetPastAppointmentsRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            var vInput = new
            {
                GetPastAppointmentsRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // The reply is parsed in the try below, so any filters the caller set on pRequest are
            // sent unchanged apart from the stamped fields.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("GetPastAppointments", vJson, pAuth);


            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetPastAppointments Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Fetches photos for one appointment by sending the same id-only GetAppointmentRequest
        /// used by GetAppointment.
        /// </summary>
        public async Task<BIAppointmentReturn> GetAppointmentPhotos(LocalAuth pAuth, long pAppointmentId)
        {
            var ret = new BIAppointmentReturn();

            var vRequest = new GetAppointmentRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = LanguageHelper.GetDeviceLanguage(),
                AppointmentId = pAppointmentId
            };

            var vInput = new
            {
                GetAppointmentRequest = vRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // The operation name "GetAppointmentPhotos" is the only difference from
            // GetAppointment, and the result is still parsed as a BIAppointmentReturn.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("GetAppointmentPhotos", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetAppointmentPhotos Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Asks whether an appointment has a balance, sending the id-only GetAppointmentRequest.
        /// </summary>
        public async Task<BIBalanceReturn> HasBalance(LocalAuth pAuth, long pAppointmentId)
        {
            var ret = new BIBalanceReturn();
            var vRequest = new GetAppointmentRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = LanguageHelper.GetDeviceLanguage(),
                AppointmentId = pAppointmentId
            };

            var vInput = new
            {
                GetAppointmentRequest = vRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // Both the type argument here and the parse below use BIBalanceReturn. Changing one
            // without the other would parse the reply into a different shape than requested.
            var response = await mWebService.MakeRequest<BIBalanceReturn>("HasBalance", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIBalanceReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("HasBalance Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Books an appointment, optionally including a payment in the same call.
        /// </summary>
        public async Task<BIAppointmentReturn> BookAppointment(LocalAuth pAuth, BookAppointmentRequest pRequest, PurchaseAppointmentRequest pPayRequest = null)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();
            // A supplied payment gets its own credentials and language and is nested in
            // PurchaseRequest, so it travels inside the single BookAppointmentRequest body. When
            // it is null, PurchaseRequest is left untouched, so any value already on the caller's
            // request is still sent.
            if (pPayRequest != null)
            {
                pPayRequest.CompanyId = pAuth.CompanyId;
                pPayRequest.AppId = pAuth.AppId;
                pPayRequest.UserName = pAuth.UserName;
                pPayRequest.Password = pAuth.Password;
                pPayRequest.Lang = LanguageHelper.GetDeviceLanguage();

                pRequest.PurchaseRequest = pPayRequest;
            }

            var vInput = new
            {
                BookAppointmentRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // One request carries both the booking and any nested payment, so the operation
            // receives them together.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("BookAppointment", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("BookAppointment Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Performs the same steps as BookAppointment but sends to "BookAppointmentV2". Its log
        /// text matches BookAppointment's.
        /// </summary>
        public async Task<BIAppointmentReturn> BookAppointmentV2(LocalAuth pAuth, BookAppointmentRequest pRequest, PurchaseAppointmentRequest pPayRequest = null)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();
            // This follows the same nesting rule as BookAppointment: the payment is stamped and
            // attached only when non-null.
            if (pPayRequest != null)
            {
                pPayRequest.CompanyId = pAuth.CompanyId;
                pPayRequest.AppId = pAuth.AppId;
                pPayRequest.UserName = pAuth.UserName;
                pPayRequest.Password = pAuth.Password;
                pPayRequest.Lang = LanguageHelper.GetDeviceLanguage();

                pRequest.PurchaseRequest = pPayRequest;
            }

            var vInput = new
            {
                BookAppointmentRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("BookAppointmentV2", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("BookAppointment Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Pays for an existing appointment by building a PurchaseAppointmentRequest from the
        /// separate token and id arguments.
        /// </summary>
        public async Task<BIAppointmentReturn> PayForAppointment(LocalAuth pAuth, long pAppointmentId, long pPaymentType, string pStripeCardToken, string pPaypalPaymentId, string pPaypalPayerId, bool pIsDeposit)
        {
            var ret = new BIAppointmentReturn();

            // PaymentToken depends on the type: it is pStripeCardToken when pPaymentType equals
            // PaymentType.Stripe and pPaypalPayerId for any other type. TransactionUid is always
            // pPaypalPaymentId, whichever type is chosen, so with Stripe it carries whatever value
            // was passed for that parameter.
            var vPayRequest = new PurchaseAppointmentRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = LanguageHelper.GetDeviceLanguage(),
                AppointmentId = pAppointmentId,
                PaymentType = pPaymentType,
                PaymentToken = pPaymentType == PaymentType.Stripe ? pStripeCardToken : pPaypalPayerId,
                TransactionUid = pPaypalPaymentId,
                IsDeposit = pIsDeposit
            };

            // The envelope key "PurchaseAppointmentRequest" is also used by PayForCancel.
            var vInput = new
            {
                PurchaseAppointmentRequest = vPayRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // Only the operation name and the IsDeposit flag separate this from PayForCancel.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("PayForAppointment", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PayForAppointment Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Pays a cancellation fee, or a no-show fee when pForNoShow is true, using the same token
        /// selection as PayForAppointment.
        /// </summary>
        public async Task<BIAppointmentReturn> PayForCancel(LocalAuth pAuth, long pAppointmentId, long pPaymentType, string pStripeCardToken, string pPaypalPaymentId, string pPaypalPayerId, bool pForNoShow = false)
        {
            var ret = new BIAppointmentReturn();

            // Sets IsForNoShow instead of IsDeposit. IsDeposit is not assigned here, so it keeps
            // whatever value a new PurchaseAppointmentRequest starts with.
            var vPayRequest = new PurchaseAppointmentRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = LanguageHelper.GetDeviceLanguage(),
                AppointmentId = pAppointmentId,
                PaymentType = pPaymentType,
                PaymentToken = pPaymentType == PaymentType.Stripe ? pStripeCardToken : pPaypalPayerId,
                TransactionUid = pPaypalPaymentId,
                IsForNoShow = pForNoShow
            };

            var vInput = new
            {
                PurchaseAppointmentRequest = vPayRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // PayForCancel sends to its own operation, although the body shape matches
            // PayForAppointment's.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("PayForCancel", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PayForCancel Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Sends a status change through the "UpdateAppointment" operation. UpdateAppointmentAdmin
        /// uses the same request type and key and differs only in the operation name.
        /// </summary>
        public async Task<BIAppointmentReturn> UpdateAppointment(LocalAuth pAuth, UpdateAppointmentStatusRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            // The key "UpdateAppointmentStatusRequest" is shared with UpdateAppointmentAdmin.
            var vInput = new
            {
                UpdateAppointmentStatusRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("UpdateAppointment", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("UpdateAppointment Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// This is the admin counterpart of UpdateAppointment, and the body is built identically.
        /// </summary>
        public async Task<BIAppointmentReturn> UpdateAppointmentAdmin(LocalAuth pAuth, UpdateAppointmentStatusRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            var vInput = new
            {
                UpdateAppointmentStatusRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // Which server-side handling applies depends only on this operation name, since the
            // request and key match UpdateAppointment.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("UpdateAppointmentAdmin", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("UpdateAppointmentAdmin Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Marks an appointment complete. CompleteAppointment, CancelAppointment and
        /// RejectAppointment all send an AppointmentUpdateRequest under the same key and differ
        /// only in the operation name.
        /// </summary>
        public async Task<BIAppointmentReturn> CompleteAppointment(LocalAuth pAuth, AppointmentUpdateRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            // The key "AppointmentUpdateRequest" is shared by the complete, cancel and reject
            // calls.
            var vInput = new
            {
                AppointmentUpdateRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("CompleteAppointment", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("CompleteAppointment Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Cancels an appointment by sending the caller's AppointmentUpdateRequest to the
        /// "CancelAppointment" operation.
        /// </summary>
        public async Task<BIAppointmentReturn> CancelAppointment(LocalAuth pAuth, AppointmentUpdateRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            var vInput = new
            {
                AppointmentUpdateRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // As elsewhere, a failed send propagates, and only a reply that fails to parse is
            // logged and replaced by the empty result.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("CancelAppointment", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response); ;
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("CancelAppointment Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Rejects an appointment using the same request and envelope as CancelAppointment under
        /// the "RejectAppointment" operation.
        /// </summary>
        public async Task<BIAppointmentReturn> RejectAppointment(LocalAuth pAuth, AppointmentUpdateRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            var vInput = new
            {
                AppointmentUpdateRequest = pRequest
            };

            var vJson = JsonConvert.SerializeObject(vInput, mMicrosoftDateFormatSettings);
            // The caller's request is stamped with credentials before this send, so reusing it for
            // another call sends the same credentials again.
            var response = await mWebService.MakeRequest<BIAppointmentReturn>("RejectAppointment", vJson, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(response); ;
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("RejectAppointment Failed", ex);
            }

            return ret;
        }
    }
}
