/*
 * Builds JSON request bodies for login, registration, password, device and profile service calls
 * and turns the replies into model objects. Most methods put their fields inside an outer object
 * named after the request, either built by hand with JObject or by serializing a request model
 * through an anonymous wrapper. They pass that body to the shared WebServiceBase instance's
 * MakeRequest and deserialize the returned string themselves. Login instead posts with its own
 * HttpClient and copies the "Token" response header into the static WebServiceBase.AuthToken,
 * which Logout later clears; UpdateDeviceId sets the static Device and PreviousDeviceID fields
 * first. A deserialization failure is logged and the method returns the default it set up, but
 * exceptions from MakeRequest itself are not caught here.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using System.Text;
using TelleLio.Models.Models;
using System.Net.Http;
using Newtonsoft.Json;
using SharedCore.Helper;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using TelleLio.Models.RequestModels.Impl;
using SharedCore.Helpers;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Android.Net;
using Newtonsoft.Json.Serialization;
using SharedCore.JsonSerializers;
using TelleLio.Models.Enums;
using SharedCore.AuthServices;
using SharedCore.SharedExtensions;


namespace SharedCore.WebServices
{
    public partial class WebHandler
    {
        /// <summary>
        /// The one shared instance exposed through Instance. The public constructor can still
        /// create more instances, and each of them shares mWebService because that field is static.
        /// </summary>
        static readonly WebHandler _instance;
        /// <summary>
        /// Static, so every WebHandler, whether Instance or one built with new, sends through this
        /// same WebServiceBase object.
        /// </summary>
        static WebServiceBase mWebService;
        public WebHandler()
        {

        }

        /// <summary>
        /// The runtime runs this once, before the type is first used, so Instance and mWebService
        /// are ready before any request method can run.
        /// </summary>
        static WebHandler()
        {
            _instance = new WebHandler();
            mWebService = new WebServiceBase();
        }
        /// <summary>
        /// Used only by methods that serialize a request model or anonymous wrapper; bodies built
        /// as JObject and sent with ToString do not use these settings. With MicrosoftDateFormat a
        /// DateTime is written in the "\/Date(milliseconds)\/" form, so the UTC Unix epoch becomes
        /// "\/Date(0)\/".
        /// </summary>
        JsonSerializerSettings mMicrosoftDateFormatSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter> { new IsoTimeSpanConverter() },
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
        };

        public static WebHandler Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Sends {"LoginRequest":{...}} straight to the endpoint instead of going through
        /// MakeRequest, and hashes the password with LocalAuth.HashPassword first. AppId equals the
        /// company id only in a branded app; for company 42 that gives AppId 42 when branded and 0
        /// otherwise. Returns null when the call throws.
        /// </summary>
        public async Task<SvcReturn> Login(long pCompanyId, string pUserName, string pPassword, string pDeviceId, string pDeviceType, long pAuthType)
        {
            SvcReturn ret = null;
            JObject innerObject = new JObject
            {
                new JProperty("CompanyId", pCompanyId),
                new JProperty("AppId", SharedConfig.AppType == AppType.Branded ? pCompanyId : 0),
                new JProperty("UserName", pUserName),
                new JProperty("Password", LocalAuth.HashPassword(pPassword)),
                new JProperty("DeviceId", pDeviceId),
                new JProperty("DeviceType", pDeviceType),
                new JProperty("AuthType", pAuthType),
                new JProperty("Lang", LanguageHelper.GetDeviceLanguage())
            };

            JObject jsonObject = new JObject
            {
                new JProperty("LoginRequest", innerObject)
            };

            string methodName = "Login";
            // Clears the shared token before logging in, so if this login fails no token from an
            // earlier session stays in WebServiceBase. The device id is recorded before the
            // request is sent.
            WebServiceBase.AuthToken = "";
            WebServiceBase.Device = pDeviceId;

            string result = "";
            try
            {
                HttpClient client = new HttpClient();
                // The request goes through TimeoutHandler wrapped around the Android native
                // handler. The 30 second limit is set both on the client and on the request
                // through SetTimeout.
                client = new HttpClient(new TimeoutHandler(new Xamarin.Android.Net.AndroidClientHandler()));

                // Relative URI rules apply. If ServiceEndpoint ends with a slash, "Login/" is
                // appended after it. If it does not, the last path segment of the endpoint is
                // replaced by "Login/".
                client.BaseAddress = new Uri($"{SharedConfig.ServiceEndpoint}");
                client.Timeout = TimeSpan.FromSeconds(30);
                HttpRequestMessage request =
                    new HttpRequestMessage(HttpMethod.Post, methodName + @"/");
                request.SetTimeout(TimeSpan.FromSeconds(30));
                request.Content = new StringContent(jsonObject.ToString(), Encoding.UTF8, "application/json");

                // The HTTP status code is never checked, so the body is read and deserialized for
                // error responses too.
                var resultReq = client.SendAsync(request);
                var r = await resultReq;
                result = await r.Content.ReadAsStringAsync();
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
                // The token header is looked at only when the body is non-empty.
                if (!string.IsNullOrEmpty(result))
                {
                    var headers = r.Headers;
                    IEnumerable<string> myHeaderValues;
                    string secondToken = "";
                    // Only the first "Token" header value is used. It goes both into the returned
                    // object and into the static AuthToken, which is shared state that later calls
                    // through WebServiceBase can see.
                    if (headers.TryGetValues("Token", out myHeaderValues))
                    {
                        secondToken = myHeaderValues.First();
                        ret.Token = secondToken;
                        WebServiceBase.AuthToken = secondToken;
                    }
                }

            }
            catch (Exception re)
            {
                // Network errors, timeouts and JSON errors all end here. ret stays null unless
                // deserialization succeeded before the failure.
                MasterLogger.LogMsg("Exception(Make Request)", re);
            }
            return ret;
        }

        internal async Task UpdateDeviceId(LocalAuth auth)
        {
        }

        /// <summary>
        /// Searches companies without credentials: no LocalAuth is passed, Nonce and Sign are sent
        /// as null, AppId is fixed at 0 and OTP at false. MakeRequest is called with SvcReturn as
        /// its type argument, but the string it returns is parsed here as a list of CompanyDto.
        /// </summary>
        public async Task<List<CompanyDto>> GetCompanies(string searchText, string city, string country, double lat, double lng)
        {
            List<CompanyDto> ret = new List<CompanyDto>();

            JObject innerObject = new JObject
            {
                new JProperty("SearchText", searchText),
                new JProperty("City", city),
                new JProperty("Country", country),
                new JProperty("Latitude", lat),
                new JProperty("Longitude", lng),
                new JProperty("Nonce", null),
                new JProperty("Sign", null),
                new JProperty("AppId", 0),
                new JProperty("Lang", LanguageHelper.GetDeviceLanguage()),
                new JProperty("OTP", false),

            };

            JObject jsonObject = new JObject
            {
                new JProperty("SearchCompanyRequest", innerObject)
            };

            var result = await mWebService.MakeRequest<SvcReturn>("GetCompaniesByNameOrId", jsonObject.ToString(), null, true);
            try
            {
                // If the result string is null, Json.NET throws. The catch logs it, and the empty
                // list created above is returned instead of null.
                ret = JsonConvert.DeserializeObject<List<CompanyDto>>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("Logout Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Sends pAuth.Password as LocalAuth stores it, without calling HashPassword, and passes
        /// pAuth on to MakeRequest.
        /// </summary>
        public async Task<SvcReturn> Logout(LocalAuth pAuth, string pDeviceId)
        {
            SvcReturn ret = new SvcReturn();

            JObject innerObject = new JObject();
            innerObject.Add(new JProperty("CompanyId", pAuth.CompanyId));
            innerObject.Add(new JProperty("AppId", SharedConfig.AppType == AppType.Branded ? pAuth.CompanyId : 0));
            innerObject.Add(new JProperty("UserName", pAuth.UserName));
            innerObject.Add(new JProperty("Password", pAuth.Password));
            innerObject.Add(new JProperty("DeviceId", pDeviceId));
            innerObject.Add(new JProperty("Lang", LanguageHelper.GetDeviceLanguage()));

            JObject jsonObject = new JObject
            {
                new JProperty("LogoutRequest", innerObject)
            };

            var result = await mWebService.MakeRequest<SvcReturn>("Logout", jsonObject.ToString(), pAuth, true);
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
                // The stored token is cleared through UpdateToken only when the reply parsed to a
                // non-null object. The shared AuthToken is cleared whenever deserialization did
                // not throw. If it threw, both tokens are left as they were.
                if (ret != null)
                {
                    pAuth.UpdateToken(pAuth.CompanyId, pAuth.UserName, "");
                }
                WebServiceBase.AuthToken = "";
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("Logout Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Overwrites CompanyId, AppId and Lang on the caller's request object, so the caller sees
        /// those changes afterwards. The anonymous wrapper serializes as
        /// {"ForgotPwdRequest":{...}}, the same outer shape the JObject-built methods produce.
        /// </summary>
        public async Task<SvcReturn> ForgotPassword(long pCompanyId, ForgotPwdRequest pRequest)
        {
            SvcReturn ret = new SvcReturn();
            pRequest.CompanyId = pCompanyId;
            pRequest.AppId = SharedConfig.AppType == AppType.Branded ? pCompanyId : 0;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            var line = new { ForgotPwdRequest = pRequest };
            var json = JsonConvert.SerializeObject(line, mMicrosoftDateFormatSettings);

            var result = await mWebService.MakeRequest<SvcReturn>("ForgotPwd", json, null, true);
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("ForgotPassword Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Takes AppId from pAuth rather than deriving it from SharedConfig.AppType. Both passwords
        /// are hashed before sending, and pToken is sent unchanged in the Token field.
        /// </summary>
        public async Task<SvcReturn> ChangePassword(LocalAuth pAuth, string pToken, string pOldPw, string pNewPw)
        {
            SvcReturn ret = new SvcReturn();

            JObject innerObject = new JObject();
            innerObject.Add(new JProperty("CompanyId", pAuth.CompanyId));
            innerObject.Add(new JProperty("AppId", pAuth.AppId));
            innerObject.Add(new JProperty("UserName", pAuth.UserName));
            innerObject.Add(new JProperty("OldPassword", LocalAuth.HashPassword(pOldPw)));
            innerObject.Add(new JProperty("NewPassword", LocalAuth.HashPassword(pNewPw)));
            innerObject.Add(new JProperty("Token", pToken));
            innerObject.Add(new JProperty("Lang", LanguageHelper.GetDeviceLanguage()));

            JObject jsonObject = new JObject
            {
                new JProperty("ChangePwdRequest", innerObject)
            };

            var result = await mWebService.MakeRequest<SvcReturn>("ChangePwd", jsonObject.ToString(), pAuth, true);
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("ChangePassword Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Builds the register body by hand. Birthday is added only when pBirthdate has a value and
        /// is formatted through StringFormatHelper. Other null string arguments are still added and
        /// become JSON nulls. No LocalAuth is passed, and the caller's authToken travels in the
        /// Token field.
        /// </summary>
        [Obsolete("Register is deprecated, please use RegisterAccount instead.")]
        public async Task<SvcReturn> Register(
            long accountType,
            string userName,
            string countryCode,
            string phoneNumber,
            string password,
            string fname,
            string lname,
            DateTime? pBirthdate,
            string email,
            string addr1,
            string addr2,
            string addr3,
            string city,
            string state,
            string country,
            string zip,
            string timezone,
            string referralCode,
            long companyId,
            string authToken)
        {
            SvcReturn ret = new SvcReturn();
            JObject innerObject = new JObject();
            innerObject.Add(new JProperty("AccountType", accountType));
            innerObject.Add(new JProperty("UserName", userName));
            innerObject.Add(new JProperty("Password", LocalAuth.HashPassword(password)));
            innerObject.Add(new JProperty("FirstName", fname));
            innerObject.Add(new JProperty("LastName", lname));
            if (pBirthdate.HasValue)
            {
                innerObject.Add(new JProperty("Birthday", StringFormatHelper.GetJsonFormatString(pBirthdate.Value)));
            }
            innerObject.Add(new JProperty("Email", email));

            innerObject.Add(new JProperty("CountryCode", countryCode));
            innerObject.Add(new JProperty("Phone", phoneNumber));

            innerObject.Add(new JProperty("Address1", addr1));
            innerObject.Add(new JProperty("Address2", addr2));
            innerObject.Add(new JProperty("Address3", addr3));
            innerObject.Add(new JProperty("City", city));
            innerObject.Add(new JProperty("State", state));
            innerObject.Add(new JProperty("Country", country));
            innerObject.Add(new JProperty("Zip", zip));

            innerObject.Add(new JProperty("TimeZone", timezone));
            innerObject.Add(new JProperty("ReferralCode", referralCode));

            innerObject.Add(new JProperty("CompanyId", companyId));
            // Same branded rule as Login: a generic app sends AppId 0 whatever companyId is.
            innerObject.Add(new JProperty("AppId", SharedConfig.AppType == AppType.Branded ? companyId : 0));

            innerObject.Add(new JProperty("PreferredLanguage", LanguageHelper.GetDeviceLanguage()));

            innerObject.Add(new JProperty("Token", authToken));


            JObject jsonObject = new JObject
            {
                new JProperty("RegisterRequest", innerObject)
            };

            var result = await mWebService.MakeRequest<SvcReturn>("Register", jsonObject.ToString(), null, true);
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("Register Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Posts to the same "Register" endpoint as Register, but serializes the model with
        /// mMicrosoftDateFormatSettings, so any DateTime fields use the \/Date(...)\/ form instead
        /// of StringFormatHelper's format.
        /// </summary>
        public async Task<SvcReturn> RegisterAccount(RegisterRequest pRequest)
        {
            SvcReturn ret = new SvcReturn();
            var line = new { RegisterRequest = pRequest };
            var json = JsonConvert.SerializeObject(line, mMicrosoftDateFormatSettings);

            var result = await mWebService.MakeRequest<SvcReturn>("Register", json, null, true);
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("Register Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// The activation token is a long here, so it goes out as a JSON number, unlike the string
        /// tokens in ChangePassword and Register.
        /// </summary>
        public async Task<SvcReturn> Activate(long pCompanyId, string pUserName, string pPassword, long pToken)
        {
            SvcReturn ret = new SvcReturn();

            JObject innerObject = new JObject();
            innerObject.Add(new JProperty("CompanyId", pCompanyId));
            innerObject.Add(new JProperty("AppId", SharedConfig.AppType == AppType.Branded ? pCompanyId : 0));
            innerObject.Add(new JProperty("UserName", pUserName));
            innerObject.Add(new JProperty("Password", LocalAuth.HashPassword(pPassword)));
            innerObject.Add(new JProperty("Token", pToken));
            innerObject.Add(new JProperty("Lang", LanguageHelper.GetDeviceLanguage()));

            JObject jsonObject = new JObject
            {
                new JProperty("ActivateRequest", innerObject)
            };

            var result = await mWebService.MakeRequest<SvcReturn>("Activate", jsonObject.ToString(), null, true);
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("Activate Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Same body as Activate without the Token field. It is sent with no LocalAuth.
        /// </summary>
        public async Task<SvcReturn> ResendActivation(long pCompanyId, string pUserName, string pPassword)
        {
            SvcReturn ret = new SvcReturn();

            JObject innerObject = new JObject();
            innerObject.Add(new JProperty("CompanyId", pCompanyId));
            innerObject.Add(new JProperty("AppId", SharedConfig.AppType == AppType.Branded ? pCompanyId : 0));
            innerObject.Add(new JProperty("UserName", pUserName));
            innerObject.Add(new JProperty("Password", LocalAuth.HashPassword(pPassword)));
            innerObject.Add(new JProperty("Lang", LanguageHelper.GetDeviceLanguage()));

            JObject jsonObject = new JObject
            {
                new JProperty("ResendActivationRequest", innerObject)
            };

            var result = await mWebService.MakeRequest<SvcReturn>("ResendActivation", jsonObject.ToString(), null, true);
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("ResendActivation Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// The request body carries no device value. The new and old tokens are placed only in
        /// WebServiceBase's static Device and PreviousDeviceID, and they stay set after the call
        /// whether or not it succeeds.
        /// </summary>
        public async Task<SvcReturn> UpdateDeviceId(LocalAuth pAuth, string oldToken, string newToken)
        {
            SvcReturn ret = new SvcReturn();
            UpdateDeviceRequest innerObject = new UpdateDeviceRequest();
            innerObject.CompanyId = pAuth.CompanyId;
            innerObject.AppId = pAuth.AppId;
            innerObject.UserName = pAuth.UserName;
            innerObject.Password = pAuth.Password;
            innerObject.Lang = LanguageHelper.GetDeviceLanguage();
            WebServiceBase.Device = newToken;
            WebServiceBase.PreviousDeviceID = oldToken;

            var line = new { UpdateDeviceRequest = innerObject };
            var json = JsonConvert.SerializeObject(line, mMicrosoftDateFormatSettings);

            var result = await mWebService.MakeRequest<SvcReturn>("UpdateDeviceId", json, pAuth, true);
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("UpdateDeviceId Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Identity fields come from pAuth, with Password sent as stored. The reply is parsed as
        /// BICompanyReturn, and a failed parse returns the empty instance created above.
        /// </summary>
        public async Task<BICompanyReturn> GetCompanyProfile(LocalAuth pAuth)
        {
            BICompanyReturn ret = new BICompanyReturn();

            JObject innerObject = new JObject();
            innerObject.Add(new JProperty("CompanyId", pAuth.CompanyId));
            innerObject.Add(new JProperty("AppId", pAuth.AppId));
            innerObject.Add(new JProperty("UserName", pAuth.UserName));
            innerObject.Add(new JProperty("Password", pAuth.Password));
            innerObject.Add(new JProperty("Lang", LanguageHelper.GetDeviceLanguage()));

            JObject jsonObject = new JObject
            {
                new JProperty("CompanyProfileRequest", innerObject)
            };

            var result = await mWebService.MakeRequest<BICompanyReturn>("GetCompanyProfile", jsonObject.ToString(), pAuth, true);
            try
            {
                ret = JsonConvert.DeserializeObject<BICompanyReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetCompanyProfile Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Copies pAuth's identity and the device language onto the caller's request, overwriting
        /// any values the caller had set, before wrapping it as UpdateCompanyProfileRequest.
        /// </summary>
        public async Task<BICompanyReturn> UpdateCompanyProfile(LocalAuth pAuth, UpdateCompanyProfileRequest pRequest)
        {
            BICompanyReturn ret = new BICompanyReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            var line = new { UpdateCompanyProfileRequest = pRequest };
            var json = JsonConvert.SerializeObject(line, mMicrosoftDateFormatSettings);

            var result = await mWebService.MakeRequest<BICompanyReturn>("UpdateCompanyProfile", json, pAuth, true);
            try
            {
                ret = JsonConvert.DeserializeObject<BICompanyReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("UpdateCompanyProfile Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Sends a bare {"CompanyId":n} with no outer request object and no credentials; for
        /// company 42 the body is {"CompanyId":42}.
        /// </summary>
        public async Task<BICompanyGenericReturn> ValidateForGenericApp(long pCompanyId)
        {
            var ret = new BICompanyGenericReturn();

            var line = new { CompanyId = pCompanyId };
            var json = JsonConvert.SerializeObject(line, mMicrosoftDateFormatSettings);
            var result = await mWebService.MakeRequest<BICompanyGenericReturn>("ValidateForGenericApp", json, null, true);
            try
            {
                ret = JsonConvert.DeserializeObject<BICompanyGenericReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("ValidateForGenericApp Failed", e);
            }
            return ret;
        }

        public async Task<BIUserReturn> GetMyProfile(LocalAuth pAuth)
        {
            BIUserReturn ret = new BIUserReturn();

            JObject innerObject = new JObject();
            innerObject.Add(new JProperty("CompanyId", pAuth.CompanyId));
            innerObject.Add(new JProperty("AppId", pAuth.AppId));
            innerObject.Add(new JProperty("UserName", pAuth.UserName));
            innerObject.Add(new JProperty("Password", pAuth.Password));
            innerObject.Add(new JProperty("Lang", LanguageHelper.GetDeviceLanguage()));

            JObject jsonObject = new JObject
            {
                new JProperty("GetMyProfileRequest", innerObject)
            };

            // Passes the JObject itself instead of its string, so a different MakeRequest overload
            // handles this call than the one the other methods use.
            var result = await mWebService.MakeRequest<BIUserReturn>("GetMyProfile", jsonObject, pAuth, true);
            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetMyProfile Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// Sends the same UpdateProfileRequest wrapper as UpdateProfileFor. The two methods differ
        /// only in the endpoint name and the log text.
        /// </summary>
        public async Task<BIUserReturn> UpdateMyProfile(LocalAuth pAuth, UpdateProfileRequest pRequest)
        {
            BIUserReturn ret = new BIUserReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            var line = new { UpdateProfileRequest = pRequest };
            var json = JsonConvert.SerializeObject(line, mMicrosoftDateFormatSettings);

            var result = await mWebService.MakeRequest<BIUserReturn>("UpdateMyProfile", json, pAuth, true);
            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("UpdateMyProfile Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// The caller's request fields are overwritten with pAuth's identity. Because of this, the
        /// target of the update has to be carried by other fields of pRequest.
        /// </summary>
        public async Task<BIUserReturn> UpdateProfileFor(LocalAuth pAuth, UpdateProfileRequest pRequest)
        {
            BIUserReturn ret = new BIUserReturn();

            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.AppId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();

            var line = new { UpdateProfileRequest = pRequest };
            var json = JsonConvert.SerializeObject(line, mMicrosoftDateFormatSettings);

            var result = await mWebService.MakeRequest<BIUserReturn>("UpdateProfileFor", json, pAuth, true);
            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("UpdateProfileFor Failed", e);
            }
            return ret;
        }

        /// <summary>
        /// TargetUserId names the user whose photo is requested, while the credential fields
        /// identify the caller from pAuth.
        /// </summary>
        public async Task<BIUserReturn> GetProfilePhotoFor(LocalAuth pAuth, long pUserId)
        {
            BIUserReturn ret = new BIUserReturn();

            GetProfileRequest innerObject = new GetProfileRequest
            {
                CompanyId = pAuth.CompanyId,
                AppId = pAuth.AppId,
                UserName = pAuth.UserName,
                Password = pAuth.Password,
                Lang = LanguageHelper.GetDeviceLanguage(),
                TargetUserId = pUserId
            };

            // A null password only writes a console message; the request is still built and sent.
            if (innerObject.Password == null)
            {
                Console.WriteLine("Error -- password is null");
            }

            var line = new { GetProfileRequest = innerObject };
            var json = JsonConvert.SerializeObject(line, mMicrosoftDateFormatSettings);
            var result = await mWebService.MakeRequest<BIUserReturn>("GetProfilePhotoFor", json, pAuth, true);
            try
            {
                ret = JsonConvert.DeserializeObject<BIUserReturn>(result);
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("GetProfilePhotoFor Failed", e);
            }
            return ret;
        }

    }
}
