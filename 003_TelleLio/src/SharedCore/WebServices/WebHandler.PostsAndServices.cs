/*
 * Wraps each authenticated call for posts, resources, pushes, galleries, loyalty and services in
 * one async method. Each method builds a request, sends it through mWebService and turns the JSON
 * reply into a model object. A payload is built one of two ways. Either a hand-made JObject of
 * credentials and arguments is nested under a single root key, or a typed request model is
 * serialized inside an anonymous object whose property name becomes the root key, using the shared
 * mMicrosoftDateFormatSettings. Every method except the file upload puts CompanyId, AppId,
 * UserName, Password and the device language into the body, and every method also hands the
 * LocalAuth itself to the web service. Only the parse of the reply sits inside try/catch, so
 * exceptions thrown by the request itself reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Auth;
using SharedCore.Helper;
using SharedCore.AuthServices;
using Newtonsoft.Json;
using System.Net.Http;
using TelleLio.Models.Models;

namespace SharedCore.WebServices
{
    /// <summary>
    /// Class WebHandler.
    /// This class is to provide a wrapper for making web service calls that return JSON and require authentication. It handles building the authentication payload to JSON and passing it up with each request.
    /// </summary>
    public partial class WebHandler
    {

        #region Instance Members

        /// <summary>
        /// Downloads the thumbnail.
        /// </summary>
        /// <param name="pAuth">LocalAuth request.</param>
        /// <param name="pResourceType">The resource type id.</param>
        /// <param name="pResourceId">The resource identifier.</param>
        /// <param name="pStartIndex">The start index.</param>
        /// <returns>Task&lt;BIResourceReturn&gt;.</returns>
        public async Task<BIResourceReturn> DownloadThumbnail(LocalAuth pAuth,
            long pResourceType, long pResourceId, int pStartIndex)
        {
            // Starts as an empty BIResourceReturn so that a reply which fails to parse still
            // yields this object instead of an exception.
            var ret = new BIResourceReturn();
            Newtonsoft.Json.Linq.JObject headData = new Newtonsoft.Json.Linq.JObject();
            headData.Add("CompanyId", pAuth.CompanyId);
            headData.Add("AppId", pAuth.AppId);
            headData.Add("UserName", pAuth.UserName);
            headData.Add("Password", pAuth.Password);
            // Lang is read from the device at the moment of each call rather than taken from
            // LocalAuth, so it reflects the language in effect when the request is built.
            headData.Add("Lang", SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());
            headData.Add("Type", pResourceType);
            headData.Add("Id", pResourceId);
            // StartIndex passes through unchanged with no range check here, so a negative or
            // oversized value reaches the service as given.
            headData.Add("StartIndex", pStartIndex);

            Newtonsoft.Json.Linq.JObject inputData = new Newtonsoft.Json.Linq.JObject();
            // Nesting under DownloadFileRequest gives a body of the form {"DownloadFileRequest":
            // {"CompanyId": ..., "Type": ..., "Id": ..., "StartIndex": ...}}.
            inputData.Add("DownloadFileRequest", headData);

            // The request is awaited outside the try block, so a failure inside MakeRequest
            // propagates to the caller instead of being logged here.
            string jsonResultString = await mWebService.MakeRequest<BIResourceReturn>("DownloadThumbnailV2", inputData, pAuth);

            // Only deserialization is guarded: malformed JSON is logged and the empty object
            // created at the top of the method is returned.
            try
            {
                ret = JsonConvert.DeserializeObject<TelleLio.Models.Models.BIResourceReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("DownloadThumbnail Failed", ex);
            }

            return ret;
        }


        

        /// <summary>
        /// Uploads the file3.
        /// </summary>
        /// <param name="auth">The authentication.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <param name="bytes">The bytes.</param>
        /// <param name="resourceType">Type of the resource.</param>
        /// <param name="galleryname">The galleryname.</param>
        /// <param name="galleryId">The gallery identifier.</param>
        /// <param name="postId">The post identifier.</param>
        /// <returns>Task&lt;SvcReturn&gt;.</returns>
        public async Task<SvcReturn> UploadPostFile(LocalAuth auth, WebServiceUploadCallbacks callback, string filename, string mimeType, byte[] bytes, long resourceType, string galleryname, long galleryId, long? postId)
        {
            // Unlike the JSON calls, the upload sends its credentials as string form fields in a
            // dictionary handed to MakeUploadRequest, and it includes neither AppId nor the device
            // language.
            var ret = new SvcReturn();

            System.Collections.Generic.Dictionary<string, string> dict = new System.Collections.Generic.Dictionary<string, string>();
            dict.Add("pUserName", auth.UserName);
            dict.Add("pPassword", auth.Password);
            // The dictionary holds only strings, so numeric ids are converted with ToString; a
            // company id of 42 is sent as "42".
            dict.Add("pCompanyId", auth.CompanyId.ToString());
            dict.Add("pResourceTypeId", resourceType.ToString());
            // The gallery name is added as given, and a null name is stored as a null value, which
            // Dictionary permits.
            dict.Add("pGalleryName", galleryname);
            dict.Add("pGalleryId", galleryId.ToString());
            // A missing post id becomes an empty string while 17 becomes "17", so the pPostId key
            // is present in every upload.
            dict.Add("pPostId", postId.HasValue ? postId.Value.ToString() : "");

            // The callback object is passed through unchanged together with the raw bytes, file
            // name and MIME type, and the operation name is UploadFile.
            string jsonResultString = await mWebService.MakeUploadRequest(auth, callback, "UploadFile", filename, mimeType, bytes, dict);

            // A reply that fails to deserialize leaves the empty SvcReturn from the top of the
            // method in place, after logging the exception.
            try
            {
                ret = JsonConvert.DeserializeObject<TelleLio.Models.Models.SvcReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetCompanyProfile Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the resources for a Post With Size.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pPostId">The post id.</param>
        /// <param name="pResWidth">Width of the resource in (pixels).</param>
        /// <returns>Task&lt;BIResourceReturn&gt;.</returns>
        public async Task<BIResourceReturn> GetPostResources(LocalAuth pAuth,
            long pPostId, int pResWidth)
        {
            // Fetches the resources attached to a single post. pResWidth is sent as ResourceWidth,
            // and neither value is checked here, so a width of 0 goes out as 0.
            var ret = new BIResourceReturn();

            Newtonsoft.Json.Linq.JObject headData = new Newtonsoft.Json.Linq.JObject();
            headData.Add("CompanyId", pAuth.CompanyId);
            headData.Add("AppId", pAuth.AppId);
            headData.Add("UserName", pAuth.UserName);
            headData.Add("Password", pAuth.Password);
            headData.Add("Lang", SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());
            headData.Add("PostId", pPostId);
            headData.Add("ResourceWidth", pResWidth);

            Newtonsoft.Json.Linq.JObject inputData = new Newtonsoft.Json.Linq.JObject();
            // The root key GetPostsRequest is the same one used by GetPosts, GetPost and
            // DeletePost. Here it carries PostId and ResourceWidth.
            inputData.Add("GetPostsRequest", headData);

            // The JObject itself, not its string form, is handed to MakeRequest under the
            // operation name GetPostResourcesV2.
            string jsonResultString = await mWebService.MakeRequest<BIResourceReturn>("GetPostResourcesV2", inputData, pAuth);

            // On a parse failure the exception is logged and the empty BIResourceReturn is
            // returned, so callers cannot tell a bad reply from an empty one by type alone.
            try
            {
                ret = JsonConvert.DeserializeObject<BIResourceReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetPostResources Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Deletes the resource from post.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pPostId">The post id.</param>
        /// <param name="pResourceId">The resource id.</param>
        /// <returns>Task&lt;SvcReturn&gt;.</returns>
        public async Task<SvcReturn> DeleteResource(LocalAuth pAuth,
            long pPostId, long pResourceId)
        {
            // Removes one resource from one post. Both ids are required and sent unvalidated, so a
            // zero id reaches the service as 0.
            var ret = new SvcReturn();

            Newtonsoft.Json.Linq.JObject headData = new Newtonsoft.Json.Linq.JObject();
            headData.Add("CompanyId", pAuth.CompanyId);
            headData.Add("AppId", pAuth.AppId);
            headData.Add("UserName", pAuth.UserName);
            headData.Add("Password", pAuth.Password);
            headData.Add("PostId", pPostId);
            headData.Add("ResourceId", pResourceId);
            // In this payload Lang is added after the ids. JObject keeps insertion order, so it
            // appears last in the serialized body.
            headData.Add("Lang", SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());

            Newtonsoft.Json.Linq.JObject inputData = new Newtonsoft.Json.Linq.JObject();
            // The body takes the shape {"DeleteResourceRequest": {...}}, and the reply is parsed
            // into the same SvcReturn type given to MakeRequest.
            inputData.Add("DeleteResourceRequest", headData);

            string jsonResultString = await mWebService.MakeRequest<SvcReturn>("DeleteResource", inputData, pAuth);

            // A malformed reply is logged and the empty SvcReturn is returned, so the caller still
            // gets a non-exception result.
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("DeleteResource Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Pays for post.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pPostId">The post id.</param>
        /// <param name="pPaymentType">Type of the payment.</param>
        /// <param name="pStripeCardToken">The stripe card token.</param>
        /// <param name="pPaypalPaymentId">The paypal payment id.</param>
        /// <param name="pPaypalPayerId">The paypal payer id.</param>
        /// <returns>Task&lt;BIPostReturn&gt;.</returns>
        public async Task<BIPostReturn> PayForPost(LocalAuth pAuth,
            long pPostId, long pPaymentType, string pStripeCardToken, string pPaypalPaymentId, string pPaypalPayerId)
        {
            // Uses a typed PurchasePostRequest instead of a JObject, so the field names in the
            // JSON come from that model's properties and dates follow
            // mMicrosoftDateFormatSettings.
            var ret = new BIPostReturn();

            TelleLio.Models.RequestModels.Impl.PurchasePostRequest request = new TelleLio.Models.RequestModels.Impl.PurchasePostRequest();

            request.CompanyId = pAuth.CompanyId;
            request.AppId = pAuth.AppId;
            request.UserName = pAuth.UserName;
            request.Password = pAuth.Password;
            request.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();
            request.PostId = pPostId;
            request.PaymentType = pPaymentType;
            // The payment type decides which caller values fill TransactionUid and PaymentToken.
            // For type 2, the PayPal payment id becomes TransactionUid and the PayPal payer id
            // becomes PaymentToken, and the Stripe token is ignored.
            if (pPaymentType == 2L)
            {
                request.TransactionUid = pPaypalPaymentId;
                request.PaymentToken = pPaypalPayerId;
            }
            else
            {
                // Any other type, for example 1 with card token "tok", yields TransactionUid ""
                // and PaymentToken "tok", and both PayPal arguments are ignored.
                request.TransactionUid = "";
                request.PaymentToken = pStripeCardToken;
            }

            //Serialize The request to JSON
            var jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(new { PurchasePostRequest = request }, mMicrosoftDateFormatSettings);

            //Make The Request
            string jsonResultString = await mWebService.MakeRequest<BIPostReturn>("PayForPostV2", jsonInput, pAuth);

            // The request is serialized under the root key PurchasePostRequest and sent as JSON
            // text to PayForPostV2. Only the parse of the reply below is guarded.
            try
            {
                ret = JsonConvert.DeserializeObject<BIPostReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("DeleteResource Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Creates the post.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pRequest">Manage Post request object.</param>
        /// <returns>Task&lt;BIPostReturn&gt;.</returns>
        public async Task<BIPostReturn> CreatePost(LocalAuth pAuth, TelleLio.Models.RequestModels.Impl.ManagePostRequest pRequest)
        {
            // The reply defaults to an empty BIPostReturn, which is returned unchanged if the
            // server's JSON cannot be parsed.
            BIPostReturn ret = new BIPostReturn();

            // request refers to the same object as pRequest, so the credentials and language
            // written below remain on the caller's object after the call returns.
            TelleLio.Models.RequestModels.Impl.ManagePostRequest request = pRequest;

            request.CompanyId = pAuth.CompanyId;
            request.AppId = pAuth.AppId;
            request.UserName = pAuth.UserName;
            request.Password = pAuth.Password;
            // After this point the request is serialized under the root key CreatePostRequest with
            // the shared date settings and sent as JSON text to the CreatePost operation.
            request.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();

            //Serialize The request to JSON
            var jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(new { CreatePostRequest = request }, mMicrosoftDateFormatSettings);

            //Make The Request
            string jsonResultString = await mWebService.MakeRequest<BIPostReturn>("CreatePost", jsonInput, pAuth);

            // A parse failure is logged under "CreatePost Failed" and the default BIPostReturn is
            // returned.
            try
            {
                ret = JsonConvert.DeserializeObject<BIPostReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("CreatePost Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Updates the post.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pRequest">Manage Post request object.</param>
        /// <returns>Task&lt;BIPostReturn&gt;.</returns>
        public async Task<BIPostReturn> UpdatePost(LocalAuth pAuth, TelleLio.Models.RequestModels.Impl.ManagePostRequest pRequest)
        {
            BIPostReturn ret = new BIPostReturn();

            // As in CreatePost, the caller's ManagePostRequest is modified in place rather than
            // copied, so its credential fields are overwritten by those in pAuth.
            TelleLio.Models.RequestModels.Impl.ManagePostRequest request = pRequest;

            request.CompanyId = pAuth.CompanyId;
            request.AppId = pAuth.AppId;
            request.UserName = pAuth.UserName;
            request.Password = pAuth.Password;
            // The request is wrapped under the same CreatePostRequest key that CreatePost uses,
            // and only the operation name UpdatePost differs between the two calls.
            request.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();

            //Serialize The request to JSON
            var jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(new { CreatePostRequest = request }, mMicrosoftDateFormatSettings);

            //Make The Request
            string jsonResultString = await mWebService.MakeRequest<BIPostReturn>("UpdatePost", jsonInput, pAuth);

            // The reply is parsed as BIPostReturn. On failure the exception is logged and the
            // empty object from the top of the method is returned.
            try
            {
                ret = JsonConvert.DeserializeObject<BIPostReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("UpdatePost Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the posts.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pPostType">Type of the post.</param>
        /// <param name="pPage">The page of the paged results.</param>
        /// <param name="pResType">Type of the resource.</param>
        /// <param name="pResWidth">Width of the resource width (pixels).</param>
        /// <returns>Task&lt;BIPostReturn&gt;.</returns>
        public async Task<BIPostReturn> GetPosts(LocalAuth pAuth,
           long pPostType, int pPage, int pResType, int pResWidth)
        {
            // Requests one page of posts of the given post type. pPage, the resource type and the
            // width all pass through without checks, so page 0 or a negative page is sent as is.
            var ret = new BIPostReturn();

            Newtonsoft.Json.Linq.JObject headData = new Newtonsoft.Json.Linq.JObject();
            headData.Add("CompanyId", pAuth.CompanyId);
            headData.Add("AppId", pAuth.AppId);
            headData.Add("UserName", pAuth.UserName);
            headData.Add("Password", pAuth.Password);
            headData.Add("PostType", pPostType);
            headData.Add("Page", pPage);
            // The resource type goes under the key Type, the same key DownloadThumbnail uses for
            // its resource type.
            headData.Add("Type", pResType);
            headData.Add("ResourceWidth", pResWidth);
            headData.Add("Lang", SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());

            Newtonsoft.Json.Linq.JObject inputData = new Newtonsoft.Json.Linq.JObject();
            // The payload is nested under GetPostsRequest, giving {"GetPostsRequest":
            // {"CompanyId": ..., "PostType": ..., "Page": ..., ...}}.
            inputData.Add("GetPostsRequest", headData);

            string jsonResultString = await mWebService.MakeRequest<BIPostReturn>("GetPosts", inputData, pAuth);

            // A reply that cannot be parsed yields the empty BIPostReturn, logged under "GetPosts
            // Failed".
            try
            {
                ret = JsonConvert.DeserializeObject<BIPostReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetPosts Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the post.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pPostId">The post identifier.</param>
        /// <param name="pResWidth">Width of the resource width (pixels).</param>
        /// <returns>Task&lt;BIPostReturn&gt;.</returns>
        public async Task<BIPostReturn> GetPost(LocalAuth pAuth, long pPostId, int pResWidth)
        {
            // Fetches a single post by id. The body matches GetPosts except that PostId replaces
            // PostType, Page and Type.
            var ret = new BIPostReturn();

            Newtonsoft.Json.Linq.JObject headData = new Newtonsoft.Json.Linq.JObject();
            headData.Add("CompanyId", pAuth.CompanyId);
            headData.Add("AppId", pAuth.AppId);
            headData.Add("UserName", pAuth.UserName);
            headData.Add("Password", pAuth.Password);
            headData.Add("PostId", pPostId);
            headData.Add("ResourceWidth", pResWidth);
            headData.Add("Lang", SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());

            Newtonsoft.Json.Linq.JObject inputData = new Newtonsoft.Json.Linq.JObject();
            inputData.Add("GetPostsRequest", headData);

            // Here the JObject is converted to JSON text with ToString before being passed, the
            // same argument kind the typed-model methods pass. The operation is GetPostV2.
            string jsonResultString = await mWebService.MakeRequest<BIPostReturn>("GetPostV2", inputData.ToString(), pAuth);

            // Parse failures are logged and the default BIPostReturn is returned instead of
            // throwing.
            try
            {
                ret = JsonConvert.DeserializeObject<BIPostReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetPost Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Deletes the post.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pPostId">The post id.</param>
        /// <returns>Task&lt;SvcReturn&gt;.</returns>
        public async Task<SvcReturn> DeletePost(LocalAuth pAuth, long pPostId)
        {
            // Deletes a post by id alone. The body carries only the credentials, PostId and Lang
            // under the GetPostsRequest root key.
            var ret = new SvcReturn();

            Newtonsoft.Json.Linq.JObject headData = new Newtonsoft.Json.Linq.JObject();
            headData.Add("CompanyId", pAuth.CompanyId);
            headData.Add("AppId", pAuth.AppId);
            headData.Add("UserName", pAuth.UserName);
            headData.Add("Password", pAuth.Password);
            headData.Add("PostId", pPostId);
            headData.Add("Lang", SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());

            Newtonsoft.Json.Linq.JObject inputData = new Newtonsoft.Json.Linq.JObject();
            inputData.Add("GetPostsRequest", headData);

            // The reply text is parsed below as SvcReturn.
            string jsonResultString = await mWebService.MakeRequest<BIPostReturn>("DeletePost", inputData, pAuth);

            // If the reply cannot be parsed into SvcReturn, the exception is logged and the empty
            // SvcReturn created at the start is returned.
            try
            {
                ret = JsonConvert.DeserializeObject<SvcReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("DeletePost Failed", ex);
            }

            return ret;
        }


        /// <summary>
        /// Submits the push.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pRequest">Submit Push request object.</param>
        /// <returns>Task&lt;BIPushReturn&gt;.</returns>
        public async Task<BIPushReturn> SubmitPush(LocalAuth pAuth, TelleLio.Models.RequestModels.Impl.SubmitPushRequest pRequest)
        {
            // The result type is BIPushReturn, and it stays the empty instance if the reply fails
            // to parse.
            BIPushReturn ret = new BIPushReturn();

            // request is the caller's SubmitPushRequest object, not a copy, so the credential and
            // language assignments below persist on it after the call.
            TelleLio.Models.RequestModels.Impl.SubmitPushRequest request = pRequest;

            request.CompanyId = pAuth.CompanyId;
            request.AppId = pAuth.AppId;
            request.UserName = pAuth.UserName;
            request.Password = pAuth.Password;
            // The request is then serialized under SubmitPushRequest with the shared date settings
            // and sent to the SubmitPush operation as JSON text.
            request.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();

            //Serialize The request to JSON
            var jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(new { SubmitPushRequest = request }, mMicrosoftDateFormatSettings);

            //Make The Request
            string jsonResultString = await mWebService.MakeRequest<BIPostReturn>("SubmitPush", jsonInput, pAuth);

            try
            {
                // The reply text is parsed as BIPushReturn, and a failure is logged without
                // rethrowing.
                ret = JsonConvert.DeserializeObject<BIPushReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("SubmitPush Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the historical pushes.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <returns>Task&lt;BIPushReturn&gt;.</returns>
        public async Task<BIPushReturn> GetHistoricalPushes(LocalAuth pAuth)
        {
            // Needs only the credentials, so the request model is created here and no caller-owned
            // object is modified.
            BIPushReturn ret = new BIPushReturn();

            TelleLio.Models.RequestModels.Impl.GetHistoricalPushesRequest request = new TelleLio.Models.RequestModels.Impl.GetHistoricalPushesRequest();

            request.CompanyId = pAuth.CompanyId;
            request.AppId = pAuth.AppId;
            request.UserName = pAuth.UserName;
            request.Password = pAuth.Password;
            // With every field set, the model is serialized under GetHistoricalPushesRequest and
            // sent to GetHistoricalPushes.
            request.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();

            //Serialize The request to JSON
            var jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(new { GetHistoricalPushesRequest = request }, mMicrosoftDateFormatSettings);

            //Make The Request
            string jsonResultString = await mWebService.MakeRequest<BIPostReturn>("GetHistoricalPushes", jsonInput, pAuth);

            try
            {
                // A malformed reply leaves the default BIPushReturn, and the exception is logged
                // under "GetHistoricalPushes Failed".
                ret = JsonConvert.DeserializeObject<BIPushReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetHistoricalPushes Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Deletes the push.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pPushId">The push id.</param>
        /// <returns>Task&lt;SvcReturn&gt;.</returns>
        public async Task<SvcReturn> DeletePush(LocalAuth pAuth, long pPushId)
        {
            // Deletes a single push by id using a fresh DeletePushRequest, which is serialized
            // under the DeletePushRequest root key.
            var ret = new SvcReturn();

            TelleLio.Models.RequestModels.Impl.DeletePushRequest request = new TelleLio.Models.RequestModels.Impl.DeletePushRequest();

            request.CompanyId = pAuth.CompanyId;
            request.AppId = pAuth.AppId;
            request.UserName = pAuth.UserName;
            request.Password = pAuth.Password;
            request.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();
            // PushId is the only field beyond the common credentials and language, and it is sent
            // unvalidated.
            request.PushId = pPushId;

            //Serialize The request to JSON
            var jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(new { DeletePushRequest = request }, mMicrosoftDateFormatSettings);

            //Make The Request
            string jsonResultString = await mWebService.MakeRequest<BIPostReturn>("DeletePush", jsonInput, pAuth);

            try
            {
                // The reply text is parsed as SvcReturn. On failure the empty SvcReturn is
                // returned after logging.
                ret = JsonConvert.DeserializeObject<SvcReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("DeletePush Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the galleries.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pWithResource">if set to <c>true</c> Retrurns any supporting resources - Photos etc.</param>
        /// <returns>Task&lt;BIGalleryReturn&gt;.</returns>
        public async Task<BIGalleryReturn> GetGalleries(LocalAuth pAuth, bool pWithResource)
        {
            // Lists galleries. The single flag controls whether the service is asked to include
            // supporting resources with each gallery.
            var ret = new BIGalleryReturn();

            Newtonsoft.Json.Linq.JObject headData = new Newtonsoft.Json.Linq.JObject();
            headData.Add("CompanyId", pAuth.CompanyId);
            headData.Add("AppId", pAuth.AppId);
            headData.Add("UserName", pAuth.UserName);
            headData.Add("Password", pAuth.Password);
            // The bool is written as a JSON true or false under GetResources.
            headData.Add("GetResources", pWithResource);
            headData.Add("Lang", SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());

            Newtonsoft.Json.Linq.JObject inputData = new Newtonsoft.Json.Linq.JObject();
            inputData.Add("GetGalleryRequest", headData);

            // The JObject is passed directly and the reply is parsed as BIGalleryReturn.
            string jsonResultString = await mWebService.MakeRequest<BIGalleryReturn>("GetGalleries", inputData, pAuth);

            // Parse failures are logged under "GetGalleries Failed" and the empty BIGalleryReturn
            // is returned.
            try
            {
                ret = JsonConvert.DeserializeObject<TelleLio.Models.Models.BIGalleryReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetGalleries Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets my loyalty summary.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <returns>Task&lt;BICompanyReturn&gt;.</returns>
        public async Task<BICompanyReturn> GetMyLoyalty(LocalAuth pAuth)
        {
            // Calls the GetCompanyProfile operation and parses the reply as BICompanyReturn, which
            // is returned empty if the reply does not parse.
            BICompanyReturn ret = new BICompanyReturn();
            Newtonsoft.Json.Linq.JObject headData = new Newtonsoft.Json.Linq.JObject();
            headData.Add("CompanyId", pAuth.CompanyId);
            headData.Add("AppId", pAuth.AppId);
            headData.Add("UserName", pAuth.UserName);
            headData.Add("Password", pAuth.Password);
            headData.Add("Lang", SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());

            Newtonsoft.Json.Linq.JObject inputData = new Newtonsoft.Json.Linq.JObject();
            inputData.Add("CompanyProfileRequest", headData);

            // The body sent is headData on its own, rendered as JSON text, so the credentials
            // arrive at the top level without any wrapping root key.
            string jsonResultString = await mWebService.MakeRequest<BICompanyReturn>("GetCompanyProfile", headData.ToString(), pAuth);

            try
            {
                ret = JsonConvert.DeserializeObject<TelleLio.Models.Models.BICompanyReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetCompanyProfile Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Checks the promo code.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pCode">The code to verify.</param>
        /// <param name="pServiceId">The service id.</param>
        /// <param name="pIsClass">if set to <c>true</c> [p is class].</param>
        /// <param name="pPackageId">The specific package id.</param>
        /// <param name="pCustomerId">The customer id.</param>
        /// <param name="pRequestDate">The request date.</param>
        /// <param name="pRequestStart">The request start date.</param>
        /// <param name="pRequestEnd">The request end date.</param>
        /// <param name="pRequestQty">The request qty.</param>
        /// <param name="pRequestLocationId">The request location identifier.</param>
        /// <param name="pRequestEmployeeId">The request employee identifier.</param>
        /// <param name="pAddOnIds">The add on ids.</param>
        /// <param name="pQuoteItemId">The quote item identifier.</param>
        /// <returns>Task&lt;BIServiceDiscountReturn&gt;.</returns>
        public async Task<BIServiceDiscountReturn> CheckPromoCode(LocalAuth pAuth, string pCode, long pServiceId, bool pIsClass, long pPackageId, long pCustomerId, DateTime? pRequestDate = null, TimeSpan? pRequestStart = null, TimeSpan? pRequestEnd = null, int? pRequestQty = null, long? pRequestLocationId = null, long? pRequestEmployeeId = null, List<Int64> pAddOnIds = null, long? pQuoteItemId = null)
        {
            // Builds a RedeemPromoCodeRequest from the code, the service or package being priced
            // and the optional booking details, then sends it to CheckPromoCode.
            BIServiceDiscountReturn ret = new BIServiceDiscountReturn();

            TelleLio.Models.RequestModels.Impl.RedeemPromoCodeRequest request = new TelleLio.Models.RequestModels.Impl.RedeemPromoCodeRequest();

            request.CompanyId = pAuth.CompanyId;
            request.AppId = pAuth.AppId;
            request.UserName = pAuth.UserName;
            request.Password = pAuth.Password;
            request.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();

            // The discount code is copied as given, so trimming or case handling, if any, happens
            // outside this method.
            request.DiscountCode = pCode;
            request.CustomerId = pCustomerId;
            request.ServiceId = pServiceId;
            request.IsClass = pIsClass;
            request.PackageId = pPackageId;
            // The nullable optional arguments are copied straight across, so a caller who omits
            // them sends nulls in RequestDate, RequestStartTime, RequestEndTime, RequestQty,
            // LocationId and SelectedEmployeeId.
            request.RequestDate = pRequestDate;
            request.RequestStartTime = pRequestStart;
            request.RequestEndTime = pRequestEnd;
            request.RequestQty = pRequestQty;
            request.LocationId = pRequestLocationId;
            request.SelectedEmployeeId = pRequestEmployeeId;
            // A null add-on list leaves SelectedAddOnIds at whatever the model sets by default. A
            // supplied list, even an empty one, is assigned by reference.
            if (pAddOnIds != null)
            {
                request.SelectedAddOnIds = pAddOnIds;
            }
            // QuoteItemId is written only when a value is supplied. For example, 55 sets it to 55,
            // and null leaves the model's default untouched.
            if (pQuoteItemId.HasValue)
            {
                request.QuoteItemId = pQuoteItemId.Value;
            }

            //Serialize The request to JSON
            var jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(new { RedeemPromoCodeRequest = request }, mMicrosoftDateFormatSettings);

            //Make The Request
            string jsonResultString = await mWebService.MakeRequest<BIServiceDiscountReturn>("CheckPromoCode", jsonInput, pAuth);

            // The request is serialized under RedeemPromoCodeRequest, and the reply is parsed as
            // BIServiceDiscountReturn, falling back to the empty instance on failure.
            try
            {
                ret = JsonConvert.DeserializeObject<BIServiceDiscountReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetCompanyProfile Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the services.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <returns>Task&lt;BIServiceReturn&gt;.</returns>
        public async Task<BIServiceReturn> GetServices(LocalAuth pAuth)
        {
            // Lists services using only the credentials and language, nested under
            // GetServicesRequest.
            var ret = new BIServiceReturn();

            Newtonsoft.Json.Linq.JObject headData = new Newtonsoft.Json.Linq.JObject();
            headData.Add("CompanyId", pAuth.CompanyId);
            headData.Add("AppId", pAuth.AppId);
            headData.Add("UserName", pAuth.UserName);
            headData.Add("Password", pAuth.Password);
            headData.Add("Lang", SharedCore.Helpers.LanguageHelper.GetDeviceLanguage());

            Newtonsoft.Json.Linq.JObject inputData = new Newtonsoft.Json.Linq.JObject();
            inputData.Add("GetServicesRequest", headData);

            string jsonResultString = await mWebService.MakeRequest<BIServiceReturn>("GetServices", inputData, pAuth);

            // A malformed reply is logged under "GetServices Failed" and the empty BIServiceReturn
            // is returned.
            try
            {
                ret = JsonConvert.DeserializeObject<TelleLio.Models.Models.BIServiceReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetServices Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pServiceId">The service id.</param>
        /// <param name="pClientId">The client id.</param>
        /// <param name="pGetForDate">The date to get the service for.</param>
        /// <param name="pGetForLocation">The get for location.</param>
        /// <returns>Task&lt;BIServiceReturn&gt;.</returns>
        public async Task<BIServiceReturn> GetService(LocalAuth pAuth, long pServiceId, long? pClientId = null, DateTime? pGetForDate = null, long? pGetForLocation = null)
        {
            // Fetches one service, optionally narrowed to a customer, a date and a location,
            // through the typed GetServiceRequest model.
            var ret = new BIServiceReturn();

            TelleLio.Models.RequestModels.Impl.GetServiceRequest serviceRequest = new TelleLio.Models.RequestModels.Impl.GetServiceRequest();

            serviceRequest.CompanyId = pAuth.CompanyId;
            serviceRequest.AppId = pAuth.AppId;
            serviceRequest.UserName = pAuth.UserName;
            serviceRequest.Password = pAuth.Password;
            serviceRequest.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();
            serviceRequest.ServiceId = pServiceId;
            // The date and location are copied even when null. This differs from the customer id,
            // which is written only when present.
            serviceRequest.MultiBookDate = pGetForDate;
            serviceRequest.LocationId = pGetForLocation;

            // CustomerId is assigned only if pClientId has a value, so a call without a client
            // leaves the model's default CustomerId.
            if (pClientId.HasValue)
            {
                serviceRequest.CustomerId = pClientId.Value;
            }

            //Serialize The request to JSON
            var jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(new { GetServiceRequest = serviceRequest }, mMicrosoftDateFormatSettings);

            //Make The Request
            string jsonResultString = await mWebService.MakeRequest<BIServiceReturn>("GetService", jsonInput, pAuth);

            // The request is serialized under GetServiceRequest with the shared date settings, so
            // MultiBookDate is written in that format. The reply is parsed as BIServiceReturn.
            try
            {
                ret = JsonConvert.DeserializeObject<TelleLio.Models.Models.BIServiceReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetService Failed", ex);
            }

            return ret;
        }

        /// <summary>
        /// Gets the service in admin mode, including unassigned staff.
        /// </summary>
        /// <param name="pAuth">LocalAuth object to Authenticate.</param>
        /// <param name="pServiceId">The service id.</param>
        /// <param name="pClientId">The client id.</param>
        /// <returns>Task&lt;BIServiceReturn&gt;.</returns>
        public async Task<BIServiceReturn> GetServiceAdmin(LocalAuth pAuth, long pServiceId, long? pClientId = null)
        {
            // Uses the same request model and root key as GetService, but sends to the
            // GetServiceAdmin operation and offers no date or location filters.
            var ret = new BIServiceReturn();

            TelleLio.Models.RequestModels.Impl.GetServiceRequest serviceRequest = new TelleLio.Models.RequestModels.Impl.GetServiceRequest();

            serviceRequest.CompanyId = pAuth.CompanyId;
            serviceRequest.AppId = pAuth.AppId;
            serviceRequest.UserName = pAuth.UserName;
            serviceRequest.Password = pAuth.Password;
            serviceRequest.Lang = SharedCore.Helpers.LanguageHelper.GetDeviceLanguage();
            serviceRequest.ServiceId = pServiceId;
            // GetUnassignedStaff is always true on this path, while GetService never sets it and
            // leaves the model default.
            serviceRequest.GetUnassignedStaff = true;
            // As in GetService, CustomerId is set only when a client id is supplied.
            if (pClientId.HasValue)
            {
                serviceRequest.CustomerId = pClientId.Value;
            }

            //Serialize The request to JSON
            var jsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(new { GetServiceRequest = serviceRequest }, mMicrosoftDateFormatSettings);

            //Make The Request
            string jsonResultString = await mWebService.MakeRequest<BIServiceReturn>("GetServiceAdmin", jsonInput, pAuth);

            // Parse failures are logged under "GetServiceAdmin Failed", and the empty
            // BIServiceReturn is returned to the caller.
            try
            {
                ret = JsonConvert.DeserializeObject<TelleLio.Models.Models.BIServiceReturn>(jsonResultString);
            }
            catch (Exception ex)
            {
                MasterLogger.LogMsg("GetServiceAdmin Failed", ex);
            }

            return ret;
        }


        #endregion //Instance Members

    }
}
