/*
 * Handles account changes: logging out, reacting to unauthorized or expired-token responses,
 * prompting for an app update, and keeping BookItApp's auth, user, company and staff in step with
 * the stored LocalAuth. The session handlers act only when the failing auth belongs to the stored
 * current user. A lock-guarded flag lets them show one alert at a time, and they log out from the
 * alert's callback. Logout then goes to Landing, Login or Home, depending on app type and the
 * number of saved accounts.
 */
using System;
using System.Threading;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;

using TelleLio.Models.Enums;

using TelleLio.AndroidNS;
using TelleLio.AndroidNS.Helpers;
using BookItCore.AppLocalization;
using SharedCore.Enums;
using Android.Content;
using Android.Content.Res;

namespace SharedCore
{
    public static class AccountHandler
    {
		/// <summary>
		/// Branded apps go back to Landing. Otherwise the saved-account count is read before
		/// logging out. Exactly one opens Login. Any other count, zero included, makes the first
		/// saved account current, reloads its data in the background and opens Home. Each route
		/// clears the task, so Back cannot reach the logged-out account's screens.
		/// </summary>
		public static void LogoutCurrentAccount(Android.App.Activity pContext)
		{

			var auth = new SharedCore.AuthServices.LocalAuth(pContext.ApplicationContext.PackageName);
			if (SharedConfig.AppType == AppType.Branded)
			{
				StaticPreferences.LogoutCurrentUser(pContext, auth);
				var intent = new Intent(pContext, typeof(TelleLio.AndroidNS.LandingActivity));
				intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);
				pContext.StartActivity(intent);
			}
			else
			{
				var nofSavedAccounts = auth.NumberOfAccountsSaved();
				StaticPreferences.LogoutCurrentUser(pContext, auth);

				if (nofSavedAccounts == 1)
				{
					var intent = new Intent(pContext, typeof(TelleLio.AndroidNS.LoginActivity));//we should goto login
					intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);
					pContext.StartActivity(intent);
				}
				else
				{
					var progress = StaticHelper.GetLoadingDialog(pContext);
					auth.SwitchAccountsToFirst();
					// Rebuilt after the switch so that BookItApp.Auth and the loads below use a
					// LocalAuth created after switching, not the one created before it.
					auth = new AuthServices.LocalAuth(pContext.ApplicationContext.PackageName);

					// Company, user and staff are loaded off the UI thread. The loading dialog is
					// closed and Home is opened only after all three have finished or one has failed.
					ThreadPool.QueueUserWorkItem(async (state) =>
					{
						try
						{
							BookItApp.Auth = auth;
							BookItApp.CurrentCompany = await DataHelper.GetCompany(auth);
							BookItApp.CurrentUser = await DataHelper.GetLocalUserData(auth);
							// Staff is every user whose role is not CustomerUser.
							BookItApp.AllStaff = await (await APPUserService.NewService()).GetAllWithChildren(x => x.RoleId != Roles.CustomerUser);
						}
						catch (Exception ex)
						{
							// A failure skips the remaining loads and leaves their globals as they
							// were; Home still opens below.
							LogError(ex);
						}

						pContext.RunOnUiThread(() =>
						{
							progress.Dismiss();
							var intent = new Intent(pContext, typeof(TelleLio.AndroidNS.HomeActivity));
							intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);
							pContext.StartActivity(intent);
						});
					});
				}
			}
		}

		public static string CustomUserAgentIdentifier = string.Empty;

		/// <summary>
		/// This flag allows only one session alert at a time, shared by the unauthorized and
		/// expired cases. It is cleared when the alert's callback runs, or when no alert could be shown.
		/// </summary>
		static bool IsShowingSessionExpiredAlert = false;
		/// <summary>
		/// Makes the check-and-set in TryBeginSessionAlert atomic across threads.
		/// </summary>
		static readonly object SessionAlertLock = new object();

		/// <summary>
		/// Sets the flag and returns true only if it was clear; later callers get false until a
		/// callback or a failure path clears it.
		/// </summary>
		private static bool TryBeginSessionAlert()
		{
			lock (SessionAlertLock)
			{
				if (IsShowingSessionExpiredAlert)
				{
					return false;
				}
				IsShowingSessionExpiredAlert = true;
				return true;
			}
		}
		public static void HandleUnauthorized(SharedCore.AuthServices.LocalAuth pAuthUsed)
		{
			//Check to ensure current user is the one who is unauthorized
			var currentAuth = new SharedCore.AuthServices.LocalAuth(Android.App.Application.Context.PackageName);

			// The claim is taken last, so a request made for a user other than the stored current
			// one is ignored without blocking a later alert.
			if (currentAuth != null && pAuthUsed.UserId == currentAuth.UserId && TryBeginSessionAlert())
			{
				try
				{
					if (BookItApp.CurrentActivity != null)
					{
						IsShowingSessionExpiredAlert = true;
						BookItApp.CurrentActivity.RunOnUiThread(() =>
						{
							BookItApp.CurrentActivity.Alert(
                                Labels.common_something_changed,
                                Messages.common_error_relogin_credentials_not_matching,
								() =>
								{
									// Cleared before logout so that a session problem after it can
									// raise its own alert.
									IsShowingSessionExpiredAlert = false; LogoutCurrentAccount(BookItApp.CurrentActivity);
								});
						});
					}
					else
					{
						// There is no activity to show an alert on, so the claim is released for a
						// later attempt.
						IsShowingSessionExpiredAlert = false;
					}
				}
				catch (Exception)
				{
					IsShowingSessionExpiredAlert = false;
				}
			}
		}

		/// <summary>
		/// Same flow as HandleUnauthorized, with the session-expired title and message.
		/// </summary>
		public static void HandleTokenExpired(SharedCore.AuthServices.LocalAuth pAuthUsed)
		{
			//Check to ensure current user is the one who is unauthorized
			var currentAuth = new SharedCore.AuthServices.LocalAuth(Android.App.Application.Context.PackageName);

			if (currentAuth != null && pAuthUsed.UserId == currentAuth.UserId && TryBeginSessionAlert())
			{
				try
				{
					if (BookItApp.CurrentActivity != null)
					{
						IsShowingSessionExpiredAlert = true;
						BookItApp.CurrentActivity.RunOnUiThread(() =>
						{
							BookItApp.CurrentActivity.Alert(Labels.common_sessionExpired, Messages.common_sessionExpired, () =>
							{
								IsShowingSessionExpiredAlert = false; LogoutCurrentAccount(BookItApp.CurrentActivity);
							});
						});
					}
					else
					{
						IsShowingSessionExpiredAlert = false;
					}
				}
				catch (Exception)
				{
					IsShowingSessionExpiredAlert = false;
				}
			}
		}

		/// <summary>
		/// Opens the update prompt on the UI thread, passing the company's Android app link when
		/// one is loaded. The type check runs inside the callback, so no second prompt opens while
		/// the prompt is already the current activity.
		/// </summary>
		public static void HandleOutOfDate()
		{

			if (BookItApp.CurrentActivity != null)
			{
				BookItApp.CurrentActivity.RunOnUiThread(() =>
				{
					if (!(BookItApp.CurrentActivity is VersionPromptActivity))
					{
						var appStore = "";
						if (BookItApp.CurrentCompany != null && !string.IsNullOrEmpty(BookItApp.CurrentCompany.AndroidAppLink))
						{
							appStore = BookItApp.CurrentCompany.AndroidAppLink;
						}

						VersionPromptActivity.OpenActivity(BookItApp.CurrentActivity, appStore);
					}
				});
			}
		}

		/// <summary>
		/// Replaces BookItApp.CurrentUser only when pItem is the stored current user; updates for
		/// other users are ignored.
		/// </summary>
		public static void HandleCurrentUserUpdate(APPUser pItem)
		{
			var currentAuth = new SharedCore.AuthServices.LocalAuth(Android.App.Application.Context.PackageName);
			if (currentAuth != null)
			{
				if (currentAuth.UserId == pItem.UserId)
				{
					BookItApp.CurrentUser = pItem;
				}
			}
		}

		/// <summary>
		/// Same rule for the company: only a CompanyId that matches the stored auth replaces
		/// BookItApp.CurrentCompany.
		/// </summary>
		public static void HandleCurrentCompanyUpdate(APPCompany pItem)
		{

			var currentAuth = new SharedCore.AuthServices.LocalAuth(Android.App.Application.Context.PackageName);
			if (currentAuth != null)
			{
				if (currentAuth.CompanyId == pItem.CompanyId)
				{
					BookItApp.CurrentCompany = pItem;
				}
			}

		}

		/// <summary>
		/// Starts from the token saved in preferences. A non-empty live Firebase token replaces it
		/// and is saved back. If reading the live token throws, the saved token is returned.
		/// </summary>
		internal static string GetFirebaseToken()
		{
			var context = Android.App.Application.Context;
			var FCMToken = StaticPreferences.GetCurrentFirebaseToken(context);
			try
			{
				var liveToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
				if (!string.IsNullOrEmpty(liveToken) && liveToken != null)
				{
					FCMToken = liveToken;
					StaticPreferences.SetCurrentFirebaseToken(context, FCMToken);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
			return FCMToken;
		}

		internal static long GetCurrentUserId()
		{
			long userId = 0;// By default its 0. 
			if (BookItApp.Auth != null)
			{
				userId = BookItApp.Auth.UserId;
			}
			return userId;
		}

		/// <summary>
		/// Reports to App Center Crashes and the console; an exception from reporting itself is
		/// swallowed, so logging never throws to the caller.
		/// </summary>
		public static void LogError(Exception ex)
		{
			try
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
				Console.WriteLine(ex);
			}
			catch (Exception)
			{
			}
		}


	}
}
