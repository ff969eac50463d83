/*
 * Static helpers that either fetch one record from the web service and open its screen, or edit
 * the per-user schedule list cached under "cached_client_scheduled". The fetch helpers send the
 * request on a background thread. They then switch to the UI thread to dismiss the loading dialog
 * and either open an activity or show a toast or alert. The cache helpers read the list for the
 * user's id with DataHelper.GetCachedListData, change it in memory and write the whole list back
 * with SaveCachedListData.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using TelleLio.Models.Models;
using SharedCore.AuthServices;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using SharedCore.WebServices;
using ThreadPool = System.Threading.ThreadPool;

namespace TelleLio.AndroidNS.Helpers;

public class Data
{
    /// <summary>
    /// Fetches the in-app consultation with id pId and opens the first one returned. pContext must
    /// be an Activity, because the cast happens on the worker thread once the response arrives.
    /// </summary>
    public static void ShowConsultationDetails(Context pContext, long pId)
    {
        // Auth is built from the package name here, while the other fetch helpers take pAuth or
        // use BookItApp.Auth.
        LocalAuth auth = new LocalAuth (pContext.PackageName);
        ProgressDialog progress = StaticHelper.GetLoadingDialog(pContext);
		
        ThreadPool.QueueUserWorkItem(async o =>
        {
            BIServiceConsultationReturn ret = await WebHandler.Instance.GetInAppConsultation(auth, pId);
            
            ((Activity)pContext).RunOnUiThread(() =>
            {
                progress.Dismiss();
                // A null response is shown as a connection error. A failed response, or a
                // successful one with no consultations, shows the server's Message as an error
                // toast.
                if (ret != null)
                {
                    if (ret.Success)
                    {
                        if (ret.Consultations.Count > 0)
                        {
                            AppConsultContainerActivity.OpenActivity(pContext, ret.Consultations.First());
                        }
                        else
                        {
                            ((Activity)pContext).ToastMessage(ret.Message, ToastMessageStatus.Error, ToastLength.Short);
                        }
                    }
                    else
                    {
                        ((Activity)pContext).ToastMessage(ret.Message, ToastMessageStatus.Error, ToastLength.Short);
                    }
                }
                else
                {
                    ((Activity)pContext).ToastMessage(BookItCore.AppLocalization.Labels.common_connectionError, ToastMessageStatus.Error, ToastLength.Short);
                }
            });
        });        
    }
    
	/// <summary>
	/// Opens the purchased package only when the server returns exactly one package for this
	/// package and purchase id pair.
	/// </summary>
	public static void GoToPurchasedPackage(Activity pActivity, LocalAuth pAuth, long pPackageId, long pPackagePurchaseId, APPUserPackages aPPUserPackages = null, bool pShowingPackagePurchase = false)
	{
		ProgressDialog progressDialog = new ProgressDialog (pActivity);
		progressDialog = StaticHelper.GetLoadingDialog (pActivity);

		ThreadPool.QueueUserWorkItem(async o =>
		{
			BIPackageReturn ret = await WebHandler.Instance.GetMyPackage (pAuth, pPackageId, pPackagePurchaseId);

			pActivity.RunOnUiThread(() =>
			{
				progressDialog.Dismiss();
				
                if (ret != null)
				{
                    // A count of 0 or 2 or more is treated like a failure, so ret.Message appears
                    // as an Info toast rather than an error.
                    if ((ret.Success) && (ret.Packages.Count == 1))
                    {
                        APPPackage myPackage = new APPPackage(ret.Packages.First());

						PackageDetailActivity.OpenActivity(pActivity, myPackage, 0, aPPUserPackages, pShowingPackagePurchase, null, "");
                    }
					else {
						pActivity.ToastMessage(ret.Message, ToastMessageStatus.Info, ToastLength.Short);
					}
				}
				else {
					pActivity.ToastMessage(BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater, ToastMessageStatus.Info, ToastLength.Short);
				}
			});
		});
	}     
	/// <summary>
	/// Loads a class and opens its detail screen on the schedule entry that matches the given date,
	/// time, employee and location.
	/// </summary>
	public static void ViewClass(Activity pActivity, long pClassId, DateTime pDate, TimeSpan pTime, long pEmployeeId, long pLocationId, long pClassMasterScheduleId)
	{
		ProgressDialog progressDialog = new ProgressDialog (pActivity);
		progressDialog = StaticHelper.GetLoadingDialog (pActivity);

		ThreadPool.QueueUserWorkItem(async o =>
		{
			BIClassReturn ret = null;
			// A master schedule id above 0 picks the id-based lookup. For 0 or a negative value
			// the class is looked up by location, employee, date and time, with pDate reduced to
			// its date part.
			if (pClassMasterScheduleId > 0)
			{
				ret = await WebHandler.Instance.GetClass(BookItApp.Auth, pClassId, pClassMasterScheduleId);
			}
			else
			{
				ret = await WebHandler.Instance.GetClass(BookItApp.Auth, pClassId, pLocationId, pEmployeeId, pDate.Date, pTime);
			}

			pActivity.RunOnUiThread(() =>
			{
				progressDialog.Dismiss();
				
                if (ret != null)
				{
                    if ((ret.Success) && (ret.Classes.Count > 0))
                    {
                        var aClass = ret.Classes.First();
                        // If the first class has no schedules, nothing opens and no message is
                        // shown.
                        if (aClass.Schedules.Count > 0)
                        {
                            // FirstOrDefault gives null when no schedule matches all four
                            // criteria, and that null is passed to the APPClassSchedule
                            // constructor as is.
                            BIClassSchedule classSchedule = aClass.Schedules.Where(x => x.StartTime.Date == pDate.Date && x.StartTime.TimeOfDay == pTime && x.StaffId == pEmployeeId && x.LocationId == pLocationId).FirstOrDefault();

	                        ClassDetailActivity.OpenActivity(pActivity, aClass, new APPClassSchedule(aClass, classSchedule), null);	                        
                        }
                    }
					else {
						pActivity.ToastMessage(ret.Message, ToastMessageStatus.Error, ToastLength.Short);
					}
				}
				else {
					pActivity.ToastMessage(BookItCore.AppLocalization.Labels.common_connectionError, ToastMessageStatus.Error, ToastLength.Short);
				}
			});
		});
	}
	public static void GoToFormSummary(Activity pActivity, long pFormDataId, bool pViewOnly)
	{
		ProgressDialog progressDialog = new ProgressDialog(pActivity);
		ThreadPool.QueueUserWorkItem(async o =>
		{
			// The worker thread waits on this event until the UI callback below has run.
			System.Threading.ManualResetEventSlim mre = new System.Threading.ManualResetEventSlim (false);

            var ret = await DataHelper.DownloadFormData(BookItApp.Auth, pFormDataId, BookItApp.Auth.UserId);

            pActivity.RunOnUiThread(() =>
			{
				progressDialog.Dismiss();

                if (ret != null) {
                    if (ret.Success) {
	                    FormSummaryActivity.OpenActivity(pActivity, pFormDataId);	                    
                    }
                    else {
                        pActivity.Alert(BookItCore.AppLocalization.Labels.common_requestFailed, ret.Message);
                    }
                }
                else {
                    pActivity.Alert(BookItCore.AppLocalization.Labels.common_requestFailed, BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater);
                }
                mre.Set();
			});
			mre.Wait ();
		});
	}
    /// <summary>
    /// Sends the last-read update on a new thread, and nothing here waits for it or inspects the
    /// reply.
    /// </summary>
    public static void UpdateLastReadFor(long pAppointmentId, long pConsultationId)
    {
        new System.Threading.Thread(async () =>
        {
            LocalAuth auth = new LocalAuth (Application.Context.PackageName);
            BIAppointmentChatReturn ret = await WebHandler.Instance.UpdateLastReadFor(auth, pAppointmentId, pConsultationId);
        }).Start();
    }

    /// <summary>
    /// Appends pItem to the cached list, or starts a new list holding only pItem when no cache
    /// exists yet. There is no check for an existing entry with the same type and appointment id.
    /// </summary>
    public static void AddScheduledItemToCache(LocalAuth pAuth, APPScheduleListItem pItem)
    {
        DataHelper.CachedListData<APPScheduleListItem> cachedSchedules = DataHelper.GetCachedListData<APPScheduleListItem>("cached_client_scheduled", pAuth.UserId);
        if (cachedSchedules != null)
        {
            cachedSchedules.Data.Add(pItem);
        }
        else
        {
            cachedSchedules = new DataHelper.CachedListData<APPScheduleListItem>();
            cachedSchedules.Data = new();
            cachedSchedules.Data.Add(pItem);
        }
        DataHelper.SaveCachedListData(cachedSchedules.Data, "cached_client_scheduled", pAuth.UserId);
    }
    public static void RemoveScheduledItemFromCache(LocalAuth pAuth, APPScheduleListItem pItem)
    {
        DataHelper.CachedListData<APPScheduleListItem> cachedSchedules = DataHelper.GetCachedListData<APPScheduleListItem>("cached_client_scheduled", pAuth.UserId);
        if (cachedSchedules != null)
        {
            // Every entry with the same Type and AppointmentId is dropped. When none match, the
            // list is saved unchanged.
            cachedSchedules.Data = cachedSchedules.Data.Where(x => !(x.Type == pItem.Type && x.AppointmentId == pItem.AppointmentId)).ToList();
        }
        // When no cache exists, nothing is written, so no empty list is created.
        if (cachedSchedules != null) DataHelper.SaveCachedListData(cachedSchedules.Data, "cached_client_scheduled", pAuth.UserId);
    }
    public static void RemoveReminderItemFromCache(LocalAuth pAuth, long pServiceId)
    {
        DataHelper.CachedListData<APPScheduleListItem> cachedSchedules = DataHelper.GetCachedListData<APPScheduleListItem>("cached_client_scheduled", pAuth.UserId);
        if (cachedSchedules != null)
        {
            // Only the first matching reminder is removed. For example, with two Reminder entries
            // for service 5, one call leaves one of them behind.
            int index = cachedSchedules.Data.FindIndex(x => x.Type == ScheduleItemType.Reminder && x.ServiceId == pServiceId);
            if (index >= 0)
            {
                cachedSchedules.Data.RemoveAt(index);
            }
        }
        if (cachedSchedules != null) DataHelper.SaveCachedListData(cachedSchedules.Data, "cached_client_scheduled", pAuth.UserId);
    }
    public static void RemoveInAppConsultationFromCache(LocalAuth pAuth, long pConsultationId)
    {
        DataHelper.CachedListData<APPScheduleListItem> cachedSchedules = DataHelper.GetCachedListData<APPScheduleListItem>("cached_client_scheduled", pAuth.UserId);
        if (cachedSchedules != null)
        {
            // Consultations are matched by storing the consultation id in AppointmentId, and every
            // match is removed.
            cachedSchedules.Data = cachedSchedules.Data.Where(x => !(x.Type == ScheduleItemType.AppConsultation && x.AppointmentId == pConsultationId)).ToList();
        }
        if (cachedSchedules != null) DataHelper.SaveCachedListData(cachedSchedules.Data, "cached_client_scheduled", pAuth.UserId);
    }
    public static void UpdateClientAppointmentFromCache(LocalAuth pAuth, APPScheduleListItem pItem)
    {
        DataHelper.CachedListData<APPScheduleListItem> cachedSchedules = DataHelper.GetCachedListData<APPScheduleListItem>("cached_client_scheduled", pAuth.UserId);
        if (cachedSchedules != null)
        {
            // Works as a replace: matching entries are removed and pItem is appended, so the item
            // moves to the end of the list. With no cache, pItem is not stored.
            cachedSchedules.Data = cachedSchedules.Data.Where(x => !(x.Type == pItem.Type && x.AppointmentId == pItem.AppointmentId)).ToList();
            cachedSchedules.Data.Add(pItem);
        }
        if (cachedSchedules != null) DataHelper.SaveCachedListData(cachedSchedules.Data, "cached_client_scheduled", pAuth.UserId);
    }

    public static void UpdateCachedChatCount(LocalAuth pAuth, ScheduleItemType pType, long pAppointmentId, long pUnreadCount)
    {
        DataHelper.CachedListData<APPScheduleListItem> cachedSchedules = DataHelper.GetCachedListData<APPScheduleListItem>("cached_client_scheduled", pAuth.UserId);
        if (cachedSchedules != null)
        {
            // Only the first entry with this type and id gets the new count. The list is saved
            // even when no entry matches.
            int index = cachedSchedules.Data.FindIndex(x => x.Type == pType && x.AppointmentId == pAppointmentId);
            if (index >= 0)
            {
                cachedSchedules.Data[index].UnreadChatCount = pUnreadCount;
            }
            DataHelper.SaveCachedListData(cachedSchedules.Data, "cached_client_scheduled", pAuth.UserId);
        }
    }
}
