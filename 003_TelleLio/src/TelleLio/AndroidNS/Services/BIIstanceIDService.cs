/*
 * Reacts to a Firebase instance-ID token refresh by comparing the new token with the one stored in
 * preferences and saving the old and new tokens as a pair. If both LocalAuth and the stored
 * preference flag report a logged-in user, it sends that pair to the web service on a thread-pool
 * thread. Branded builds update only the main account. Other builds update each saved account, or
 * the main account when no account list is returned. Exceptions thrown before the work is queued
 * are written to the console.
 */
using System;
using Android.App;
using Firebase.Iid;
using TelleLio.AndroidNS.Helpers;
using SharedCore.AuthServices;
using SharedCore.WebServices;
using Xamarin.Auth;

namespace TelleLio.AndroidNS.Services
{
    [Service(Name = "com.selrario.BookIt.AndroidNS.Services.BIInstanceIDService", Exported = true), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class BIIstanceIDService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            try
            {
                string oldToken = StaticPreferences.GetCurrentFirebaseToken(this);
                string newToken = FirebaseInstanceId.Instance.Token;
                // An unchanged token ends the method early, so preferences and the server are left
                // alone.
                if (oldToken.Equals(newToken))
                {
                    return;
                }
                //Save the token in shared preferences for later use.
                StaticPreferences.SetPreviousFirebaseToken(this, oldToken);
                // The token pair is saved before any login check, so preferences stay current even
                // when no server call follows.
                StaticPreferences.SetCurrentFirebaseToken(this, newToken);

                var mainAuth = new LocalAuth(Android.App.Application.Context.PackageName);
                // LocalAuth and the preference flag must both report a login; if either one does
                // not, the token is saved locally only.
                if (mainAuth != null && mainAuth.IsLoggedIn() && StaticPreferences.IsUserLoggedIn(Android.App.Application.Context))
                {
                    // Queuing the work lets the refresh callback return without waiting for
                    // network calls; inside, the awaits update accounts one after another.
                    System.Threading.ThreadPool.QueueUserWorkItem(async (state) => {
                        if(SharedCore.SharedConfig.AppType == SharedCore.AppType.Branded)
                        {
                            await WebHandler.Instance.UpdateDeviceId(mainAuth, oldToken, newToken);
                        }
                        else
                        {
                            var accounts = mainAuth.GetAllSavedAccounts();
                            // A null list falls back to the main account, while an empty list
                            // makes no calls at all.
                            if(accounts != null)
                            {
                                foreach (var acct in accounts)
                                {
                                    var auth = new LocalAuth(acct);
                                    if (auth != null)
                                    {
                                        await WebHandler.Instance.UpdateDeviceId(auth, oldToken, newToken);
                                    }
                                }
                            }
                            else
                            {
                                await WebHandler.Instance.UpdateDeviceId(mainAuth, oldToken, newToken);
                            }
                        }
                    });
                }
                
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
