/*
 * Wraps the app's default Android shared preferences as static get and set helpers, keyed by the
 * string constants below, so every method opens the same store from whatever Context it is given.
 * Most writers use Commit, which writes synchronously, while the two Firebase token setters use
 * Apply. SetupOnLoginSuccess saves credentials, sets the logged-in and remember-me flags and loads
 * company, user and staff into TelleLioApp. LogoutCurrentUser later reads those same flags and the
 * stored push token to undo that. Saved addresses are kept as one JSON list string, and the forms
 * session id is created on first read and cleared to empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Preferences;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using Firebase.Messaging;
using Newtonsoft.Json;
using SharedCore;
using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using SharedCore.WebServices;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace TelleLio.AndroidNS.Helpers
{
    /// <summary>
    /// Holds no instance state; all data lives either in the default shared preferences or in
    /// TelleLioApp's static members.
    /// </summary>
    public class StaticPreferences
    {
        /// <summary>
        /// Preference key names. Changing a value orphans anything already stored under the old
        /// key, and readers then fall back to their defaults.
        /// </summary>
        public static string userLoggedKey = "IsUserLoggedIn";
        public static string lastLoginMethod = "lastLoginMethod";
        public static string rememberMe = "rememberMe";
        /// <summary>
        /// The LastSeenDate keys hold DateTime ticks as longs, written by the SetLastSeen methods
        /// and read back as DateTime.
        /// </summary>
        public static string lastSeenActivities = "LastSeenDate_Activities";
        public static string lastSeenDatePhoto = "LastSeenDate_Photos";
        public static string lastSeenDateVideo = "LastSeenDate_Videos";
        public static string lastSeenDateBlog = "LastSeenDate_Blogs";
        public static string lastSeenDatePromo = "LastSeenDate_Promos";
        /// <summary>
        /// serviceLocation and classLocation hold location ids as longs; 0 is both the reset value
        /// written at login and the default when unset.
        /// </summary>
        public static string serviceLocation = "serviceLocation";
        public static string classLocation = "classLocation";
        public static string homeLocation = "homeLocation";
        /// <summary>
        /// Holds one JSON array of APPAddress objects, not separate entries per address.
        /// </summary>
        public static string savedAddresses = "savedAddresses";
        /// <summary>
        /// Push token keys; the current token is sent as the device id on logout.
        /// </summary>
        public static string firebase_previousToken = "firebase_previousToken";
        public static string firebase_currentToken = "firebase_currentToken";

        public static string forms_sessionGuid = "forms_session_guid";
        /// <summary>
        /// An absent value reads as true, so the forms reminder stays on until
        /// SetDoNotRemindFormsOnHome writes false.
        /// </summary>
        public static string forms_remindOnHome = "forms_remindOnHome";

        /// <summary>
        /// Stores each permission flag under a fixed key; GetSettings reads the same keys, so the
        /// two must change together.
        /// </summary>
        public static void SaveSettings(BIUserSettings settings, Context activity)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(activity);
            var editor = preferences.Edit();
            editor.PutBoolean("Blog", settings.AllowBlog);
            editor.PutBoolean("Loyalty", settings.AllowLoyalty);
            editor.PutBoolean("Photos", settings.AllowPhotos);
            editor.PutBoolean("Promos", settings.AllowPromos);
            editor.PutBoolean("Shop", settings.AllowShop);
            editor.PutBoolean("Videos", settings.AllowVideos);
            editor.Commit();
        }

        public static BIUserSettings GetSettings(Context activity)
        {
            var settings = new BIUserSettings();
            var preferences = PreferenceManager.GetDefaultSharedPreferences(activity);
            // Any flag never saved reads as false, so with nothing stored every permission comes
            // back disallowed.
            settings.AllowBlog = preferences.GetBoolean("Blog", false);
            settings.AllowLoyalty = preferences.GetBoolean("Loyalty", false);
            settings.AllowPhotos = preferences.GetBoolean("Photos", false);
            settings.AllowPromos = preferences.GetBoolean("Promos", false);
            settings.AllowShop = preferences.GetBoolean("Shop", false);
            settings.AllowVideos = preferences.GetBoolean("Videos", false);
            return settings;
        }

        /// <summary>
        /// Stores the business under the Company, Country and CompanyId keys that GetBusiness reads
        /// back.
        /// </summary>
        public static void SaveBusinessSettings(string company, long companyId, string country, Context activity)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(activity);
            var editor = preferences.Edit();
            editor.PutString("Company", company);
            editor.PutString("Country", country);
            editor.PutLong("CompanyId", companyId);
            editor.Commit();
        }

        public static CompanyDto GetBusiness(Context activity)
        {
            var settings = new BIUserSettings();
            var preferences = PreferenceManager.GetDefaultSharedPreferences(activity);
            // A CompanyDto is always returned, with empty strings and CompanyId 0 when nothing was
            // saved.
            var business = new CompanyDto
            {
                CompanyName = preferences.GetString("Company", string.Empty),
                Country = preferences.GetString("Country", string.Empty),
                CompanyId = preferences.GetLong("CompanyId", 0L)
            };
            return business;
        }

        public static bool IsUserLoggedIn(Context pCtx)
        {
            var settings = new BIUserSettings();
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            // False until SetupOnLoginSuccess sets it; logout, DeleteUser and a failed profile
            // download set it back to false.
            return preferences.GetBoolean(userLoggedKey, false);
        }

        public static BIUser GetSavedUser(Context ctx)
        {
            var user = new BIUser();
            var preferences = PreferenceManager.GetDefaultSharedPreferences(ctx);
            // The user is stored as a JSON string under the User key and deserialized to BIUser.
            var savedUsers = preferences.GetString("User", "");
            return JsonConvert.DeserializeObject<BIUser>(savedUsers);
        }

        public static void DeleteUser(Context ctx, string pUserName, string pPassword, APPUser pUser)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(ctx);
            var editor = preferences.Edit();
            editor.PutBoolean(userLoggedKey, false);
            editor.Commit();
            LocalAuth pAuth = new LocalAuth(ctx.PackageName);
            pAuth.DeleteCredentials();
        }

        /// <summary>
        /// Logs out locally and on the server. The logged-in flag is cleared only when a single
        /// account is saved or the app is Branded, so with several accounts on a non-branded build
        /// the flag stays true.
        /// </summary>
        public static void LogoutCurrentUser(Context pCtx, LocalAuth pAuth)
        {
            if (pAuth.NumberOfAccountsSaved() == 1 || SharedConfig.AppType == SharedCore.AppType.Branded)
            {
                var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
                var editor = preferences.Edit();
                editor.PutBoolean(userLoggedKey, false);
                editor.Commit();
            }

            // The push token is read on the calling thread before the background thread starts,
            // and is then sent as the device id to the server logout.
            var deviceID = GetCurrentFirebaseToken(pCtx);
            // The server logout and chat hub disconnect run on a separate thread, so the caller
            // returns without waiting for them; any failure is only written to the console.
            var logoutThread = new System.Threading.Thread(async () =>
            {
                try
                {
                    var handler = new WebHandler();
                    await handler.Logout(pAuth, deviceID);

                    // Disconnect is invoked on the hub before the connection is stopped; if either
                    // member is null the chat step is skipped.
                    if (TelleLioApp.ChatHubProxy != null && TelleLioApp.ChatHubConnection != null)
                    {
                        await TelleLioApp.ChatHubProxy.Invoke("Disconnect");
                        TelleLioApp.ChatHubConnection.Stop();
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }
            });
            logoutThread.Start();

            // Credentials for this company and user are removed when more than one account is
            // saved or remember-me is off. Example: one account with rememberMe true clears the
            // flag but keeps the credentials.
            if (pAuth.NumberOfAccountsSaved() > 1 || !RemembersLastUser(pCtx))
            {
                pAuth.DeleteCredentials(pAuth.CompanyId, pAuth.UserName);
            }
        }

        /// <summary>
        /// Returns true only if the saved credentials match pUser's id, company data downloaded and
        /// the local user record loaded. A failed check sets the result to false, but the later
        /// steps still run.
        /// </summary>
        public static async Task<bool> SetupOnLoginSuccess(Activity pActivity, long pCompanyId, string pCompanyName, string pUserName, string pPassword, int pLoginMethod, APPUser pUser, bool pRememberMe)
        {
            bool isProfileDownloadGood = true;

            // Credentials are saved first because the LocalAuth created below reads them back, and
            // its UserId is then compared with pUser.
            var local = new LocalAuth(pActivity.PackageName);
            local.SaveCredentials(
                pUserName,
                pPassword,
                pCompanyId,
                StaticHelper.GetDeviceID(),
                StaticHelper.GetScreenWidthPx(),
                StaticHelper.GetDeviceType(),
                pUser,
                1, pCompanyName
            );

            var preferences = PreferenceManager.GetDefaultSharedPreferences(pActivity);
            var editor = preferences.Edit();
            // The login is marked successful before any download, and reverted further down if the
            // profile checks fail.
            editor.PutBoolean(userLoggedKey, true);
            editor.PutInt(lastLoginMethod, pLoginMethod);
            editor.PutBoolean(rememberMe, pRememberMe);
            editor.Commit();

            // Both chosen location ids are reset to 0 on every login.
            SetServiceLocationId(pActivity, 0);
            SetClassLocationId(pActivity, 0);

            LocalAuth pAuth = new LocalAuth(pActivity.PackageName);
            // A mismatch means the credentials read back do not belong to the user who just logged
            // in.
            if (pAuth.UserId != pUser.UserId)
            {
                isProfileDownloadGood = false;
            }
            // The later downloads and the sync use this same LocalAuth, which is also stored
            // app-wide.
            TelleLioApp.Auth = pAuth;

            var compResult = await DataHelper.DownloadCompanyData(pAuth);
            // CurrentCompany is nulled before assignment, so a failed download leaves null rather
            // than the previous company.
            TelleLioApp.CurrentCompany = null;
            if (compResult != null)
            {
                TelleLioApp.CurrentCompany = compResult;
            }
            if (TelleLioApp.CurrentCompany == null)
            {
                isProfileDownloadGood = false;
            }

            // The profile is downloaded first and then read from local data, so CurrentUser
            // reflects what the download stored; a null read marks the login failed.
            await DataHelper.DownloadMyUserProfile(pAuth);
            var result = await DataHelper.GetLocalUserData(pAuth);
            TelleLioApp.CurrentUser = null;
            if (result != null)
            {
                TelleLioApp.CurrentUser = result;
            }
            if (TelleLioApp.CurrentUser == null)
            {
                isProfileDownloadGood = false;
            }

            // AllStaff is filled with every user whose role is not CustomerUser, children
            // included; this runs even when earlier checks failed.
            var appUserService = await APPUserService.NewService();
            TelleLioApp.AllStaff = await appUserService.GetAllWithChildren(x => x.RoleId != Roles.CustomerUser, true);

            // ### If download base profile and company is not OK - login will fail
            if (!isProfileDownloadGood && !(pActivity is AddBusinessActivity))
            {
                // The editor from above is reused to write false back. AddBusinessActivity is
                // exempt, so there the flag stays true even on failure.
                editor.PutBoolean(userLoggedKey, false);
                editor.Commit();
            }

            DataHelper.SyncLocalData(pAuth, true);

            // The chat hub connection is queued on the thread pool and not awaited, so the
            // returned result does not depend on it.
            System.Threading.ThreadPool.QueueUserWorkItem(async (state) =>
            {
                await TelleLioApp.ConnectToChatHub();
            });

            return (isProfileDownloadGood);
        }

        public static int GetLastLoginMethod(Context pCtx)
        {
            //0 = websitebuilder
            //1 = api

            var settings = new BIUserSettings();
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            // Returns 1 when no login method has been stored.
            return preferences.GetInt(lastLoginMethod, 1);
        }

        public static bool RemembersLastUser(Context pCtx)
        {
            var settings = new BIUserSettings();
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            // Defaults to false, and false makes LogoutCurrentUser delete the credentials.
            return preferences.GetBoolean(rememberMe, false);
        }

        /// <summary>
        /// Stores the current local time as ticks under the key for the given post type; any other
        /// type writes nothing, though Commit still runs.
        /// </summary>
        public static void SetLastSeenForGallery(Context pCtx, PostTypeEnum pType)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            switch (pType)
            {
                case PostTypeEnum.Photo:
                    editor.PutLong(lastSeenDatePhoto, DateTime.Now.Ticks);
                    break;
                case PostTypeEnum.Promo:
                    editor.PutLong(lastSeenDatePromo, DateTime.Now.Ticks);
                    break;
                case PostTypeEnum.Video:
                    editor.PutLong(lastSeenDateVideo, DateTime.Now.Ticks);
                    break;
                case PostTypeEnum.Blog:
                    editor.PutLong(lastSeenDateBlog, DateTime.Now.Ticks);
                    break;
            }
            editor.Commit();
        }

        public static DateTime GetLastSeenForGallery(Context pCtx, PostTypeEnum pType)
        {
            // Starts at now, which is what post types without a case return.
            DateTime result = DateTime.Now;
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            switch (pType)
            {
                case PostTypeEnum.Photo:
                    // When nothing was saved the default is one day before now; for example, a
                    // call at 10:00 returns 10:00 the previous day.
                    result = new DateTime(preferences.GetLong(lastSeenDatePhoto, DateTime.Now.AddDays(-1).Ticks));
                    break;
                case PostTypeEnum.Promo:
                    result = new DateTime(preferences.GetLong(lastSeenDatePromo, DateTime.Now.AddDays(-1).Ticks));
                    break;
                case PostTypeEnum.Video:
                    result = new DateTime(preferences.GetLong(lastSeenDateVideo, DateTime.Now.AddDays(-1).Ticks));
                    break;
                case PostTypeEnum.Blog:
                    result = new DateTime(preferences.GetLong(lastSeenDateBlog, DateTime.Now.AddDays(-1).Ticks));
                    break;
            }
            return result;
        }

        public static void SetLastSeenForActivities(Context pCtx)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            // Uses the same tick format as the gallery keys; GetLastSeenForActivities reads it
            // back.
            editor.PutLong(lastSeenActivities, DateTime.Now.Ticks);
            editor.Commit();
        }

        public static DateTime GetLastSeenForActivities(Context pCtx)
        {
            DateTime result = DateTime.Now;
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            // Falls back to one day before now when unset. The ticks carry no time zone, so the
            // result is the local time that was stored.
            result = new DateTime(preferences.GetLong(lastSeenActivities, DateTime.Now.AddDays(-1).Ticks));
            return result;
        }

        /// <summary>
        /// Apply updates the in-memory value at once and writes to disk in the background, unlike
        /// the Commit used by most other setters.
        /// </summary>
        public static void SetPreviousFirebaseToken(Context pCtx, string pOldToken)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            editor.PutString(firebase_previousToken, pOldToken);
            editor.Apply();
        }

        public static string GetPreviousFirebaseToken(Context pCtx)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            // Empty string when no token has been stored.
            return preferences.GetString(firebase_previousToken, "");
        }

        public static void SetCurrentFirebaseToken(Context pCtx, string pToken)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            editor.PutString(firebase_currentToken, pToken);
            editor.Apply();
        }

        public static string GetCurrentFirebaseToken(Context pCtx)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            // Returns empty when no token is stored, and that empty value is what logout then
            // sends.
            return preferences.GetString(firebase_currentToken, "");
        }

        public static void SetServiceLocationId(Context pCtx, long pLocationId)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            editor.PutLong(serviceLocation, pLocationId);
            editor.Commit();
        }

        public static long GetServiceLocationId(Context pCtx)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            // 0 when no service location has been chosen, the same value login writes.
            return preferences.GetLong(serviceLocation, 0);
        }

        public static void SetClassLocationId(Context pCtx, long pLocationId)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            editor.PutLong(classLocation, pLocationId);
            editor.Commit();
        }

        public static long GetClassLocationId(Context pCtx)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            return preferences.GetLong(classLocation, 0);
        }

        public static void SetDoNotRemindFormsOnHome(Context pCtx)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            editor.PutBoolean(forms_remindOnHome, false);
            editor.Commit();
        }

        /// <summary>
        /// True only when a user is loaded, that user has at least one incomplete form, and
        /// reminders are not turned off. Example: IncompleteFormsCount 2 with the key unset gives
        /// true.
        /// </summary>
        public static bool ShouldRemindIncompleteForms(Context pCtx)
        {
            bool result = false;
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            if (TelleLioApp.CurrentUser != null &&
                TelleLioApp.CurrentUser.IncompleteFormsCount > 0 &&
                preferences.GetBoolean(forms_remindOnHome, true))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Adds the address unless one with the same Address1 and PostalCode is already stored,
        /// then rewrites the whole JSON list.
        /// </summary>
        public static void TrySaveAddressToList(Context pCtx, APPAddress pItem)
        {
            List<APPAddress> result = new List<APPAddress>();

            try
            {
                var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
                var editor = preferences.Edit();
                var old = preferences.GetString(savedAddresses, string.Empty);

                if (!string.IsNullOrEmpty(old))
                {
                    result = JsonConvert.DeserializeObject<List<APPAddress>>(old);
                    // Matching uses only Address1 and PostalCode, so an entry with the same street
                    // and postcode but other differing fields is not added.
                    if (result.Where(x => x.Address1 == pItem.Address1 && x.PostalCode == pItem.PostalCode).Count() == 0)
                    {
                        result.Add(pItem);

                        var jsonData = JsonConvert.SerializeObject(result);
                        editor.PutString(savedAddresses, jsonData);
                    }
                }
                else
                {
                    result.Add(pItem);

                    var jsonData = JsonConvert.SerializeObject(result);
                    editor.PutString(savedAddresses, jsonData);
                }

                // Commit runs even when nothing was added, leaving the stored list unchanged; an
                // exception skips it and discards the change.
                editor.Commit();
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Always returns a list, which is empty when nothing is stored, when the JSON deserializes
        /// to null, or when parsing throws.
        /// </summary>
        public static List<APPAddress> GetSavedAddresses(Context pCtx)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            List<APPAddress> result = new List<APPAddress>();

            try
            {
                var old = preferences.GetString(savedAddresses, string.Empty);
                if (!string.IsNullOrEmpty(old))
                {
                    var data = JsonConvert.DeserializeObject<List<APPAddress>>(old);
                    if (data != null)
                    {
                        result = data;
                    }
                }
            }
            catch (Exception e)
            {

            }

            return result;
        }

        public static void TryRemoveAddressFromList(Context pCtx, APPAddress pItem)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            List<APPAddress> old = new List<APPAddress>();

            try
            {
                var oldRaw = preferences.GetString(savedAddresses, string.Empty);
                if (!string.IsNullOrEmpty(oldRaw))
                {
                    old = JsonConvert.DeserializeObject<List<APPAddress>>(oldRaw);
                    if (old != null)
                    {
                        // Single requires exactly one match on Address1 and PostalCode; with none
                        // or several it throws, the catch swallows it and the stored list stays as
                        // it is.
                        var item = old.Single(x => x.Address1 == pItem.Address1 && x.PostalCode == pItem.PostalCode);
                        old.Remove(item);

                        var jsonData = JsonConvert.SerializeObject(old);
                        editor.PutString(savedAddresses, jsonData);
                        editor.Commit();
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Creates and persists a new GUID on first use or after ClearFormSessionId, so repeated
        /// calls return the same id until it is cleared.
        /// </summary>
        public static string GetFormSessionId(Context pCtx)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            var result = preferences.GetString(forms_sessionGuid, "");
            if (string.IsNullOrWhiteSpace(result))
            {
                result = System.Guid.NewGuid().ToString();
                editor.PutString(forms_sessionGuid, result);
                editor.Commit();
            }
            return result;
        }

        public static void ClearFormSessionId(Context pCtx)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(pCtx);
            var editor = preferences.Edit();
            // Writes an empty string rather than removing the key; GetFormSessionId treats a blank
            // value as missing and generates a new id.
            editor.PutString(forms_sessionGuid, "");
            editor.Commit();
        }
    }
}
