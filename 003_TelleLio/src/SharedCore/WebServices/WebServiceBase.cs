/*
 * Sends the app's JSON POST calls to the service at SharedConfig.ServiceEndpoint and keeps the
 * session's token state in step with the server's replies. SendRequest adds token and device
 * headers and sends through one lazily built, process-wide HttpClient. MakeRequest reads the reply
 * as text, takes any fresh token from the headers through UpdateTokenFromHeader, and passes the
 * parsed GenericSvcReturn to CallReturnHandler. MakeRequestV2 instead deserializes the body
 * straight into T. The static token, device and issuance fields are shared by every instance, so a
 * token learned by one call is sent with the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using Android.App;
using Application = Android.App.Application;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelleLio.Models.Models;
using SharedCore.AuthServices;
using SharedCore.Helper;
using SharedCore.JsonSerializers;
using SharedCore.DataServices.Implementation;
using SharedCore.DataServices;
using SharedCore.Helpers;
using SharedCore.SharedExtensions;
using System.Diagnostics;

namespace SharedCore.WebServices
{
    /// <summary>
    /// Web service base.
    /// </summary>
    public class WebServiceBase
    {
        // Initial XAMARIN DateTime.Now from 
        // AuthController's issue to all current token requests (Variable static instisated on start of app)

        public static DateTime AuthIssuance;
        /// <summary>
        /// Built once by mClient, which reads its BaseAddress from SharedConfig.ServiceEndpoint at
        /// that moment. Changing AppEnvironment later does not redirect SendRequest, although
        /// MakeUploadRequest reads the endpoint on every call.
        /// </summary>
        private static HttpClient _client = null;
        private JsonSerializerSettings mMicrosoftDateFormatSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter> { new IsoTimeSpanConverter() },
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
        };
        private int uploadTimeout = 900000;
        private int downloadTimeout = 900000;
        /// <summary>
        /// Passed to TimeSpan.FromMilliseconds below, so the client and per-request timeouts are
        /// 60000 milliseconds.
        /// </summary>
        private static int mConnectionTimeOut = 60000;
        /// <summary>
        /// Token sent with every authenticated request. SendRequest and MakeUploadRequest seed it
        /// from pAuth.Token only while it is blank. UpdateTokenFromHeader replaces it when a reply
        /// carries a token for the current user.
        /// </summary>
        public static string AuthToken = "";
        /// <summary>
        /// Filled from the Firebase token while blank when SendRequest runs, then reused for the
        /// Device header.
        /// </summary>
        public static string Device = "";
        /// <summary>
        /// Only read in this class, as the PrevDevice header in SendRequest.
        /// </summary>
        public static string PreviousDeviceID = "";

        /// <summary>
        /// Call return handler.
        /// </summary>
        public async Task CallReturnHandler<T>(LocalAuth pAuth, GenericSvcReturn<T> pRet, string pAuthToken, bool updateToken, string methodUrl)
        {
            //Process the return
            if (pRet != null && pAuth != null)
            {
                // Only reached when both the result and pAuth are present, so calls without auth
                // never touch cached metadata or account state.
                if (pRet.Success)
                {
                    await DataHelper.UpdateUserMetaData(pRet);
                    var comapnyService = await APPCompanyService.NewService();
                    await comapnyService.UpdateCompanyMetaData(pAuth, pRet);
                    if (pRet.LastUpdate != null && pAuth != null)
                    {
                        DataHelper.SaveCachedData(pRet.LastUpdate, "last_updates.txt", pAuth.UserId);
                    }
                    //Update the cached token with a new one (if its a newer issue)
                    if (updateToken && !string.IsNullOrEmpty(pAuthToken))
                    {
                        // MakeRequest passes updateToken as true whenever UpdateTokenFromHeader
                        // returned a non-empty string. That includes the already-cached AuthToken
                        // when no new token header arrived.
                        pAuth.UpdateToken(pAuth.CompanyId, pAuth.UserName, pAuthToken);
                    }
                }
                else
                {
                    // The statuses are checked in turn. An Unauthorized reply to LinkAccounts is
                    // not passed to HandleUnauthorized; it falls through to the OutOfDate
                    // sub-status check instead.
                    if (pRet.Status == "Unauthorized" && methodUrl != "LinkAccounts")
                    {
                        AccountHandler.HandleUnauthorized(pAuth);
                    }
                    else if (pRet.Status == "TokenExpired")
                    {
                        // An expired token is acted on only when it belongs to the user who is
                        // active now, so a late reply for another account is ignored.
                        if (pRet.UserId == AccountHandler.GetCurrentUserId())
                        {
                            AccountHandler.HandleTokenExpired(pAuth);
                        }
                    }
                    else if (pRet.SubStatus == "OutOfDate")
                    {
                        AccountHandler.HandleOutOfDate();
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the JObject with ToString, which Newtonsoft writes as indented JSON, and
        /// hands it to the string overload.
        /// </summary>
        public async Task<string> MakeRequest<T>(string methodUrl, JObject requestParams, LocalAuth pAuth, bool pDoCallReturnHandler = true)
        {
            return await MakeRequest<T>(methodUrl, requestParams.ToString(), pAuth, pDoCallReturnHandler);
        }

        /// <summary>
        /// Lazily creates the shared client on first use. Requests pass through TimeoutHandler
        /// wrapping AndroidClientHandler. Both the client Timeout and the per-request value set in
        /// SendRequest come from mConnectionTimeOut.
        /// </summary>
        private static HttpClient mClient
        {
            get
            {
                if (_client == null)
                {
                    var client = new HttpClient();
                    _client = new HttpClient(new TimeoutHandler(new Xamarin.Android.Net.AndroidClientHandler { }))
                    {
                        BaseAddress = new Uri(SharedConfig.ServiceEndpoint),
                        Timeout = System.TimeSpan.FromMilliseconds(mConnectionTimeOut)
                    };

                    return _client;
                }
                return _client;
            }
        }

        /// <summary>
        /// Make the request.
        /// </summary>
        public async Task<string> MakeRequest<T>(string methodUrl, string requestParams, LocalAuth pAuth = null, bool pDoCallReturnHandler = true)
        {
            // Holds the raw reply text. It stays empty if sending or reading fails, including when
            // SendRequest returns null for an inactive account, because reading the null
            // response's headers throws into the general catch.
            string jsonContent = "";
            //  Try twice if we get a token update

            int timesToRetry = 1;
            // The loop runs at most twice: timesToRetry starts at 1, the only continue is for a
            // TokenExpired reply, and every other path reaches the final break. A second
            // TokenExpired drops the counter to -1, so the handler runs and the loop ends.
            while (timesToRetry >= 0)
            {
                try
                {
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();

                    using (var response = await SendRequest<T>(methodUrl, requestParams, pAuth))
                    {
                        stopWatch.Stop();
                        // Get the elapsed time as a TimeSpan value.
                        TimeSpan ts = stopWatch.Elapsed;
                        Console.WriteLine(" Elapsed " + methodUrl + " = " + ts);
                        //UPDATE TOKEN  from header response
                        var updatedToken = UpdateTokenFromHeader(pAuth, response.Headers);

                        jsonContent = await response.Content.ReadAsStringAsync();

                        // Any failure while parsing or handling the reply, such as a null result
                        // from an empty body, is swallowed so the raw text is still returned.
                        try
                        {
                            if (pDoCallReturnHandler)
                            {
                                var result = JsonConvert.DeserializeObject<GenericSvcReturn<T>>(jsonContent);
                                if (result.Status == "TokenExpired")
                                {
                                    // On the first expired-token reply the request is sent again
                                    // with whatever AuthToken UpdateTokenFromHeader stored from
                                    // this reply. The using block disposes this response before
                                    // the retry.
                                    if ((--timesToRetry) >= 0)
                                        continue;

                                    await CallReturnHandler(pAuth, result, updatedToken, !string.IsNullOrEmpty(updatedToken), methodUrl);
                                    break;
                                }
                                await CallReturnHandler(pAuth, result, updatedToken, !string.IsNullOrEmpty(updatedToken), methodUrl);
                            }
                        }
                        catch (Exception ex)
                        {
                            //do nothing, not a issue if we cant update the token...inside is just debugging
                        }
                    }
                }
                catch (WebException ex)
                {
                    MasterLogger.LogMsg("Web Request Exception", ex);
                    Console.WriteLine(ex.StackTrace);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("MakeRequest Exception==============" + ex);
                }

                break; //catch all break
            }


            return jsonContent;
        }

        /// <summary>
        /// Updates the token from header.
        /// </summary>
        /// <returns>The token from header.</returns>
        /// <param name="pAuth">P auth.</param>
        /// <param name="headers">Headers.</param>
        private String UpdateTokenFromHeader(LocalAuth pAuth, System.Net.Http.Headers.HttpHeaders headers)
        {
            // Starts from the cached AuthToken and keeps it unless a header token is accepted
            // below. With no pAuth, the headers are ignored entirely.
            var updatedToken = AuthToken; // Keep Existing Auth Token (which gets overritten later)
            if (pAuth != null)
            {
                IEnumerable<string> tokens = null;
                var serviceToken = string.Empty;

                // When issuance and user headers are both present, a token is taken only if it is
                // not older than the last accepted one and belongs to the current user. This keeps
                // a slow earlier reply from replacing a newer token.
                if (headers.TryGetValues("tok_Issuance", out IEnumerable<string> issuances) 
                    && headers.TryGetValues("tok_User", out IEnumerable<string> tokUsers))
                {
                    var tokenIssuance = DateTime.Now;
                    // If parsing fails, TryParseExact sets tokenIssuance to DateTime.MinValue and
                    // overwrites the DateTime.Now default. The token then passes only while
                    // AuthIssuance still holds its own default of MinValue. An unparsable user id
                    // likewise becomes 0.
                    DateTime.TryParseExact(issuances.First(), "yyyy-MM-dd H:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out tokenIssuance);
                    long tokenUserId = 0;
                    long.TryParse(tokUsers.First(), out tokenUserId);

                    if (tokenIssuance >= AuthIssuance && tokenUserId == AccountHandler.GetCurrentUserId())
                    {
                        if (headers.TryGetValues("Token", out tokens))
                        {
                            serviceToken = tokens.First();
                        }
                        AuthIssuance = tokenIssuance; //save last
                    }
                }
                else if (headers.TryGetValues("Token", out tokens))
                {
                    // Without issuance headers, any Token header is taken as is.
                    serviceToken = tokens.First();
                }

                // The candidate token is applied only when a tok_user header is present.
                // HttpHeaders looks up names case-insensitively, so this also matches the tok_User
                // header read above. A current user id of 0 accepts the token for whichever user
                // it names.
                if (headers.TryGetValues("tok_user", out IEnumerable<string> tokenUser))
                {
                    var tokenUserId = tokenUser.First();
                    if (AccountHandler.GetCurrentUserId() == 0 || AccountHandler.GetCurrentUserId().ToString() == tokenUserId)
                    {
                        updatedToken = serviceToken;
                        //Keep the auth cached token up to date
                        AuthToken = serviceToken;
                    }
                }
            }
            return updatedToken;
        }

        /// <summary>
        /// Single-attempt variant that deserializes the body into T with default serializer
        /// settings. It skips CallReturnHandler and the expired-token retry. It returns default(T)
        /// for a null response, a non-success status, an unreadable stream or any exception.
        /// </summary>
        public async Task<T> MakeRequestV2<T>(string methodUrl, string requestParams, LocalAuth pAuth)
        {
            T jsonContent = default;
            try
            {
                using (var response = await SendRequest<T>(methodUrl, requestParams, pAuth))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        UpdateTokenFromHeader(pAuth, response.Headers);

                        Stopwatch stopWatch = new Stopwatch();
                        stopWatch.Start();

                        var stream = await response.Content.ReadAsStreamAsync();

                        // The timing covers only getting the content stream, since SendRequest
                        // already returned once the headers arrived.
                        stopWatch.Stop();
                        // Get the elapsed time as a TimeSpan value.
                        TimeSpan ts = stopWatch.Elapsed;
                        Console.WriteLine(" Elapsed " + methodUrl + " = " + ts);

                        if (stream == null || !stream.CanRead)
                            return default(T);

                        using (StreamReader sr = new StreamReader(stream))
                        using (JsonTextReader reader = new JsonTextReader(sr))
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            jsonContent = serializer.Deserialize<T>(reader);
                        }

                    }
                }
            }
            catch (WebException ex)
            {
                MasterLogger.LogMsg("Web Request Exception", ex);
                Console.WriteLine(ex.StackTrace);
            }
            catch (Exception ex)
            {
                Console.WriteLine("MakeRequest Exception==============" + ex);
            }

            return jsonContent;
        }

        /// <summary>
        /// Posts requestParams as UTF-8 JSON to methodUrl plus a trailing slash, relative to the
        /// shared client's BaseAddress. It returns as soon as the headers arrive, leaving the
        /// caller to read the body and dispose the response. It returns null without sending when
        /// pAuth belongs to an account other than the current one, and also when building or
        /// sending throws.
        /// </summary>
        public async Task<HttpResponseMessage> SendRequest<T>(string methodUrl, string requestParams, LocalAuth pAuth)
        {

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, methodUrl + "/"))
                {
                    request.SetTimeout(System.TimeSpan.FromMilliseconds(mConnectionTimeOut));
                    request.Content = new StringContent(requestParams, Encoding.UTF8, "application/json");

                    if (pAuth != null)
                    {
                        // Don't make request for non active account
                        if (pAuth.UserId != AccountHandler.GetCurrentUserId())
                            return null;

                        // The cached token and device id are filled in only while blank, so a
                        // later pAuth does not replace a non-empty AuthToken.
                        if (string.IsNullOrWhiteSpace(AuthToken))
                            AuthToken = pAuth.Token;

                        if (string.IsNullOrWhiteSpace(Device))
                            Device = AccountHandler.GetFirebaseToken();

                        var tokenWidth = pAuth.DeviceWidth;
                        var tokenType = pAuth.DeviceType;
                        string versionName = "";

                        var versionNameString = Application.Context.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionName;
                        versionName = versionNameString == null ? "" : versionNameString;

                        var agentId = "";
                        if (SharedConfig.AppType == AppType.Booking)
                            agentId = "Booking";
                        else if (!String.IsNullOrEmpty(AccountHandler.CustomUserAgentIdentifier))
                            agentId = AccountHandler.CustomUserAgentIdentifier;
                        //Add appropriate agent identifier to the user agent default header
                        if (!mClient.DefaultRequestHeaders.UserAgent.ToString().Contains(agentId))
                        {
                            // The identifier is appended once to the shared client's default
                            // User-Agent and then goes with every later request, including ones
                            // without pAuth. An empty agentId is always contained in the header
                            // string, so nothing is added for it.
                            mClient.DefaultRequestHeaders.UserAgent.ParseAdd(agentId);
                        }


                        request.Headers.Add("Token", AuthToken);
                        request.Headers.Add("Device", Device);
                        request.Headers.Add("DeviceWidth", tokenWidth);
                        request.Headers.Add("PrevDevice", PreviousDeviceID);
                        request.Headers.Add("DeviceType", tokenType);
                        request.Headers.Add("AppVersion", versionName);
                    }

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    // The request message is disposed when the using block ends, after the send
                    // has completed.
                    return await mClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SendRequest Exception==============" + ex);
            }

            return null;
        }

        /// <summary>
        /// Fetches an absolute URL with a plain WebRequest GET, outside the shared client and
        /// without auth headers. It returns the trimmed body, or an empty string after logging any
        /// failure.
        /// </summary>
        public async Task<string> MakeThirdPartyRequest(string url)
        {
            string result = "";
            try
            {
                WebRequest request = WebRequest.Create(url);
                using (WebResponse response = await request.GetResponseAsync())
                {
                    using (var dataStream = response.GetResponseStream())
                    {
                        StreamReader reader = new StreamReader(dataStream);
                        result = reader.ReadToEnd().Trim();
                        reader.Close();
                    };
                };
            }
            catch (WebException ex)
            {
                MasterLogger.LogMsg("Web Request Exception", ex);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("Exception(Make Request)", ex);
            }
            return result;
        }

        /// <summary>
        /// Uses the blocking GetRequestStream and GetResponse calls, and has no catch, so
        /// connection and HTTP errors reach the caller. Headers follow SendRequest, except that
        /// PrevDevice carries the current Device value and no AppVersion is sent. The form fields
        /// are written first, then the optional file as part pData, then the closing boundary.
        /// </summary>
        public async Task<string> MakeUploadRequest(LocalAuth pAuth, WebServiceUploadCallbacks progressCallback, string methodUrl, string filename, string mimeType, byte[] bytes, Dictionary<string, string> postData)
        {
            string output = "";
            HttpWebRequest webRequest = HttpWebRequest.Create(SharedConfig.ServiceEndpoint + methodUrl + "/") as HttpWebRequest;
            webRequest.Method = "POST";

            if (pAuth != null)
            {
                if (string.IsNullOrWhiteSpace(AuthToken))
                    AuthToken = pAuth.Token;

                var tokToken = AuthToken;
                // A blank Device falls back to the Firebase token for this request only, without
                // storing it.
                var tokDevice = !string.IsNullOrWhiteSpace(Device) ? Device : AccountHandler.GetFirebaseToken();
                var tokenWidth = pAuth.DeviceWidth;
                var tokenPrevDevice = Device;
                var tokenType = pAuth.DeviceType;

                webRequest.Headers.Add("Token", tokToken);
                webRequest.Headers.Add("Device", tokDevice);
                webRequest.Headers.Add("DeviceWidth", tokenWidth);
                webRequest.Headers.Add("PrevDevice", tokenPrevDevice);
                webRequest.Headers.Add("DeviceType", tokenType);
            }

            webRequest.KeepAlive = true;

            string boundary = MultipartFormBuilder.CreateFormDataBoundary();
            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;

            Stream requestStream = webRequest.GetRequestStream();

            //Write Form Data
            postData.WriteMultipartFormData(requestStream, boundary);

            if (bytes != null)
            {
                bytes.WriteMultipartFormData(requestStream, filename, progressCallback, boundary, mimeType, "pData");
            }

            // The closing delimiter, boundary wrapped in double dashes, ends the multipart body
            // and has to follow every part.
            byte[] endBytes = Encoding.UTF8.GetBytes("--" + boundary + "--");
            requestStream.Write(endBytes, 0, endBytes.Length);

            requestStream.Close();

            using (var webResponse = webRequest.GetResponse())
            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
            {
                output = streamReader.ReadToEnd();
            }

            return output;
        }

    }
}
