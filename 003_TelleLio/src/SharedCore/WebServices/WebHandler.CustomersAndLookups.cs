/*
 * Wraps the server operations for customers, staff, profile changes, customer notes and reference
 * lookups as async methods on the shared web handler. Nearly every method follows one path. It
 * copies company, app, user name and password from the LocalAuth and adds the device language. It
 * wraps the request in a JSON object whose single key names the request type, sends it through
 * mWebService.MakeRequest under an operation name, and parses the reply into a typed return
 * object. The methods share mWebService and mMicrosoftDateFormatSettings with the rest of the
 * partial class and keep no state of their own, so they can be called in any order. Parse failures
 * are logged and yield the default instance built at the top of each method, while exceptions from
 * MakeRequest are not caught here and reach the caller.
 */
using System;
using System.Net.Http;

using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Telephony;

using System.Threading.Tasks;
using System.Collections.Generic;

using TelleLio.Models.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SharedCore.Helpers;
using TelleLio.Models.RequestModels.Impl;
using SharedCore.AuthServices;
using Xamarin.Auth;

namespace SharedCore.WebServices
{
    public partial class WebHandler
    {

        #region user actions

        /// <summary>
        /// Requests profile photos for the given user ids in one call. The list goes out as
        /// TargetUserIds exactly as passed, so an empty or null list is sent as is and the server
        /// decides what comes back.
        /// </summary>
        public async Task<BIUserReturn> GetProfilePhotosFor(LocalAuth pAuth, List<long> pUserIds)
        {
            // This pre-built empty result is what the caller gets back when the reply cannot be
            // parsed, so in that case callers receive an object rather than an exception.
            BIUserReturn ret = new BIUserReturn();
            GetProfilesRequest req = new GetProfilesRequest()
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = LanguageHelper.GetDeviceLanguage(),
                TargetUserIds = pUserIds,
            };

            // The anonymous object puts the request under a "GetProfilesRequest" property, e.g.
            // {"GetProfilesRequest":{"CompanyId":...}}, and the serializer settings fix how any
            // dates are written.
            string requestString = JsonConvert.SerializeObject(new { GetProfilesRequest = req }, mMicrosoftDateFormatSettings);
            // This await sits outside the try block, so any exception thrown by MakeRequest
            // propagates to the caller instead of being logged here.
            string result = await mWebService.MakeRequest<BIUserReturn>("GetProfilePhotosFor", requestString, pAuth, true);

