/*
 * Wraps the remote appointment, chat, calendar-sync, quote, in-app consultation and class
 * operations as async methods of the partial WebHandler class. Each method builds or fills a
 * request object and stamps it with the company, app, user name, password and device language. It
 * then wraps the request as {"Request": ...}, serializes it with the shared
 * mMicrosoftDateFormatSettings, and hands it with an operation name to mWebService.MakeRequest.
 * The reply text is deserialized into the method's return type; if parsing throws, the error is
 * logged and a freshly constructed empty result is returned instead. The methods hold no state of
 * their own and read only the shared mWebService and mMicrosoftDateFormatSettings fields.
 */
using System;
using System.Threading.Tasks;
using SharedCore.AuthServices;
using Newtonsoft.Json;
using TelleLio.Models.RequestModels;
using TelleLio.Models.RequestModels.Impl;
using Xamarin.Auth;
using SharedCore.Helper;
using TelleLio.Models.Models;

namespace SharedCore.WebServices
{
    public partial class WebHandler
    {
        /// <summary>
        /// Sends the caller's AppointmentUpdateRequest under the ApproveAppointment operation and
        /// returns the parsed appointment result. The identity fields are filled in here from
        /// pAuth, so any values the caller put in CompanyId, AppId, UserName, Password or Lang are
        /// replaced before the request leaves.
        /// </summary>
        public async Task<BIAppointmentReturn> ApproveAppointment(LocalAuth pAuth, AppointmentUpdateRequest pRequest)
        {
            // Default result that survives when the reply cannot be parsed, so on that path the
            // caller gets an empty object rather than an exception.
            var ret = new BIAppointmentReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            // Identity fields must be set before SerializeObject runs, because the JSON is taken
            // from the object's state at that moment; setting them afterwards would not reach the
            // server.
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            // The language is read from the device on every call, so a language change shows up on
            // the next request without any cached value to reset.
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            // The anonymous wrapper nests every request property under a single Request key,
            // giving a body like {"Request": {"CompanyId": ..., ...}}; date values inside are
            // written using the shared mMicrosoftDateFormatSettings.
            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // The string names the remote operation, and the body, auth and flag are passed
            // through unchanged. This await sits outside the try block, so an exception thrown by
            // MakeRequest reaches the caller instead of being logged here.
            var result = await mWebService.MakeRequest<BIAppointmentReturn>("ApproveAppointment", serializedData, pAuth, true);

            try
            {
                // Replaces the default only when parsing succeeds. A reply that is the JSON
                // literal null makes ret null, so a caller cannot count on a non-null result in
                // every case.
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(result);
            }
            catch (Exception e)
            {
                // Logs the failure and falls through, leaving ret as the empty object created at
                // the top.
                MasterLogger.LogMsg("ApproveAppointment Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Same flow and request type as ApproveAppointment, sent under the SaveAppointmentNote
        /// operation; only that string differs, so the server action is chosen entirely by it.
        /// </summary>
        public async Task<BIAppointmentReturn> SaveAppointmentNote(LocalAuth pAuth, AppointmentUpdateRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            // Credentials are stamped onto pRequest before serialization, for the same ordering
            // reason as in ApproveAppointment.
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // The reply is parsed as a BIAppointmentReturn, the same shape the approve call
            // returns.
            var result = await mWebService.MakeRequest<BIAppointmentReturn>("SaveAppointmentNote", serializedData, pAuth, true);

            try
            {
                // On success the parsed reply replaces the empty default.
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(result);
            }
            catch (Exception e)
            {
                // A parse failure is logged and the empty default is returned.
                MasterLogger.LogMsg("SaveAppointmentNote Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Takes the narrower AppointmentNoteUpdateRequest but otherwise mirrors
        /// SaveAppointmentNote, returning the same BIAppointmentReturn shape under the
        /// RemoveAppointmentNote operation.
        /// </summary>
        public async Task<BIAppointmentReturn> RemoveAppointmentNote(LocalAuth pAuth, AppointmentNoteUpdateRequest pRequest)
        {
            var ret = new BIAppointmentReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            // Language is stamped last, together with the credentials, and all of it happens
            // before serialization.
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // Only the operation name separates this call from the note-saving one; the reply type
            // is identical.
            var result = await mWebService.MakeRequest<BIAppointmentReturn>("RemoveAppointmentNote", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("RemoveAppointmentNote Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Builds its own GetAppointmentChatRequest instead of taking one from the caller, carrying
        /// the appointment and consultation ids next to the credentials, and sends it under
        /// UpdateLastReadFor. The reply is parsed as a chat result.
        /// </summary>
        public async Task<BIAppointmentChatReturn> UpdateLastReadFor(LocalAuth pAuth, long pAppointmentId, long pConsultationId)
        {
            var ret = new BIAppointmentChatReturn();

            // Fields left out of this initializer, such as MessageGuid, keep the defaults of
            // GetAppointmentChatRequest.
            var request = new GetAppointmentChatRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                AppointmentId = pAppointmentId,
                ConsultationId = pConsultationId,
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // The reply is expected as chat data, hence BIAppointmentChatReturn rather than
            // BIAppointmentReturn.
            var result = await mWebService.MakeRequest<BIAppointmentChatReturn>("UpdateLastReadFor", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentChatReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("UpdateLastReadFor Failed", e);
            }

            // Returns the parsed chat result, or the empty default if parsing failed.
            return ret;
        }

        /// <summary>
        /// Uses the same chat request type with only the identity fields set, so the appointment,
        /// consultation and message ids keep their defaults; the operation name alone selects the
        /// confirmed chats.
        /// </summary>
        public async Task<BIAppointmentChatReturn> GetConfirmedAppointmentChats(LocalAuth pAuth)
        {
            var ret = new BIAppointmentChatReturn();

            var request = new GetAppointmentChatRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // No paging or filter values are sent, so whatever list comes back is decided by the
            // server for this user.
            var result = await mWebService.MakeRequest<BIAppointmentChatReturn>("GetConfirmedAppointmentChats", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentChatReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetConfirmedAppointmentChats Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Identifies one message by pMessageGuid together with its appointment and consultation
        /// ids. The content comes back inside a BIAppointmentChatReturn and is parsed the same way
        /// as the other chat calls.
        /// </summary>
        public async Task<BIAppointmentChatReturn> GetBinaryContentFor(LocalAuth pAuth, Guid pMessageGuid, long pAppointmentId, long pConsultationId)
        {
            var ret = new BIAppointmentChatReturn();

            var request = new GetAppointmentChatRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                MessageGuid = pMessageGuid,
                AppointmentId = pAppointmentId,
                ConsultationId = pConsultationId
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // Same chat reply type as the other chat calls, under the GetBinaryContentFor
            // operation.
            var result = await mWebService.MakeRequest<BIAppointmentChatReturn>("GetBinaryContentFor", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentChatReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetBinaryContentFor Failed", e);
            }

            // An unparsable reply yields the empty chat result built at the start.
            return ret;

        }

        /// <summary>
        /// Stamps the caller's MobileCalendarSyncRequest with credentials and sends it under
        /// GetiCalSyncData. The reply is parsed as BIMobileCalendarSyncReturn, and a parse failure
        /// yields an empty one.
        /// </summary>
        public async Task<BIMobileCalendarSyncReturn> GetiCalSyncData(LocalAuth pAuth, MobileCalendarSyncRequest pRequest)
        {
            var ret = new BIMobileCalendarSyncReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // Any sync window or filter travels in the caller-set fields of pRequest, which are
            // left untouched here.
            var result = await mWebService.MakeRequest<BIMobileCalendarSyncReturn>("GetiCalSyncData", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIMobileCalendarSyncReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetiCalSyncData Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Needs only an appointment id, so it builds an UpdateAppointmentStatusRequest itself;
        /// other members of that type stay at their defaults.
        /// </summary>
        public async Task<BIAppointmentReturn> ReopenCancelledAppointment(LocalAuth pAuth, long pAppointmentId)
        {
            var ret = new BIAppointmentReturn();

            var request = new UpdateAppointmentStatusRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                AppointmentId = pAppointmentId,
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // Sent under ReopenCancelledAppointment and parsed as a plain appointment result.
            var result = await mWebService.MakeRequest<BIAppointmentReturn>("ReopenCancelledAppointment", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("ReopenCancelledAppointment Failed", e);
            }

            // Returns the parsed appointment result, or the empty default when parsing failed.
            return ret;
        }

        //****************************************************
        //            QUOTE GROUP 
        //****************************************************

        public async Task<BIQuoteReturn> ReserveQuote(LocalAuth pAuth, QuoteRequest pRequest)
        {
            // ReserveQuote, ReleaseQuote, ReleaseQuoteItem and ExtendQuote share one shape. Each
            // takes a caller-built QuoteRequest, stamps credentials on it and returns
            // BIQuoteReturn, differing only in the operation string.
            var ret = new BIQuoteReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // The server action is selected by the ReserveQuote name; the body has the same form
            // as in every other call here.
            var result = await mWebService.MakeRequest<BIQuoteReturn>("ReserveQuote", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIQuoteReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("ReserveQuote Failed", e);
            }

            return ret;
        }

        public async Task<BIQuoteReturn> ReleaseQuote(LocalAuth pAuth, QuoteRequest pRequest)
        {
            // Empty quote result kept if the ReleaseQuote reply cannot be parsed.
            var ret = new BIQuoteReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // Same QuoteRequest body as ReserveQuote; only the operation name changes.
            var result = await mWebService.MakeRequest<BIQuoteReturn>("ReleaseQuote", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIQuoteReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("ReleaseQuote Failed", e);
            }

            return ret;
        }

        public async Task<BIQuoteReturn> ReleaseQuoteItem(LocalAuth pAuth, QuoteRequest pRequest)
        {
            // Empty quote result kept if the ReleaseQuoteItem reply cannot be parsed.
            var ret = new BIQuoteReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // Same body again; the ReleaseQuoteItem name selects the server action.
            var result = await mWebService.MakeRequest<BIQuoteReturn>("ReleaseQuoteItem", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIQuoteReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("ReleaseQuote Failed", e);
            }

            return ret;
        }

        public async Task<BIQuoteReturn> ExtendQuote(LocalAuth pAuth, QuoteRequest pRequest)
        {
            // Empty quote result kept if the ExtendQuote reply cannot be parsed.
            var ret = new BIQuoteReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // Any extension details come only from fields the caller set on pRequest; this method
            // adds just the identity fields.
            var result = await mWebService.MakeRequest<BIQuoteReturn>("ExtendQuote", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIQuoteReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("ExtendQuote Failed", e);
            }

            return ret;
        }

        #region InAppConsultation
        /// <summary>
        /// Fetches one client's consultation history in pages, with pClientId sent as CustomerId.
        /// pPage may stay null and is then sent as null; pRecords defaults to 5, so a call with
        /// only auth and a client id asks for five records with no page set.
        /// </summary>
        public async System.Threading.Tasks.Task<BIServiceConsultationReturn> GetInAppConsultationHistoryByClient(LocalAuth pAuth, long pClientId, int? pPage = null, int pRecords = 5)
        {
            var ret = new BIServiceConsultationReturn();

            // Request is built here from the parameters, so the caller never handles the
            // credential fields.
            var request = new TelleLio.Models.RequestModels.Impl.GetInAppConsultationsRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                CustomerId = pClientId,
                Page = pPage,
                Records = pRecords
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // Parsed as BIServiceConsultationReturn, the reply type shared by every consultation
            // call here.
            var result = await mWebService.MakeRequest<BIServiceConsultationReturn>("GetInAppConsultationHistoryByClient", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIServiceConsultationReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetInAppConsultationHistoryByClient Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Looks up a single consultation by pConsultationId and parses the reply as
        /// BIServiceConsultationReturn.
        /// </summary>
        public async System.Threading.Tasks.Task<BIServiceConsultationReturn> GetInAppConsultation(LocalAuth pAuth, long pConsultationId)
        {
            var ret = new BIServiceConsultationReturn();

            var request = new TelleLio.Models.RequestModels.Impl.GetInAppConsultationRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                ConsultationId = pConsultationId,
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // A missing or unknown id produces whatever the server sends back; nothing is checked
            // here before the call.
            var result = await mWebService.MakeRequest<BIServiceConsultationReturn>("GetInAppConsultation", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIServiceConsultationReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetInAppConsultation Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Sends the same request type and fields as GetInAppConsultation. Only the
        /// GetInAppConsultPhotos operation name differs, so what comes back is chosen by that name,
        /// not by the request content.
        /// </summary>
        public async System.Threading.Tasks.Task<BIServiceConsultationReturn> GetInAppConsultPhotos(LocalAuth pAuth, long pConsultationId)
        {
            var ret = new BIServiceConsultationReturn();

            var request = new TelleLio.Models.RequestModels.Impl.GetInAppConsultationRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                ConsultationId = pConsultationId,
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            var result = await mWebService.MakeRequest<BIServiceConsultationReturn>("GetInAppConsultPhotos", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIServiceConsultationReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetInAppConsultPhotos Failed", e);
            }

            // Returns the parsed result, or the empty default when parsing failed.
            return ret;
        }

        /// <summary>
        /// Submits a caller-built consultation, stamping the credential fields onto pRequest first.
        /// </summary>
        public async System.Threading.Tasks.Task<BIServiceConsultationReturn> SubmitInAppConsultation(LocalAuth pAuth, TelleLio.Models.RequestModels.Impl.SubmitInAppConsultationRequest pRequest)
        {
            var ret = new BIServiceConsultationReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // The reply is parsed into the same consultation return type used by the lookups.
            var result = await mWebService.MakeRequest<BIServiceConsultationReturn>("SubmitInAppConsultation", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIServiceConsultationReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("SubmitInAppConsultation Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Takes the same SubmitInAppConsultationRequest as SubmitInAppConsultation and differs
        /// only in sending the UpdateInAppConsultation operation.
        /// </summary>
        public async Task<BIServiceConsultationReturn> UpdateInAppConsultation(LocalAuth pAuth, SubmitInAppConsultationRequest pRequest)
        {
            var ret = new BIServiceConsultationReturn();

            //Add the Users login data to this object so that they need not be repeated on any Requests
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = Helpers.LanguageHelper.GetDeviceLanguage();

            var serializedData = JsonConvert.SerializeObject(new { Request = pRequest }, mMicrosoftDateFormatSettings);

            // Submit and update share a body shape, so which one happens depends only on this
            // name.
            var result = await mWebService.MakeRequest<BIServiceConsultationReturn>("UpdateInAppConsultation", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIServiceConsultationReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("UpdateInAppConsultation Failed", e);
            }

            return ret;
        }

        #endregion

        #region Classes
        /// <summary>
        /// Needs nothing beyond auth: the request carries only the identity fields, and the reply
        /// lists class locations.
        /// </summary>
        public async System.Threading.Tasks.Task<BIClassLocationReturn> GetClassesLocations(LocalAuth pAuth)
        {
            var ret = new BIClassLocationReturn();

            var request = new GetClassesLocationsRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // Parsed as BIClassLocationReturn rather than the class return type used by the calls
            // below.
            var result = await mWebService.MakeRequest<BIClassLocationReturn>("GetClassesLocations", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIClassLocationReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetClassesLocations Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// pNumberOfDays defaults to 7 and pStartDate to null, and both pass straight into the
        /// request. For example, GetClasses(auth, 12) asks location 12 for seven days with no start
        /// date set.
        /// </summary>
        public async System.Threading.Tasks.Task<BIClassReturn> GetClasses(LocalAuth pAuth, long pLocationId, DateTime? pStartDate = null, long pNumberOfDays = 7)
        {
            var ret = new BIClassReturn();

            var request = new GetClassesRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                LocationId = pLocationId,
                StartDate = pStartDate,
                NumberOfDays = pNumberOfDays
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // An empty default BIClassReturn is returned if this reply cannot be parsed.
            var result = await mWebService.MakeRequest<BIClassReturn>("GetClasses", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIClassReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetClasses Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Each nullable filter is copied into the request only when it has a value, so omitted
        /// ones keep GetClassRequest's defaults. For example, GetClass(auth, 5, pLocationId: 3)
        /// sets ClassId 5 and LocationId 3 and leaves EmployeeId, ClassDate and StartTime
        /// untouched.
        /// </summary>
        public async System.Threading.Tasks.Task<BIClassReturn> GetClass(
            LocalAuth pAuth,
            long pClassId,
            long? pLocationId = null,
            long? pEmployeeId = null,
            DateTime? pClassDate = null,
            TimeSpan? pStartTime = null)
        {
            var ret = new BIClassReturn();

            var request = new GetClassRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                ClassId = pClassId,
            };

            // The HasValue checks are required because reading .Value on an empty nullable throws
            // InvalidOperationException; they also keep unset filters at the request type's
            // defaults.
            if (pEmployeeId.HasValue)
            {
                request.EmployeeId = pEmployeeId.Value;
            }
            if (pLocationId.HasValue)
            {
                request.LocationId = pLocationId.Value;
            }
            // The class date and start time are separate filters, a DateTime and a TimeSpan, so
            // either can be sent without the other.
            if (pClassDate.HasValue)
            {
                request.ClassDate = pClassDate.Value;
            }
            if (pStartTime.HasValue)
            {
                request.StartTime = pStartTime.Value;
            }

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // Sent under the same GetClass operation as the other overload.
            var result = await mWebService.MakeRequest<BIClassReturn>("GetClass", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIClassReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetClass Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Selects the class by ClassScheduleMasterId instead of the location, employee and date
        /// filters, and sends the same GetClass operation. Those filter fields are left at their
        /// defaults.
        /// </summary>
        public async System.Threading.Tasks.Task<BIClassReturn> GetClass(LocalAuth pAuth, long pClassId, long pClassScheduleMasterId)
        {
            var ret = new BIClassReturn();

            var request = new GetClassRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                ClassId = pClassId,
                ClassScheduleMasterId = pClassScheduleMasterId,
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // Both overloads share the operation name, so the server tells them apart only by
            // which request fields are set.
            var result = await mWebService.MakeRequest<BIClassReturn>("GetClass", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIClassReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetClass Failed", e);
            }

            return ret;
        }

        /// <summary>
        /// Puts the user from pAuth on a class's waiting list. CustomerId is taken from
        /// pAuth.UserId rather than from a parameter, and pStartTime is sent as ClassDateTime, a
        /// full date and time.
        /// </summary>
        public async Task<BIClassReturn> JoinWaitingList(LocalAuth pAuth, long pClassId, long pStaffId, long pLocationId, DateTime pStartTime)
        {
            var ret = new BIClassReturn();

            var request = new ClassWaitingListRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = Helpers.LanguageHelper.GetDeviceLanguage(),
                CustomerId = pAuth.UserId,
                ClassId = pClassId,
                EmployeeId = pStaffId,
                LocationId = pLocationId,
                ClassDateTime = pStartTime
            };

            var serializedData = JsonConvert.SerializeObject(new { Request = request }, mMicrosoftDateFormatSettings);

            // The reply is parsed as a class result, the same type the class lookups return.
            var result = await mWebService.MakeRequest<BIClassReturn>("JoinWaitingList", serializedData, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIClassReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("LeaveWaitingList Failed", e);
            }

            // Returns the parsed class result, or the empty default when parsing failed.
            return ret;
        }

        #endregion
    }
}
