/*
 * Wraps remote operations for appointment tips, feedback and support messages, reviews, activity
 * and chat history, photo uploads, account registration and linking, customer forms, and company
 * and service lookups that need no login. Most methods follow one path: build a request object,
 * copy credentials from the caller's LocalAuth, stamp the current device language, wrap it in
 * CommonData, serialize it with the shared mMicrosoftDateFormatSettings, send it by operation name
 * through mWebService.MakeRequest, and parse the reply into a typed return object. The two upload
 * methods instead send credentials and ids as string form fields through MakeUploadRequest. Parse
 * failures are logged or written to the console and then swallowed, so callers get a freshly
 * constructed return object. Errors raised by the awaited send itself still reach the caller. None
 * of these methods writes to instance fields.
 */
using System;
using System.Threading.Tasks;
using SharedCore.AuthServices;
using SharedCore.Helper;
using Android.Util;
using SharedCore.Helpers;
using Newtonsoft.Json;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using System.Collections.Generic;
using TelleLio.Models.Enums;

namespace SharedCore.WebServices
{
    public partial class WebHandler
    {
        /// <summary>
        /// Pays the appointment gratuity.
        /// </summary>
        /// <returns>The appointment gratuity.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pApptId">P appt identifier.</param>
        /// <param name="pTipAmt">P tip amt.</param>
        /// <param name="pStripeCardId">P stripe card identifier.</param>
        /// <param name="pPaypalPaymentId">P paypal payment identifier.</param>
        /// <param name="pPaypalPayerId">P paypal payer identifier.</param>
        public async Task<BIAppointmentReturn> PayAppointmentGratuity(LocalAuth pAuth, long pApptId, decimal pTipAmt, string pStripeCardId = "", string pPaypalPaymentId = "", string pPaypalPayerId = "")
        {
            // ret is built before anything else so that a failed parse below still returns a
            // non-null default object; only a successful deserialization replaces it.
            BIAppointmentReturn ret = new BIAppointmentReturn();
            AppointmentGratuityRequest request = new AppointmentGratuityRequest();

            // CompanyId and AppId come from the signed-in context in pAuth, not from parameters,
            // so the tip request always goes out under the caller's current company and app.
            request.CompanyId = pAuth.CompanyId;
            request.AppId = pAuth.AppId;

            request.UserName = pAuth.UserName;
            request.Password = pAuth.Password;

            // The language is read from the device on every call, and nothing here caches it, so a
            // change of device language takes effect on the next request.
            request.Lang = LanguageHelper.GetDeviceLanguage();
            request.AppointmentId = pApptId;
            request.GratuityAmount = pTipAmt;
            // The payment method depends on which optional argument is non-blank. A Stripe card id
            // wins even when PayPal ids are also passed. PayPal is used only when the card id is
            // null, empty or whitespace. When both are blank, none of TransactionUid,
            // PaymentToken, PaymentType or UseCard is assigned, so they keep whatever the request
            // type starts with. Because the optional strings default to "", leaving them out
            // counts as blank.
            if (!string.IsNullOrWhiteSpace(pStripeCardId))
            {
                // In the Stripe branch the card id goes out twice, as PaymentToken and as UseCard.
                // TransactionUid is explicitly set to an empty string only in this branch.
                request.TransactionUid = "";
                request.PaymentToken = pStripeCardId;
                request.PaymentType = PaymentType.Stripe;
                request.UseCard = pStripeCardId;
            }
            else if (!string.IsNullOrWhiteSpace(pPaypalPaymentId))
            {
                // The PayPal pair is split across two fields: the payer id travels as PaymentToken
                // and the payment id as TransactionUid, and UseCard is left unset. A payment id
                // without a payer id still selects PayPal, and PaymentToken then holds whatever
                // blank value was given.
                request.PaymentToken = pPaypalPayerId;
                request.TransactionUid = pPaypalPaymentId;
                request.PaymentType = PaymentType.PayPal;
            }

            // CommonData wraps the request, so every JSON operation in this class sends the same
            // envelope shape; only the generic payload type changes.
            CommonData<AppointmentGratuityRequest> Wrapper = new CommonData<AppointmentGratuityRequest>(request);

            // Serialization uses the shared mMicrosoftDateFormatSettings field, as every JSON
            // request here does. The reply below, by contrast, is parsed with Json.NET's default
            // settings.
            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            // The first argument names the remote operation, and pAuth is passed alongside the
            // payload that already carries its credentials. This await sits outside the try block,
            // so any exception it throws propagates to the caller instead of being logged here.
            string result = await mWebService.MakeRequest<BIAppointmentReturn>("PayAppointmentGratuity", CommonDataString, pAuth);

            // Only parsing is guarded. Malformed JSON or a null result makes DeserializeObject
            // throw, which is logged, and the default ret from above is returned. A body that is
            // the JSON literal null makes DeserializeObject return null, so ret can still come
            // back null.
            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PayAppointmentGratuity Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Submits the feedback.
        /// </summary>
        /// <returns>The feedback.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pFeedback">P feedback.</param>
        public async Task<SvcReturn> SubmitFeedback(LocalAuth pAuth, string pFeedback)
        {
            // Follows the same build, wrap, send and parse sequence as PayAppointmentGratuity,
            // with the feedback text as the only payload beyond credentials and language.
            SvcReturn ret = new SvcReturn();
            SubmitFeedbackRequest request = new SubmitFeedbackRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,

                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            // The text is passed through unchanged; null or empty feedback is not rejected here
            // and reaches the serializer as given.
            request.Text = pFeedback;

            CommonData<SubmitFeedbackRequest> Wrapper = new CommonData<SubmitFeedbackRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            // The operation sent is "SendFeedback", which differs from this method's name, so look
            // for that string when tracing the call.
            string result = await mWebService.MakeRequest<SvcReturn>("SendFeedback", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("SendFeedback Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Sends the support request.
        /// </summary>
        /// <returns>The support request result.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pSupportRequest">P support request.</param>
        public async Task<SvcReturn> SendSupportRequest(LocalAuth pAuth, string pSupportRequest)
        {
            SvcReturn ret = new SvcReturn();
            // Support requests reuse SubmitFeedbackRequest with the message in Text. The payload
            // is therefore identical to SubmitFeedback's, and only the operation name at the
            // MakeRequest call tells the two apart. Changing that request type affects both
            // methods.
            SubmitFeedbackRequest request = new SubmitFeedbackRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,

                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            request.Text = pSupportRequest;

            CommonData<SubmitFeedbackRequest> Wrapper = new CommonData<SubmitFeedbackRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<SvcReturn>("SendSupportRequest", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("SendSupportRequest Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Submits the review.
        /// </summary>
        /// <returns>The review.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pAppointmentId">P appointment identifier.</param>
        /// <param name="pRating">P rating.</param>
        /// <param name="pComment">P comment.</param>
        public async Task<BIAppointmentReviewReturn> SubmitReview(LocalAuth pAuth, long pAppointmentId, int pRating, string pComment)
        {
            BIAppointmentReviewReturn ret = new BIAppointmentReviewReturn();
            SubmitReviewRequest request = new SubmitReviewRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,

                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            // The rating is not range-checked here: any int, including zero or a negative value,
            // is sent as given. The comment may be null or empty.
            request.Rating = pRating;
            request.Comments = pComment;
            request.AppointmentId = pAppointmentId;

            CommonData<SubmitReviewRequest> Wrapper = new CommonData<SubmitReviewRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIAppointmentReviewReturn>("SubmitReview", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReviewReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("SubmitReview Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Skips the review.
        /// </summary>
        /// <returns>The review.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pAppointmentId">P appointment identifier.</param>
        public async Task<BIAppointmentReviewReturn> SkipReview(LocalAuth pAuth, long pAppointmentId)
        {
            BIAppointmentReviewReturn ret = new BIAppointmentReviewReturn();
            // Skipping reuses SubmitReviewRequest but sets only AppointmentId, leaving Rating and
            // Comments unassigned. The operation name "SkipReview" is what distinguishes a skip
            // from a submission of the same appointment.
            SubmitReviewRequest request = new SubmitReviewRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,

                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            request.AppointmentId = pAppointmentId;

            CommonData<SubmitReviewRequest> Wrapper = new CommonData<SubmitReviewRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIAppointmentReviewReturn>("SkipReview", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReviewReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("SkipReview Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the reviews.
        /// </summary>
        /// <returns>The reviews.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pPage">P page.</param>
        /// <param name="pRecords">P records.</param>
        public async Task<BIAppointmentReviewReturn> GetReviews(LocalAuth pAuth, int pPage = 0, int pRecords = 20)
        {
            BIAppointmentReviewReturn ret = new BIAppointmentReviewReturn();
            // Unlike GetReviewsBy, this method leaves CustomerId unset, so no customer filter is
            // placed in the request.
            GetReviewsRequest request = new GetReviewsRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            
            // Paging values are copied without validation. GetReviews(auth) sends Page 0 and
            // Records 20, while GetReviews(auth, 3, 10) sends Page 3 and Records 10; a negative or
            // zero value is sent unchanged.
            request.Page = pPage;
            request.Records = pRecords;

            CommonData<GetReviewsRequest> Wrapper = new CommonData<GetReviewsRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIAppointmentReviewReturn>("GetReviews", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReviewReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetReviews Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the reviews by.
        /// </summary>
        /// <returns>The reviews by.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pPage">P page.</param>
        /// <param name="pRecords">P records.</param>
        /// <param name="pClientId">The client identifier.</param>
        public async Task<BIAppointmentReviewReturn> GetReviewsBy(LocalAuth pAuth, long pClientId, int pPage = 0, int pRecords = 20)
        {
            BIAppointmentReviewReturn ret = new BIAppointmentReviewReturn();
            GetReviewsRequest request = new GetReviewsRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,

                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            // The client id is the required argument before the optional paging pair, and it goes
            // into CustomerId on the same GetReviewsRequest type GetReviews uses. The two methods
            // differ only in this field and the operation name.
            request.CustomerId = pClientId;
            request.Page = pPage;
            request.Records = pRecords;

            CommonData<GetReviewsRequest> Wrapper = new CommonData<GetReviewsRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIAppointmentReviewReturn>("GetReviewsBy", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIAppointmentReviewReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetReviewsBy Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the activity history.
        /// </summary>
        /// <returns>The activity history.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pPage">P page.</param>
        /// <param name="pRecords">P records.</param>
        public async Task<BIActivityHistoryReturn> GetActivityHistory(LocalAuth pAuth, int pPage = 0, int pRecords = 20)
        {
            BIActivityHistoryReturn ret = new BIActivityHistoryReturn();
            // Activity history uses the same paging defaults and pass-through rules as GetReviews,
            // with no customer or appointment filter assigned.
            GetActivityHistoryRequest request = new GetActivityHistoryRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,

                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            request.Page = pPage;
            request.Records = pRecords;

            CommonData<GetActivityHistoryRequest> Wrapper = new CommonData<GetActivityHistoryRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIActivityHistoryReturn>("GetActivityHistory", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIActivityHistoryReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetActivityHistory Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the customer activity for.
        /// </summary>
        /// <returns>The customer activity for.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pClientId">The client identifier.</param>
        /// <param name="pPage">P page.</param>
        /// <param name="pRecords">P records.</param>
        public async Task<BIActivityHistoryReturn> GetCustomerActivityFor(LocalAuth pAuth, long pClientId, int pPage = 0, int pRecords = 20)
        {
            BIActivityHistoryReturn ret = new BIActivityHistoryReturn();
            GetActivityHistoryRequest request = new GetActivityHistoryRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,

                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            // The customer filter is the only difference from GetActivityHistory's payload; the
            // paging values are copied as given.
            request.CustomerId = pClientId;
            request.Page = pPage;
            request.Records = pRecords;

            CommonData<GetActivityHistoryRequest> Wrapper = new CommonData<GetActivityHistoryRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIActivityHistoryReturn>("GetCustomerActivityFor", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIActivityHistoryReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetCustomerActivityFor Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the appointment activity history.
        /// </summary>
        /// <returns>The appointment activity history.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pAppointmentId">P appointment identifier.</param>
        /// <param name="pPage">P page.</param>
        /// <param name="pRecords">P records.</param>
        public async Task<BIActivityHistoryReturn> GetAppointmentActivityHistory(LocalAuth pAuth, long pAppointmentId, int pPage = 0, int pRecords = 20)
        {
            BIActivityHistoryReturn ret = new BIActivityHistoryReturn();
            GetActivityHistoryRequest request = new GetActivityHistoryRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,

                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            // The appointment id is the filter placed in this request, and it is sent on the same
            // GetActivityHistoryRequest type the two activity methods above use.
            request.AppointmentId = pAppointmentId;

            CommonData<GetActivityHistoryRequest> Wrapper = new CommonData<GetActivityHistoryRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIActivityHistoryReturn>("GetAppointmentActivityHistory", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIActivityHistoryReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetAppointmentActivityHistory Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the chat history.
        /// </summary>
        /// <returns>The chat history.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pAppointmentId">P appointment identifier.</param>
        /// <param name="pConsultId">P consult identifier.</param>
        /// <param name="pPage">P page.</param>
        public async Task<BIChatReturn> GetChatHistory(LocalAuth pAuth, long? pAppointmentId, long? pConsultId, int pPage)
        {
            BIChatReturn ret = new BIChatReturn();
            GetChatHistoryRequest request = new GetChatHistoryRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,

                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            request.Page = pPage;
            // Both ids are nullable and copied as given. Unlike UploadPhotoFor, this method does
            // not prefer one over the other, so both, either or neither may be sent. pPage has no
            // default and must always be supplied.
            request.AppointmentId = pAppointmentId;
            request.ConsultId = pConsultId;

            CommonData<GetChatHistoryRequest> Wrapper = new CommonData<GetChatHistoryRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIChatReturn>("GetChatHistory", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIChatReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetChatHistory Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Uploads the photo for.
        /// </summary>
        /// <returns>The photo for.</returns>
        /// <param name="auth">Auth.</param>
        /// <param name="filename">Filename.</param>
        /// <param name="mimeType">MIME type.</param>
        /// <param name="bytes">Bytes.</param>
        /// <param name="pApointmentId">P apointment identifier.</param>
        /// <param name="pConsultId">P consult identifier.</param>
        public async Task<SvcReturn> UploadPhotoFor(LocalAuth auth, WebServiceUploadCallbacks callback, string filename, string mimeType, byte[] bytes, long? pApointmentId, long? pConsultId)
        {
            SvcReturn ret = new SvcReturn();

            // Uploads bypass the CommonData JSON envelope: credentials and ids travel as string
            // form fields with p-prefixed keys. Neither Lang nor AppId is included.
            Dictionary<string, string> extraRequestData = new Dictionary<string, string>();

            extraRequestData.Add("pUserName", auth.UserName);
            extraRequestData.Add("pPassword", auth.Password);
            extraRequestData.Add("pCompanyId", auth.CompanyId.ToString());
            // The appointment id takes precedence over the consult id. A consult id is sent under
            // the same "pApptId" key, marked only by pUploadType "INAPP" instead of "APPT". When
            // both are null, neither key is added and only credentials and company id accompany
            // the file. The if/else also keeps Dictionary.Add from throwing on a repeated key.
            if (pApointmentId != null)
            {
                extraRequestData.Add("pApptId", pApointmentId.Value.ToString());
                extraRequestData.Add("pUploadType", "APPT");
            }
            else if (pConsultId != null)
            {
                extraRequestData.Add("pApptId", pConsultId.Value.ToString());
                extraRequestData.Add("pUploadType", "INAPP");
            }

            // The callback, file name, MIME type and bytes are handed to MakeUploadRequest without
            // inspection, so null or empty content is passed on as given. As with the JSON calls,
            // an exception from this await is not caught here.
            string result = await mWebService.MakeUploadRequest(auth, callback, "UploadPhotoFor", filename, mimeType, bytes, extraRequestData);

            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetCompanyProfile Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Registers the generic.
        /// </summary>
        /// <returns>The generic.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pNewCompanyId">P new company identifier.</param>
        public async Task<SvcReturn> RegisterGeneric(LocalAuth pAuth, long pNewCompanyId)
        {
            SvcReturn ret = new SvcReturn();
            // The current company stays in CompanyId while the target goes in NewCompanyId. A
            // caller in company 5 registering with company 12 sends CompanyId 5 and NewCompanyId
            // 12. The device language is added as in the other requests.
            RegisterRequest request = new RegisterRequest()
            {
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                CompanyId = pAuth.CompanyId
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();

            request.NewCompanyId = pNewCompanyId;

            CommonData<RegisterRequest> Wrapper = new CommonData<RegisterRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<SvcReturn>("RegisterGeneric", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("RegisterGeneric Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Links the accounts.
        /// </summary>
        /// <returns>The accounts.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pLinkUsername">P link username.</param>
        /// <param name="pLinkClearPassword">P link clear password.</param>
        /// <param name="pLinkCompanyId">P link company identifier.</param>
        public async Task<SvcReturn> LinkAccounts(LocalAuth pAuth, string pLinkUsername, string pLinkClearPassword, long pLinkCompanyId)
        {
            SvcReturn ret = new SvcReturn();
            LinkAccountRequest request = new LinkAccountRequest()
            {
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                CompanyId = pAuth.CompanyId
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();

            request.LinkUserName = pLinkUsername;
            // The other account's password arrives in clear text and is hashed with
            // LocalAuth.HashPassword before it enters the request. The caller's own Password is
            // copied from pAuth as held there, without further hashing. LinkCompanyId names the
            // other account's company, independent of pAuth.CompanyId.
            request.LinkPassword = LocalAuth.HashPassword(pLinkClearPassword);
            request.LinkCompanyId = pLinkCompanyId;

            CommonData<LinkAccountRequest> Wrapper = new CommonData<LinkAccountRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<SvcReturn>("LinkAccounts", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("LinkAccounts Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the generic counts.
        /// </summary>
        /// <returns>The generic counts.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pUserIds">P user identifiers.</param>
        public async Task<BIGenericCountReturn> GetGenericCounts(LocalAuth pAuth, List<long> pUserIds)
        {
            BIGenericCountReturn ret = new BIGenericCountReturn();
            GenericCountRequest request = new GenericCountRequest()
            {
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                CompanyId = pAuth.CompanyId
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();

            // The list reference is stored, not copied, but it is serialized two lines below
            // before the first await. The caller therefore regains control only after the payload
            // string exists, and later edits to the list cannot change what is sent. A null or
            // empty list is serialized as given.
            request.UserIds = pUserIds;

            CommonData<GenericCountRequest> Wrapper = new CommonData<GenericCountRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIGenericCountReturn>("GetGenericCounts", CommonDataString, pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<BIGenericCountReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetGenericCounts Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the form with data.
        /// </summary>
        /// <returns>The form with data.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pFormDataId">P form data identifier.</param>
        public async Task<BIFormReturn> GetFormWithData(LocalAuth pAuth, long pFormDataId, long pCustomerId)
        {
            BIFormReturn ret = new BIFormReturn();
            GetCustomerFormRequest request = new GetCustomerFormRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            // Both ids go into the request unchanged, and neither is checked for zero or negative
            // values here.
            request.FormDataId = pFormDataId;
            request.CustomerId = pCustomerId;
      

            CommonData<GetCustomerFormRequest> Wrapper = new CommonData<GetCustomerFormRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIFormReturn>("GetFormWithData", CommonDataString, pAuth);
            try
            {
                ret = JsonConvert.DeserializeObject<BIFormReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetFormWithData Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Signup forms need no LocalAuth: the request carries only a company id and a session
        /// guid, sets no Lang, and is sent through the MakeRequest overload without auth. The reply
        /// is parsed as a JSON array of strings. On failure the exception is written to the
        /// console, not MasterLogger, and the empty list is returned, so an empty result can mean
        /// either no forms or a failed parse.
        /// </summary>
        public async Task<List<string>> GetFormsForSignup(long companyId, string pSessionGuid)
        {
            List<string> ret = new List<string>();
            GetFormsForSignupRequest request = new GetFormsForSignupRequest()
            {
                CompanyId = companyId,
                SessionGuid = pSessionGuid
            };

            CommonData<GetFormsForSignupRequest> Wrapper = new CommonData<GetFormsForSignupRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<SvcReturn>("GetFormsForSignup", CommonDataString);
            try
            {
                ret = JsonConvert.DeserializeObject<List<string>>(result);
            }
            catch (Exception ex)
            {
               Console.WriteLine(ex);
            }
            return ret;
        }
        /// <summary>
        /// Posts the form answers.
        /// </summary>
        /// <returns>The form answers.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pRequest">P request.</param>
        public async Task<BIFormReturn> PostFormAnswers(LocalAuth pAuth, SubmitCustomerFormRequest pRequest)
        {
            BIFormReturn ret = new BIFormReturn();

           
            // The caller's pRequest object is modified in place. CompanyId, AppId, UserName,
            // Password and Lang overwrite whatever the caller had set, and the object keeps these
            // values after the call returns. The answers and any other fields are sent exactly as
            // the caller filled them.
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;

            pRequest.Lang = LanguageHelper.GetDeviceLanguage();
         

            CommonData<SubmitCustomerFormRequest> Wrapper = new CommonData<SubmitCustomerFormRequest>(pRequest);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIFormReturn>("PostFormAnswers", CommonDataString, pAuth);
            try
            {
                ret = JsonConvert.DeserializeObject<BIFormReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("PostFormAnswers Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Submits the form.
        /// </summary>
        /// <returns>The form.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pFormDataId">P form data identifier.</param>
        public async Task<BIFormReturn> SubmitForm(LocalAuth pAuth, long pFormDataId)
        {
            BIFormReturn ret = new BIFormReturn();
            SubmitCustomerFormRequest request = new SubmitCustomerFormRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            // Submitting reuses SubmitCustomerFormRequest with Submit set to true and only
            // FormDataId as payload. No answers are carried by this request; PostFormAnswers is
            // the path that sends the same request type filled with the caller's answer data.
            request.Submit = true;
            request.FormDataId = pFormDataId;

            CommonData<SubmitCustomerFormRequest> Wrapper = new CommonData<SubmitCustomerFormRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIFormReturn>("SubmitForm", CommonDataString, pAuth);
            try
            {
                ret = JsonConvert.DeserializeObject<BIFormReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("SubmitForm Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Uploads the form image.
        /// </summary>
        /// <returns>The form image.</returns>
        /// <param name="auth">Auth.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="filename">Filename.</param>
        /// <param name="mimeType">MIME type.</param>
        /// <param name="bytes">Bytes.</param>
        /// <param name="pAnswerId">P answer identifier.</param>
        /// <param name="pPhotoId">P photo identifier.</param>
        public async Task<BIFormReturn> UploadFormImage(LocalAuth auth, WebServiceUploadCallbacks callback, string filename, string mimeType, byte[] bytes, long pAnswerId, long pPhotoId)
        {
            BIFormReturn ret = new BIFormReturn();

            Dictionary<string, string> extraRequestData = new Dictionary<string, string>();

            // Uses the same form-field credential pattern as UploadPhotoFor, but the reply is
            // parsed as BIFormReturn instead of SvcReturn.
            extraRequestData.Add("pUserName", auth.UserName);
            extraRequestData.Add("pPassword", auth.Password);
            extraRequestData.Add("pCompanyId", auth.CompanyId.ToString());
            // Both ids are always added, even when zero, and pPhotoId travels under the key
            // "pImageId", not "pPhotoId".
            extraRequestData.Add("pAnswerId", pAnswerId.ToString());
            extraRequestData.Add("pImageId", pPhotoId.ToString());

            string result = await mWebService.MakeUploadRequest(auth, callback, "UploadFormImage", filename, mimeType, bytes, extraRequestData);

            try
            {
                ret = JsonConvert.DeserializeObject<BIFormReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("UploadFormImage Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the images for answer.
        /// </summary>
        /// <returns>The images for answer.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="pFormDataId">P form data identifier.</param>
        /// <param name="pQuestionId">P question identifier.</param>
        /// <param name="pAnswerId">P answer identifier.</param>
        public async Task<BIFormReturn> GetImagesForAnswer(LocalAuth pAuth, long pFormDataId,long pCustomerId, long pQuestionId, long pAnswerId)
        {
            BIFormReturn ret = new BIFormReturn();
            GetCustomerFormImagesRequest request = new GetCustomerFormImagesRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password
            };

            request.Lang = LanguageHelper.GetDeviceLanguage();
            // The parameters arrive in the order form-data id, customer id, question id, answer
            // id, and all four are long. A positional mix-up by a caller compiles silently, so
            // named arguments make calls easier to check. Each field below is assigned by name, so
            // the order of these lines does not matter.
            request.FormDataId = pFormDataId;
            request.CustomerId = pCustomerId;
            request.AnswerId = pAnswerId;
            request.QuestionId = pQuestionId;

            CommonData<GetCustomerFormImagesRequest> Wrapper = new CommonData<GetCustomerFormImagesRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIFormReturn>("GetImagesForAnswer", CommonDataString, pAuth);
            try
            {
                ret = JsonConvert.DeserializeObject<BIFormReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetImagesForAnswer Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the company profile UA.
        /// </summary>
        /// <returns>The company profile UA.</returns>
        /// <param name="pCompanyId">P company identifier.</param>
        public async Task<BICompanyReturn> GetCompanyProfileUA(long pCompanyId)
        {
            BICompanyReturn ret = new BICompanyReturn();
            // No LocalAuth is involved. Only the company id and language are set, and MakeRequest
            // is called without auth, so no credentials are read or sent.
            CompanyProfileRequest request = new CompanyProfileRequest();

            request.CompanyId = pCompanyId;
            request.Lang = LanguageHelper.GetDeviceLanguage();

            CommonData<CompanyProfileRequest> Wrapper = new CommonData<CompanyProfileRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BICompanyReturn>("GetCompanyProfileUA", CommonDataString);
            try
            {
                ret = JsonConvert.DeserializeObject<BICompanyReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetCompanyProfileUA Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the services UA.
        /// </summary>
        /// <returns>The services UA.</returns>
        /// <param name="pCompanyId">P company identifier.</param>
        public async Task<BIServiceReturn> GetServicesUA(long pCompanyId)
        {
            BIServiceReturn ret = new BIServiceReturn();
            // Like GetCompanyProfileUA, this reads no credentials. The company id alone selects
            // whose services are requested, and the reply is parsed into BIServiceReturn.
            GetServicesRequest request = new GetServicesRequest();

            request.CompanyId = pCompanyId;
            request.Lang = LanguageHelper.GetDeviceLanguage();

            CommonData<GetServicesRequest> Wrapper = new CommonData<GetServicesRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIServiceReturn>("GetServicesUA", CommonDataString);
            try
            {
                ret = JsonConvert.DeserializeObject<BIServiceReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetServicesUA Failed", ex);
            }
            return ret;
        }

        /// <summary>
        /// Gets the service UA.
        /// </summary>
        /// <returns>The service UA.</returns>
        /// <param name="pServiceId">P service identifier.</param>
        public async Task<BIServiceReturn> GetServiceUA(long pServiceId)
        {
            BIServiceReturn ret = new BIServiceReturn();
            // Only ServiceId and Lang are set, with no company id. The reply uses the same
            // BIServiceReturn type as GetServicesUA, so callers read a single service through the
            // same shape as a list.
            GetServiceRequest request = new GetServiceRequest();

            request.ServiceId = pServiceId;
            request.Lang = LanguageHelper.GetDeviceLanguage();

            CommonData<GetServiceRequest> Wrapper = new CommonData<GetServiceRequest>(request);

            string CommonDataString = JsonConvert.SerializeObject(Wrapper, mMicrosoftDateFormatSettings);

            string result = await mWebService.MakeRequest<BIServiceReturn>("GetServiceUA", CommonDataString);
            try
            {
                ret = JsonConvert.DeserializeObject<BIServiceReturn>(result);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetServiceUA Failed", ex);
            }
            return ret;
        }
    }
}