            try
            {
                // A successful parse replaces the default instance, so whatever the parser yields
                // is returned unchanged.
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                // Only parsing errors land here. The method then falls through and returns the
                // empty instance created above.
                SharedCore.Helper.MasterLogger.LogMsg("GetProfilePhotosFor Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// Deletes a customer profile with the given reason. The optional id defaults to 0, not
        /// null, so omitting it sends CustomerId 0. Only an explicit null makes the method fall
        /// back to the signed-in user's id.
        /// </summary>
        public async Task<BIUserReturn> DeleteProfile(LocalAuth pAuth, string pDeleteReason, long? pCustomerId = 0)
        {
            BIUserReturn ret = new BIUserReturn();

            DeleteProfileRequest req = new DeleteProfileRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.Reason = pDeleteReason;
            // Example: DeleteProfile(auth, "moved") sends CustomerId 0, DeleteProfile(auth,
            // "moved", 42) sends 42, and DeleteProfile(auth, "moved", null) sends auth.UserId.
            if (pCustomerId != null)
            {
                req.CustomerId = (long)pCustomerId;
            }
            else
            {
                req.CustomerId = pAuth.UserId;
            }
            
            // The envelope key matches the request type name, so renaming it changes the JSON
            // property the server receives.
            string requestString = JsonConvert.SerializeObject(new { DeleteProfileRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIUserReturn>("DeleteProfile", requestString, pAuth, true);

            try
            {
                // A reply that parses is returned even when it reports failure, so callers have to
                // inspect the returned object themselves.
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("DeleteProfile Failed", exp);
            }

            return ret;
        }


        /// <summary>
        /// Changes the signed-in user's email. Only Email is set beyond credentials and language,
        /// so the other UpdateProfileRequest fields keep the request type's defaults.
        /// </summary>
        public async Task<BIUserReturn> UpdateMyEmail(LocalAuth pAuth, string pEmail)
        {
            BIUserReturn ret = new BIUserReturn();

            UpdateProfileRequest req = new UpdateProfileRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.Email = pEmail;

            // This is the same UpdateProfileRequest envelope that UpdateAllergiesFor uses, but it
            // is sent under the UpdateMyEmail operation.
            string requestString = JsonConvert.SerializeObject(new { UpdateProfileRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIUserReturn>("UpdateMyEmail", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("UpdateMyEmail Failed", exp);
            }

            return ret;
        }

        // to get Staff
        public async Task<BICompanyReturn> GetCompanyStaff(LocalAuth pAuth)
        {
            // The request carries only credentials and language, so the company whose staff is
            // returned comes from pAuth.CompanyId.
            BICompanyReturn ret = new BICompanyReturn();

            CompanyProfileRequest req = new CompanyProfileRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();

            string requestString = JsonConvert.SerializeObject(new { CompanyProfileRequest = req }, mMicrosoftDateFormatSettings);
            // The request body is identical to the one in GetCompanyStaffNoServices. Only the
            // operation name differs, so what each variant includes is decided by the server.
            string result = await mWebService.MakeRequest<BICompanyReturn>("GetCompanyStaff", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BICompanyReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetCompanyStaff Failed", exp);
            }

            return ret;
        }

        // to get Staff
        public async Task<BICompanyReturn> GetCompanyStaffNoServices(LocalAuth pAuth)
        {
            // Construction is identical to GetCompanyStaff, so the two should be kept in step when
            // the request shape changes.
            BICompanyReturn ret = new BICompanyReturn();

            CompanyProfileRequest req = new CompanyProfileRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();

            string requestString = JsonConvert.SerializeObject(new { CompanyProfileRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BICompanyReturn>("GetCompanyStaffNoServices", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BICompanyReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetCompanyStaffNoServices Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// Creates a customer from a request the caller has built. Only the credential and language
        /// fields are filled here, and the customer data is sent exactly as the caller set it.
        /// </summary>
        public async Task<BIUserReturn> CreateCustomer(LocalAuth pAuth, CreateCustomerRequest pRequest)
        {
            BIUserReturn ret = new BIUserReturn();

            // These assignments change the caller's pRequest instance.
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            // Serialization runs after the fields are set, so the outgoing JSON carries the
            // credentials from pAuth even if pRequest held other values before the call.
            string requestString = JsonConvert.SerializeObject(new { CreateCustomerRequest = pRequest }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIUserReturn>("CreateCustomer", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("CreateCustomer Failed", exp);
            }

            return ret;
        }


        /// <summary>
        /// Fetches customers with a request that carries no filter or change date, unlike
        /// GetCachedCustomers and GetFilteredCustomers.
        /// </summary>
        public async Task<BIUserReturn> GetCustomers(LocalAuth pAuth)
        {
            BIUserReturn ret = new BIUserReturn();

            GetCustomersRequest req = new GetCustomersRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();

            string requestString = JsonConvert.SerializeObject(new { GetCustomersRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIUserReturn>("GetCustomers", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetCustomers Failed", exp);
            }

            return ret;
        }

        // to get the cached customers
        public async Task<BIUserReturn> GetCachedCustomers(LocalAuth pAuth, DateTime? pLastChange = null)
        {
            // pLastChange defaults to null and is sent as LastChange. Calling without it asks
            // GetCachedCustomersV2 with no cut-off date, and a passed date reaches the server as
            // given.
            BIUserReturn ret = new BIUserReturn();

            GetCustomersRequest req = new GetCustomersRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.LastChange = pLastChange;

            // mMicrosoftDateFormatSettings decides how LastChange is written, and it is the only
            // date field this file sets on a request.
            string requestString = JsonConvert.SerializeObject(new { GetCustomersRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIUserReturn>("GetCachedCustomersV2", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                // The log label names the V2 operation actually called rather than the method.
                SharedCore.Helper.MasterLogger.LogMsg("GetCachedCustomersV2 Failed", exp);
            }

            return ret;
        }

        // to get the number of cached customers
        public async Task<long?> GetCachedCustomersCount(LocalAuth pAuth)
        {
            // The result stays null unless a reply parses and reports success. Null therefore
            // covers a parse failure, a null reply object and an unsuccessful reply alike.
            long? rvalue = null;

            GetCustomersRequest req = new GetCustomersRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();

            string requestString = JsonConvert.SerializeObject(new { GetCustomersRequest = req }, mMicrosoftDateFormatSettings);
            // The reply is parsed as a full BIUserReturn, and only its UsersCount is kept.
            string result = await mWebService.MakeRequest<BIUserReturn>("GetCachedCustomersCount", requestString, pAuth, true);

            try
            {
                BIUserReturn ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
                // Example: a reply with Success false and UsersCount 5 still returns null, while
                // Success true with UsersCount 5 returns 5.
                if (ret != null && ret.Success)
                {
                    rvalue = ret.UsersCount;
                }
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetCachedCustomersCount Failed", exp);
            }

            return rvalue;
        }

        // to get the filtered customers
        public async Task<BIUserReturn> GetFilteredCustomers(LocalAuth pAuth, GetCustomersRequest pRequest)
        {
            // The caller supplies the filter fields in pRequest. Credential and language fields
            // are overwritten on that same object before sending, so a reused request keeps these
            // values afterwards.
            BIUserReturn ret = new BIUserReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            string requestString = JsonConvert.SerializeObject(new { GetCustomersRequest = pRequest }, mMicrosoftDateFormatSettings);
            // This uses the GetCustomersRequest key, the same envelope as GetCustomers, with the
            // filters carried in pRequest's other fields.
            string result = await mWebService.MakeRequest<BIUserReturn>("GetFilteredCustomers", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetFilteredCustomers Failed", exp);
            }

            return ret;
        }



        /// <summary>
        /// Loads one customer by id. pClientId is copied into CustomerId unchanged, including 0 or
        /// a negative value.
        /// </summary>
        public async Task<BIUserReturn> GetCustomer(LocalAuth pAuth, long pClientId)
        {
            BIUserReturn ret = new BIUserReturn();

            GetCustomerRequest req = new GetCustomerRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.CustomerId = pClientId;

            string requestString = JsonConvert.SerializeObject(new { GetCustomerRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIUserReturn>("GetCustomer", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetCustomer Failed", exp);
            }

            return ret;
        }


        public async Task<BIUserReturn> GetCustomerPaymentMFor(LocalAuth pAuth, long pClientId)
        {
            BIUserReturn ret = new BIUserReturn();

            // The customer id is the only field set beyond credentials and language, and the
            // envelope key repeats the request type name.
            GetCustomerPaymentMRequest req = new GetCustomerPaymentMRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.CustomerId = pClientId;

            string requestString = JsonConvert.SerializeObject(new { GetCustomerPaymentMRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIUserReturn>("GetCustomerPaymentMFor", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetCustomerPaymentMFor Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// Reads the notes for one customer, reusing GetCustomerRequest because only a customer id
        /// is needed.
        /// </summary>
        public async Task<BICustomerNoteReturn> GetNotesFor(LocalAuth pAuth, long pClientId)
        {
            BICustomerNoteReturn ret = new BICustomerNoteReturn();

            GetCustomerRequest req = new GetCustomerRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.CustomerId = pClientId;

            string requestString = JsonConvert.SerializeObject(new { GetCustomerRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BICustomerNoteReturn>("GetNotesFor", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BICustomerNoteReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetNotesFor Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// The create, delete and update note methods build the same CustomerNoteRequest around the
        /// caller's note and differ only in operation name, so the note object decides which note
        /// is affected.
        /// </summary>
        public async Task<BICustomerNoteReturn> CreateNote(LocalAuth pAuth, BICustomerNote pNote)
        {
            BICustomerNoteReturn ret = new BICustomerNoteReturn();

            CustomerNoteRequest req = new CustomerNoteRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            // The note is attached by reference, so its field values at serialization time below
            // are what gets sent.
            req.CustomerNote = pNote;

            string requestString = JsonConvert.SerializeObject(new { CustomerNoteRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BICustomerNoteReturn>("CreateNote", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BICustomerNoteReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("CreateNote Failed", exp);
            }

            return ret;
        }

        public async Task<BICustomerNoteReturn> DeleteNote(LocalAuth pAuth, BICustomerNote pNote)
        {
            // The body matches CreateNote exactly. Only the DeleteNote operation name tells the
            // server to remove rather than add.
            BICustomerNoteReturn ret = new BICustomerNoteReturn();

            CustomerNoteRequest req = new CustomerNoteRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.CustomerNote = pNote;

            string requestString = JsonConvert.SerializeObject(new { CustomerNoteRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BICustomerNoteReturn>("DeleteNote", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BICustomerNoteReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("DeleteNote Failed", exp);
            }

            return ret;
        }

        public async Task<BICustomerNoteReturn> UpdateNote(LocalAuth pAuth, BICustomerNote pNote)
        {
            // The body is again the same, this time sent under the UpdateNote operation.
            BICustomerNoteReturn ret = new BICustomerNoteReturn();

            CustomerNoteRequest req = new CustomerNoteRequest();
            req.CompanyId = pAuth.CompanyId;
            req.AppId = pAuth.AppId;
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.CustomerNote = pNote;

            string requestString = JsonConvert.SerializeObject(new { CustomerNoteRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BICustomerNoteReturn>("UpdateNote", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BICustomerNoteReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("UpdateNote Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// Stamps credentials and language onto the caller's UpdateProfileRequest and sends it
        /// under UpdateAllergiesFor. The allergy data is whatever the caller placed in the request.
        /// </summary>
        public async Task<BIUserReturn> UpdateAllergiesFor(LocalAuth pAuth, UpdateProfileRequest pRequest)
        {
            BIUserReturn ret = new BIUserReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            string requestString = JsonConvert.SerializeObject(new { UpdateProfileRequest = pRequest }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIUserReturn>("UpdateAllergiesFor", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("UpdateAllergiesFor Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// Stamps credentials and language onto the caller's UpdateNotificationsRequest in place
        /// and sends it, so the notification settings come entirely from pRequest.
        /// </summary>
        public async Task<BIUserReturn> UpdateNotifications(LocalAuth pAuth, UpdateNotificationsRequest pRequest)
        {
            BIUserReturn ret = new BIUserReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            string requestString = JsonConvert.SerializeObject(new { UpdateNotificationsRequest = pRequest }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIUserReturn>("UpdateNotifications", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("UpdateNotifications Failed", exp);
            }

            return ret;
        }

        #endregion

        #region system actions

        /// <summary>
        /// Builds the request as a JObject instead of a typed request class, with the lookup
        /// category passed as Type.
        /// </summary>
        public async Task<BILookupReturn> GetLookups(LocalAuth pAuth, string pLookupType)
        {
            BILookupReturn ret = new BILookupReturn();

            var request = new JObject
            {
                ["CompanyId"] = pAuth.CompanyId,
                ["AppId"] = pAuth.AppId,
                ["UserName"] = pAuth.UserName,
                ["Password"] = pAuth.Password,
                ["Type"] = pLookupType,
                ["Lang"] = LanguageHelper.GetDeviceLanguage(),
            };

            // Wrapping by hand gives the same {"GetLookupsRequest":{...}} shape that the typed
            // methods get from anonymous objects.
            JObject requestObj = new JObject
            {
               { "GetLookupsRequest", request }
            };

            // JObject.ToString() writes indented JSON and does not apply
            // mMicrosoftDateFormatSettings. None of these values is a date.
            string requestString = requestObj.ToString();
            string result = await mWebService.MakeRequest<BILookupReturn>("GetLookups", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BILookupReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetLookups Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// Fetches the country list without credentials. The body is a bare object holding only
        /// pLang, not wrapped under a request key.
        /// </summary>
        public async Task<BICountryReturn> GetCountries()
        {
            BICountryReturn ret = new BICountryReturn();

            var request = new JObject
            {
                ["pLang"] = LanguageHelper.GetDeviceLanguage(),
            };

            string requestString = request.ToString();
            // No LocalAuth is passed here, so this method needs no signed-in user and its request
            // carries no credentials.
            string result = await mWebService.MakeRequest<BICountryReturn>("GetCountries", requestString, null, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BICountryReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetCountries Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// Uses the same unwrapped pLang body and null auth as GetCountries, but parses the reply
        /// into BILookupReturn.
        /// </summary>
        public async Task<BILookupReturn> GetTimeZones()
        {
            BILookupReturn ret = new BILookupReturn();

            var request = new JObject
            {
                ["pLang"] = LanguageHelper.GetDeviceLanguage(),
            };

            string requestString = request.ToString();
            string result = await mWebService.MakeRequest<BILookupReturn>("GetTimeZones", requestString, null, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BILookupReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetTimeZones Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// Sends user name, password, company and language but no AppId, unlike the other
        /// credentialed requests in this file.
        /// </summary>
        public async Task<BIGenderReturn> GetGenders(LocalAuth pAuth)
        {
            BIGenderReturn ret = new BIGenderReturn();

            GetGendersRequest req = new GetGendersRequest();
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.CompanyId = pAuth.CompanyId;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.Lang = LanguageHelper.GetDeviceLanguage();

            string requestString = JsonConvert.SerializeObject(new {GetGendersRequest = req }, mMicrosoftDateFormatSettings);
            string result = await mWebService.MakeRequest<BIGenderReturn>("GetGenders", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIGenderReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetGenders Failed", exp);
            }

            return ret;
        }

        public async Task<BIGenderReturn> GetAllGenders(LocalAuth pAuth)
        {
            BIGenderReturn ret = new BIGenderReturn();

            GetGendersRequest req = new GetGendersRequest();
            req.UserName = pAuth.UserName;
            req.Password = pAuth.Password;
            req.CompanyId = pAuth.CompanyId;
            req.Lang = LanguageHelper.GetDeviceLanguage();
            req.Lang = LanguageHelper.GetDeviceLanguage();

            string requestString = JsonConvert.SerializeObject(new { GetGendersRequest = req }, mMicrosoftDateFormatSettings);
            // The request matches GetGenders but is sent under GetAllGenders, so how the two lists
            // differ is decided by the server.
            string result = await mWebService.MakeRequest<BIGenderReturn>("GetAllGenders", requestString, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIGenderReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("GetGenders Failed", exp);
            }

            return ret;
        }

        /// <summary>
        /// Requests file content for a resource. The type, id and start index go out unchanged as
        /// Type, Id and StartIndex in a hand-built JObject.
        /// </summary>
        public async Task<BIResourceReturn> DownloadFile(LocalAuth pAuth, long pResourceType, long pResourceId, int pStartIndex)
        {
            BIResourceReturn ret = new BIResourceReturn();

            var request = new JObject
            {
                ["CompanyId"] = pAuth.CompanyId,
                ["AppId"] = pAuth.AppId,
                ["UserName"] = pAuth.UserName,
                ["Password"] = pAuth.Password,
                ["Lang"] = LanguageHelper.GetDeviceLanguage(),
                ["Type"] = pResourceType,
                ["Id"] = pResourceId,
                ["StartIndex"] = pStartIndex,
            };

            JObject requestObj = new JObject
            {
               { "DownloadFileRequest", request }
            };

            // The JObject is handed to MakeRequest directly rather than as a string. The operation
            // called is DownloadFileV2, while the log entry below uses the DownloadFile label.
            string result = await mWebService.MakeRequest<BIResourceReturn>("DownloadFileV2", requestObj, pAuth, true);

            try
            {
                ret = JsonConvert.DeserializeObject<BIResourceReturn>(result);
            }
            catch (Exception exp)
            {
                SharedCore.Helper.MasterLogger.LogMsg("DownloadFile Failed", exp);
            }

            return ret;
        }
        #endregion
    }
}
