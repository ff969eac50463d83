/*
 * Connects the server calls, the local database services and per-user JSON files under the
 * application data folder. Download methods call WebHandler, store the response in the database or
 * a file, stamp the area's local update time and often return the stored copy. Get methods read
 * that local copy, and some download first when nothing is stored. The appointment caches merge
 * each batch into the stored lists by id, so a row is either replaced or appended.
 * ShouldUpdateArea compares the stored local update time with the stored server time to decide
 * whether a screen must fetch again.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using SharedCore.AuthServices;
using Android.Webkit;
using SQLiteNetExtensions.Extensions;
using SharedCore.Domain;
using SharedCore.WebServices;
using System.IO;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.DataServices.Implementation;
using System.Linq;
using Xamarin.Android.Net;
using Newtonsoft.Json;
using Plugin.Connectivity;
using TelleLio.Models.Enums;
using System.Globalization;

namespace SharedCore.Helpers
{
    /// <summary>
    /// Static and holds no fields of its own. The shared state it touches is the files named by
    /// base name plus "_" plus user id, the database services, and
    /// StringFormatHelper.mCompanyCurrencySymbol, which the company methods overwrite.
    /// </summary>
    public static class DataHelper
    {
        #region JSON Manipulations
        /// <summary>
        /// Wrapper stored around a cached list so that a file can be checked against the user it
        /// was saved for. GetCachedListData rejects it when the user differs or the list is empty.
        /// </summary>
        public class CachedListData<T>
        {
            /// <summary>
            /// Stamped with the local DateTime.Now when the list is saved, not when the server
            /// produced the data.
            /// </summary>
            public DateTime LastRetrieved { get; set; }
            /// <summary>
            /// Compared with the requested user id on load. A file is ignored when the two differ,
            /// even though the file name already carries the id.
            /// </summary>
            public long UserId { get; set; }
            public List<T> Data { get; set; }
        }

        /// <summary>
        /// Single-value form of CachedListData. GetCachedData requires only that Data is not null,
        /// so an object with no content still counts as a hit.
        /// </summary>
        public class CachedData<T>
        {
            public DateTime LastRetrieved { get; set; }
            public long UserId { get; set; }
            public T Data { get; set; }
        }

        /// <summary>
        /// Writes the text to a file of that name in LocalApplicationData and returns true only
        /// when the write finished without an exception. Any failure is printed and gives false.
        /// Callers such as DownloadLatestPhotos use that result to decide whether to stamp the
        /// local update time.
        /// </summary>
        public static bool SaveSerializedToFile(string pFilename, string pSerializedObj)
        {
            var rvalue = false;

            try
            {
                // StreamWriter opened on a path replaces any existing file, so each save
                // overwrites the whole cache. WriteLine adds a trailing newline, which JsonConvert
                // ignores when the text is read back.
                using (StreamWriter outputFile = new StreamWriter(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), pFilename)))
                {
                    outputFile.WriteLine(pSerializedObj);
                }
                // Set only after the using block has disposed the writer, so true means the text
                // was flushed to disk.
                rvalue = true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return rvalue;
        }

        /// <summary>
        /// File.Delete does not throw when the file is absent, so this returns true both when a
        /// file was removed and when there was none.
        /// </summary>
        private static bool DeleteCachedFile(string pFilename)
        {
            var rvalue = false;

            try
            {
                System.IO.File.Delete(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), pFilename));
                rvalue = true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return rvalue;
        }
        /// <summary>
        /// Serializes the list inside a CachedListData envelope and writes it under the per-user
        /// name. Returns false for a null list, a user id of zero or below, or a failed write.
        /// Unlike SaveCachedData, it reports the outcome to the caller.
        /// </summary>
        public static bool SaveCachedListData<T>(List<T> pData, string pFileName, long pUserId)
        {
            // The user id is appended to whatever name is given, including an extension. For
            // example, "latest_photos.txt" for user 42 becomes "latest_photos.txt_42" and
            // "cached_blocks" becomes "cached_blocks_42".
            pFileName = pFileName + "_" + pUserId.ToString();
            // An empty list passes this check and is written. GetCachedListData then reports that
            // file as missing, so saving an empty list works as clearing it.
            if (pData != null && pUserId > 0)
            {
                try
                {
                    var existingData = new CachedListData<T>()
                    {
                        LastRetrieved = DateTime.Now,
                        UserId = pUserId,
                        Data = pData
                    };

                    var serialized = JsonConvert.SerializeObject(existingData);
                    return DataHelper.SaveSerializedToFile(pFileName, serialized);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the file is missing or unreadable, when the JSON does not parse, when
        /// the stored user differs, or when the list is empty or starts with a null item. Callers
        /// therefore treat null as an empty list.
        /// </summary>
        public static CachedListData<T> GetCachedListData<T>(string pFileName, long pUserId)
        {
            pFileName = pFileName + "_" + pUserId.ToString();
            CachedListData<T> rvalue = null;

            try
            {
                var serialized = DataHelper.GetSerializedFromFile(pFileName);
                if (!string.IsNullOrEmpty(serialized))
                {
                    var data = JsonConvert.DeserializeObject<CachedListData<T>>(serialized);
                    // Only the first element is checked for null. For example, a stored list of
                    // [null, item] is rejected, while [item, null] is returned as is.
                    if (data != null && data.UserId == pUserId && data.Data != null && data.Data.Count > 0 && data.Data[0] != null)
                    {
                        rvalue = data;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return rvalue;
        }

        /// <summary>
        /// Same envelope and naming as SaveCachedListData, for one object. The result of the write
        /// is discarded, so a caller cannot tell whether the file was written.
        /// </summary>
        public static void SaveCachedData<T>(T pData, string pFileName, long pUserId)
        {
            pFileName = pFileName + "_" + pUserId.ToString();
            if (pData != null && pUserId > 0)
            {
                try
                {
                    var existingData = new CachedData<T>()
                    {
                        LastRetrieved = DateTime.Now,
                        UserId = pUserId,
                        Data = pData
                    };

                    var serialized = JsonConvert.SerializeObject(existingData);
                    DataHelper.SaveSerializedToFile(pFileName, serialized);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Removes the per-user file. A user id of zero or below does nothing. Because
        /// DeleteCachedFile catches its own exceptions, the catch here only covers building the
        /// file name.
        /// </summary>
        public static void DeleteCachedData(string pFileName, long pUserId)
        {
            pFileName = pFileName + "_" + pUserId.ToString();
            if (pUserId > 0)
            {
                try
                {
                    DataHelper.DeleteCachedFile(pFileName);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns null on a missing or bad file, a user mismatch, or null Data. Otherwise it
        /// returns the stored envelope with its LastRetrieved stamp.
        /// </summary>
        public static CachedData<T> GetCachedData<T>(string pFileName, long pUserId)
        {
            pFileName = pFileName + "_" + pUserId.ToString();
            CachedData<T> rvalue = null;

            try
            {
                var serialized = DataHelper.GetSerializedFromFile(pFileName);
                if (!string.IsNullOrEmpty(serialized))
                {
                    var data = JsonConvert.DeserializeObject<CachedData<T>>(serialized);
                    if (data != null && data.UserId == pUserId && data.Data != null && data.Data != null)
                    {
                        rvalue = data;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return rvalue;
        }
        #endregion

        #region Sync Process
        /// <summary>
        /// Records the current local time for the area key under the signed-in user. The download
        /// methods call this only after their data has been stored.
        /// </summary>
        public static void SyncLastLocalUpdate(long pKey, LocalAuth pAuth)
        {
            SyncLastLocalUpdateWithDate(pKey, DateTime.Now, pAuth.UserId);
        }

        /// <summary>
        /// Read-modify-write of the user's local update record. It loads the stored BILastUpdate,
        /// or starts a new one when none is readable, sets the date for this key and writes the
        /// whole record back. Other keys in the record are kept. Errors are logged through
        /// AccountHandler and not rethrown.
        /// </summary>
        public static void SyncLastLocalUpdateWithDate(long pKey, DateTime pDate, long pUserId)
        {
            try
            {
                // GetCachedData returns null for a missing file as well as for a mismatched or
                // unreadable one, so any of these starts a fresh record holding only this key.
                var existingData = DataHelper.GetCachedData<BILastUpdate>("last_local_updates.txt", pUserId);
                if(existingData != null)
                {
                    var d = existingData.Data;
                    d.AddUpdateFor(pKey, pDate);
                    DataHelper.SaveCachedData<BILastUpdate>(d, "last_local_updates.txt", pUserId);
                }
                else
                {
                    var e = new BILastUpdate();
                    e.AddUpdateFor(pKey, pDate);
                    DataHelper.SaveCachedData<BILastUpdate>(e, "last_local_updates.txt", pUserId);
                }
            }
            catch(Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Defaults to true, meaning fetch again. It returns false only when both the local and
        /// server records exist, the local date for the key is set, and that date is not earlier
        /// than the server date. For example, local 10:00 with server 09:00 gives false, while
        /// local 09:00 with server 10:00 gives true.
        /// </summary>
        public static bool ShouldUpdateArea(long pKey, LocalAuth pAuth)
        {
            var rvalue = true;

            try
            {
                var localArea = DataHelper.GetCachedData<BILastUpdate>("last_local_updates.txt", pAuth.UserId);
                var serverArea = DataHelper.GetCachedData<BILastUpdate>("last_updates.txt", pAuth.UserId);

                if(localArea != null && serverArea != null)
                {
                    var localDate = localArea.Data.GetUpdateFor(pKey);
                    var serverDate = serverArea.Data.GetUpdateFor(pKey);

                    // A local date equal to DateTime.MinValue is treated as never downloaded, so
                    // rvalue keeps its default of true whatever the server date is.
                    if (!localDate.Equals(DateTime.MinValue))
                    {
                        if (localDate < serverDate)
                        {
                            rvalue = true;
                        }
                        else
                        {
                            rvalue = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Returns null when the user has no local update record. Otherwise it returns whatever
        /// GetUpdateFor gives for the key, which the caller must check against DateTime.MinValue
        /// itself.
        /// </summary>
        public static DateTime? GetLastLocalUpdateDate(long pKey, LocalAuth pAuth)
        {
            DateTime? rvalue = null;

            try
            {
                var localArea = DataHelper.GetCachedData<BILastUpdate>("last_local_updates.txt", pAuth.UserId);

                if (localArea != null)
                {
                    var localDate = localArea.Data.GetUpdateFor(pKey);

                    rvalue = localDate;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }
        #endregion

        #region Delta Caches
        /// <summary>
        /// Merges one response batch into six per-user list files: appointments, availability
        /// blocks, consultations, customers, employees, locations and services. Each list is
        /// loaded, updated by its id, and saved before the next one. An exception stops the
        /// remaining lists, but those already saved stay written.
        /// </summary>
        public static void CacheAppointmentReturnDeltas(BICachedAppointmentReturn ret, LocalAuth pAuth)
        {
            try
            {
                // Appointments are merged first through CacheAppointmentDeltas, which applies its
                // own class-appointment matching and drops cancelled rows.
                DataHelper.CacheAppointmentDeltas(ret.Appointments.ToList(), pAuth);

                var blockRet = DataHelper.GetCachedListData<BIAvailabilityBlock>("cached_blocks", pAuth.UserId);
                var blockList = blockRet != null ? blockRet.Data : new List<BIAvailabilityBlock>();
                foreach(var item in ret.BlockedAvailabilities)
                {
                    // Upsert by BlockId: a stored block with the same id is replaced in place,
                    // otherwise the block is appended. A batch that repeats an id therefore leaves
                    // one row holding the later copy.
                    var i = blockList.FindIndex((x) => { return x.BlockId == item.BlockId; });
                    if(i >= 0)
                    {
                        blockList[i] = item;
                    }
                    else
                    {
                        blockList.Add(item);
                    }
                }
                // Deactivated blocks are dropped after the merge, so an incoming deactivated block
                // removes its stored copy. CacheBlockedSlotDeltas has no such filter and keeps
                // them.
                blockList = blockList.Where((x) => { return !x.Deactivated; }).ToList();
                DataHelper.SaveCachedListData<BIAvailabilityBlock>(blockList, "cached_blocks", pAuth.UserId);

                var inappRet = DataHelper.GetCachedListData<BICachedAppointmentConsultation>("cached_consultations", pAuth.UserId);
                var inappList = inappRet != null ? inappRet.Data : new List<BICachedAppointmentConsultation>();
                foreach(var item in ret.InAppConsultations)
                {
                    var i = inappList.FindIndex((x) => { return x.ServiceConsultationId == item.ServiceConsultationId; });
                    if (i >= 0)
                    {
                        inappList[i] = item;
                    }
                    else
                    {
                        inappList.Add(item);
                    }
                }
                DataHelper.SaveCachedListData<BICachedAppointmentConsultation>(inappList, "cached_consultations", pAuth.UserId);

                var customerRet = DataHelper.GetCachedListData<BICachedAppointmentUser>("cached_appt_customers", pAuth.UserId);
                var customerList  = customerRet != null ? customerRet.Data : new List<BICachedAppointmentUser>();
                foreach (var item in ret.Customers)
                {
                    // Customers and employees are merged into separate files even though both use
                    // BICachedAppointmentUser and match on Id. A person may appear in both.
                    var i = customerList.FindIndex((x) => { return x.Id == item.Id; });
                    if (i >= 0)
                    {
                        customerList[i] = item;
                    }
                    else
                    {
                        customerList.Add(item);
                    }
                }
                DataHelper.SaveCachedListData<BICachedAppointmentUser>(customerList, "cached_appt_customers", pAuth.UserId);

                var employeeRet = DataHelper.GetCachedListData<BICachedAppointmentUser>("cached_appt_employees", pAuth.UserId);
                var employeeList = employeeRet != null ? employeeRet.Data : new List<BICachedAppointmentUser>();
                foreach (var item in ret.Employees)
                {
                    var i = employeeList.FindIndex((x) => { return x.Id == item.Id; });
                    if (i >= 0)
                    {
                        employeeList[i] = item;
                    }
                    else
                    {
                        employeeList.Add(item);
                    }
                }
                DataHelper.SaveCachedListData<BICachedAppointmentUser>(employeeList, "cached_appt_employees", pAuth.UserId);

                var locationRet = DataHelper.GetCachedListData<BICachedAppointmentLocation>("cached_appt_locations", pAuth.UserId);
                var locationList = locationRet != null ? locationRet.Data : new List<BICachedAppointmentLocation>();
                foreach (var item in ret.Locations)
                {
                    var i = locationList.FindIndex((x) => { return x.LocationId == item.LocationId; });
                    if (i >= 0)
                    {
                        locationList[i] = item;
                    }
                    else
                    {
                        locationList.Add(item);
                    }
                }
                DataHelper.SaveCachedListData<BICachedAppointmentLocation>(locationList, "cached_appt_locations", pAuth.UserId);

                var serviceRet = DataHelper.GetCachedListData<BICachedAppointmentService>("cached_appt_services", pAuth.UserId);
                var serviceList = serviceRet != null ? serviceRet.Data : new List<BICachedAppointmentService>();
                foreach (var item in ret.Services)
                {
                    var i = serviceList.FindIndex((x) => { return x.ServiceId == item.ServiceId; });
                    if (i >= 0)
                    {
                        serviceList[i] = item;
                    }
                    else
                    {
                        serviceList.Add(item);
                    }
                }
                DataHelper.SaveCachedListData<BICachedAppointmentService>(serviceList, "cached_appt_services", pAuth.UserId);

            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Upserts appointments into the per-user appointment file, then removes every cancelled
        /// row and saves. An incoming cancelled appointment replaces its stored copy and is then
        /// filtered out, so the merge also deletes.
        /// </summary>
        public static void CacheAppointmentDeltas(List<BICachedAppointment> appointments, LocalAuth pAuth)
        {
            try
            {
                var appointmentRet = DataHelper.GetCachedListData<BICachedAppointment>("cached_appointments", pAuth.UserId);
                var appointmentList = appointmentRet != null ? appointmentRet.Data : new List<BICachedAppointment>();
                foreach(var appt in appointments)
                {
                    // Non-class appointments match on AppointmentId alone.
                    if(!appt.IsClassAppointment)
                    {
                        var i = appointmentList.FindIndex((x) => { return x.AppointmentId == appt.AppointmentId; });
                        if (i >= 0)
                        {
                            appointmentList[i] = appt;
                        }
                        else
                        {
                            appointmentList.Add(appt);
                        }
                    }
                    else
                    {
                        // Class appointments match on service, calendar day, start time, employee
                        // and location instead of AppointmentId. The predicate does not check
                        // x.IsClassAppointment, so a stored non-class row with the same five
                        // values is also replaced. Time of day in AppointmentDate is ignored
                        // because only .Date is compared.
                        var i = appointmentList.FindIndex((x) => { 
                            if (x.ServiceId == appt.ServiceId)
                            {
                                if (x.AppointmentDate.Date == appt.AppointmentDate.Date && x.StartTime == appt.StartTime)
                                {
                                    if (x.EmployeeId == appt.EmployeeId && x.LocationId == appt.LocationId)
                                    {
                                        return true;
                                    }
                                }
                            }

                            return false;
                        });

                        if (i >= 0)
                        {
                            appointmentList[i] = appt;
                        }
                        else
                        {
                            appointmentList.Add(appt);
                        }
                    }
                }
                // Cancelled rows are removed from the whole stored list, not just from the
                // incoming batch.
                appointmentList = appointmentList.Where((x) => { return !(x.StatusId == AppointmentStatus.Cancelled); }).ToList();
                DataHelper.SaveCachedListData<BICachedAppointment>(appointmentList, "cached_appointments", pAuth.UserId);
            }
            catch(Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Upserts blocks by BlockId into the per-user block file. It keeps deactivated blocks,
        /// unlike the filtering done in CacheAppointmentReturnDeltas.
        /// </summary>
        public static void CacheBlockedSlotDeltas(List<BIAvailabilityBlock> blocks, LocalAuth pAuth)
        {
            try
            {
                var blockRet = DataHelper.GetCachedListData<BIAvailabilityBlock>("cached_blocks", pAuth.UserId);
                var blockList = blockRet != null ? blockRet.Data : new List<BIAvailabilityBlock>();
                foreach (var item in blocks)
                {
                    var i = blockList.FindIndex((x) => { return x.BlockId == item.BlockId; });
                    if (i >= 0)
                    {
                        blockList[i] = item;
                    }
                    else
                    {
                        blockList.Add(item);
                    }
                }
                DataHelper.SaveCachedListData<BIAvailabilityBlock>(blockList, "cached_blocks", pAuth.UserId);
            }
            catch(Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Flattens server appointments into cache rows. Each item yields one appointment and one
        /// customer, provider, service and location row. The result is merged into the file caches
        /// through CacheAppointmentReturnDeltas and returned to the caller.
        /// </summary>
        public static BICachedAppointmentReturn CacheBIAppointment(List<BIAppointment> pItems, LocalAuth pAuth)
        {
            var appointmentList = new List<BICachedAppointment>();
            var customerList = new List<BICachedAppointmentUser>();
            var providerList = new List<BICachedAppointmentUser>();
            var serviceList = new List<BICachedAppointmentService>();
            var locationList = new List<BICachedAppointmentLocation>();

            foreach (var item in pItems)
            {
                // AppointmentDate is parsed from AppointmentDateStr with the invariant culture, so
                // the device locale does not change how the string is read. A string that does not
                // parse throws, and nothing in this method catches it.
                var appt = new BICachedAppointment()
                {
                    AppointmentId = item.AppointmentId,
                    AppointmentDate = Convert.ToDateTime(item.AppointmentDateStr, CultureInfo.InvariantCulture),
                    ArrivalReceived = item.ArrivalReceived,
                    ArrivalReceivedOn = item.ArrivalReceivedOn,
                    CancellationReceived = item.CancellationReceived,
                    CancellationReceivedOn = item.CancellationReceivedOn,
                    ConfirmationReceived = item.ConfirmationReceived,
                    ConfirmationReceivedOn = item.ConfirmationReceivedOn,
                    ReminderSent = item.ReminderSent,
                    ReminderSentOn = item.ReminderSentOn,
                    CheckedIn = item.CheckedIn,
                    CheckedInOn = item.CheckedInOn,
                    CancelledBy = item.CancelledBy,
                    CancelledOn = item.CancelledOn,
                    CompanyId = item.CompanyId,
                    CustomerId = item.CustomerId,
                    EmployeeId = item.EmployeeId,
                    LocationId = item.LocationId,
                    StartTime = item.StartTime,
                    EndTime = item.EndTime,
                    StatusId = item.StatusId,
                    Paid = item.Paid,
                    Price = item.Price,
                    Balance = item.Balance,
                    IsMobile = item.IsMobile,
                    MobileAddress = item.MobileAddress != null ? item.MobileAddress.ToBlockString() : "",
                    IsClassAppointment = item.IsClassAppointment,
                    MaxParticipants = item.MaxParticipants,
                    NumberOfParticipants = item.NumberOfParticipants,
                    ServiceId = item.ServiceId,
                    HasProcessingTime = item.HasProcessingTime,
                    ProcessingEnd = item.ProcessingEnd,
                    ProcessingEndTime = item.ProcessingEndTime,
                    ProcessingStart = item.ProcessingStart,
                    ProcessingStartTime = item.ProcessingStartTime
                };
                // Lists are filled one entry per item with no de-duplication. For example, ten
                // appointments for the same customer produce ten customer rows, and the id-based
                // merge later collapses them to one.
                appointmentList.Add(appt);

                // A null CustomerLastChangedOn is stored as DateTime.MinValue, so the cached row
                // always holds a non-null date. The provider row below does the same.
                var customer = new BICachedAppointmentUser()
                {
                    Id = item.CustomerId,
                    FirstName = item.CustomerFirstName,
                    LastName = item.CustomerLastName,
                    LastChangedOn = item.CustomerLastChangedOn != null ? (DateTime)item.CustomerLastChangedOn : DateTime.MinValue,
                    HasPhoto = item.CustomerHasPhoto
                };
                customerList.Add(customer);

                var provider = new BICachedAppointmentUser()
                {
                    Id = item.EmployeeId,
                    FirstName = item.EmployeeFirstName,
                    LastName = item.EmployeeLastName,
                    LastChangedOn = item.EmployeeLastChangedOn != null ? (DateTime)item.EmployeeLastChangedOn : DateTime.MinValue,
                    HasPhoto = item.EmployeeHasPhoto
                };
                providerList.Add(provider);

                var service = new BICachedAppointmentService()
                {
                    ServiceId = item.ServiceId,
                    ServiceName = item.ServiceName,
                    Colour = item.Colour
                };
                serviceList.Add(service);

                var location = new BICachedAppointmentLocation()
                {
                    LocationId = item.LocationId,
                    LocationName = item.LocationName
                };
                locationList.Add(location);
            }

            var ret = new BICachedAppointmentReturn
            {
                Appointments = appointmentList,
                Customers = customerList,
                Employees = providerList,
                Services = serviceList,
                Locations = locationList
            };
            // The caches are written before returning, so the returned batch and the stored files
            // agree when the method completes.
            DataHelper.CacheAppointmentReturnDeltas(ret, pAuth);

            return ret;
        }

        /// <summary>
        /// Flattens consultations into cache rows and merges them as CacheBIAppointment does.
        /// Related people, services and locations are added only when present, and missing
        /// references are stored as id 0 on the consultation.
        /// </summary>
        public static BICachedAppointmentReturn CacheBIServiceConsultation(List<BIServiceConsultation> pItems, LocalAuth pAuth)
        {
            var appointmentList = new List<BICachedAppointmentConsultation>();
            var customerList = new List<BICachedAppointmentUser>();
            var providerList = new List<BICachedAppointmentUser>();
            var serviceList = new List<BICachedAppointmentService>();
            var locationList = new List<BICachedAppointmentLocation>();

            foreach (var item in pItems)
            {
                // Each missing nested object becomes 0 here. For example, a consultation with no
                // selected employee gets SelectedEmployeeId 0, and no employee row is added for
                // it.
                var appt = new BICachedAppointmentConsultation()
                {
                    ServiceConsultationId = item.ServiceConsultationId,
                    CreatedOn = item.CreatedOn,
                    StatusId = item.Status,
                    SuggestedServiceId = item.SuggestedService != null ? item.SuggestedService.ServiceId : 0,
                    ServiceId = item.Service != null ? item.Service.ServiceId : 0,
                    LocationId = item.Location != null ? item.Location.LocationId : 0,
                    CompanyId = item.CompanyId,
                    CustomerId = item.Customer != null ? item.Customer.UserId : 0,
                    SelectedEmployeeId = item.SelectedEmployee != null ? item.SelectedEmployee.EmployeeId : 0,
                    UnreadChatCount = item.UnreadChatCount
                };
                appointmentList.Add(appt);

                if(item.Customer != null)
                {
                    var customer = new BICachedAppointmentUser()
                    {
                        Id = item.Customer.UserId,
                        FirstName = item.Customer.FirstName,
                        LastName = item.Customer.LastName,
                        LastChangedOn = item.Customer.LastUpdate,
                        HasPhoto = item.Customer.HasProfilePhoto
                    };
                    customerList.Add(customer);
                }

                if (item.SelectedEmployee != null)
                {
                    var provider = new BICachedAppointmentUser()
                    {
                        Id = item.SelectedEmployee.EmployeeId,
                        FirstName = item.SelectedEmployee.FirstName,
                        LastName = item.SelectedEmployee.LastName,
                        LastChangedOn = item.SelectedEmployee.LastUpdate,
                        HasPhoto = item.SelectedEmployee.HasProfilePhoto
                    };
                    providerList.Add(provider);
                }

                if(item.Service != null)
                {
                    var service = new BICachedAppointmentService()
                    {
                        ServiceId = item.Service.ServiceId,
                        ServiceName = item.Service.ServiceName,
                        Colour = item.Service.Colour
                    };
                    serviceList.Add(service);
                }

                // The suggested service is added to the same service list as the main service, so
                // both end up in the service cache keyed by ServiceId.
                if (item.SuggestedService != null)
                {
                    var service = new BICachedAppointmentService()
                    {
                        ServiceId = item.SuggestedService.ServiceId,
                        ServiceName = item.SuggestedService.ServiceName,
                        Colour = item.SuggestedService.Colour
                    };
                    serviceList.Add(service);
                }

                if(item.Location != null)
                {
                    var location = new BICachedAppointmentLocation()
                    {
                        LocationId = item.Location.LocationId,
                        LocationName = item.Location.LocationName
                    };
                    locationList.Add(location);
                }
            }

            var ret = new BICachedAppointmentReturn
            {
                InAppConsultations = appointmentList,
                Customers = customerList,
                Employees = providerList,
                Services = serviceList,
                Locations = locationList
            };
            // Called with InAppConsultations set and Appointments left as the return type supplies
            // it.
            DataHelper.CacheAppointmentReturnDeltas(ret, pAuth);

            return ret;
        }
        #endregion 

        /// <summary>
        /// Filters one block out of the per-user block file and saves the result. When no file
        /// exists, an empty list is saved, which later reads back as null.
        /// </summary>
        public static void RemoveBlockedSlotFromCache(long pBlockId, LocalAuth pAuth)
        {
            try
            {
                var blockRet = DataHelper.GetCachedListData<BIAvailabilityBlock>("cached_blocks", pAuth.UserId);
                var blockList = blockRet != null ? blockRet.Data : new List<BIAvailabilityBlock>();
                // Skipping the filter for an empty list changes nothing in the result; the save
                // below runs either way.
                if(blockList.Count > 0)
                {
                    blockList = blockList.Where((x) => { return !(x.BlockId == pBlockId); }).ToList();
                }
                DataHelper.SaveCachedListData<BIAvailabilityBlock>(blockList, "cached_blocks", pAuth.UserId);
            }
            catch(Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Removes every cached appointment whose AppointmentId matches, whether it is a class row
        /// or not, then saves.
        /// </summary>
        public static void RemoveAppointmentFromCache(long pAppointmentId, LocalAuth pAuth)
        {
            try
            {
                var appointmentRet = DataHelper.GetCachedListData<BICachedAppointment>("cached_appointments", pAuth.UserId);
                var appointmentList = appointmentRet != null ? appointmentRet.Data : new List<BICachedAppointment>();
                if(appointmentList.Count > 0)
                {
                    appointmentList = appointmentList.Where((x) => { return !(x.AppointmentId == pAppointmentId); }).ToList();
                }
                DataHelper.SaveCachedListData<BICachedAppointment>(appointmentList, "cached_appointments", pAuth.UserId);
            }
            catch(Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Removes class rows whose ClassScheduleMasterId matches the given id. Non-class rows are
        /// always kept whatever their ids.
        /// </summary>
        public static void RemoveClassFromCache(long pClassScheduleId, LocalAuth pAuth)
        {
            try
            {
                var appointmentRet = DataHelper.GetCachedListData<BICachedAppointment>("cached_appointments", pAuth.UserId);
                var appointmentList = appointmentRet != null ? appointmentRet.Data : new List<BICachedAppointment>();
                if (appointmentList.Count > 0)
                {
                    appointmentList = appointmentList.Where((x) => { 
                        if(x.IsClassAppointment)
                        {
                            if(x.IsClassAppointment)
                            {
                                return !(x.ClassScheduleMasterId == pClassScheduleId);
                            }
                            return false;
                        }
                        return true;
                    }).ToList();
                }
                DataHelper.SaveCachedListData<BICachedAppointment>(appointmentList, "cached_appointments", pAuth.UserId);
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Adds the month to the per-user list of downloaded history months unless it is already
        /// there, then saves.
        /// </summary>
        public static void TrackMonthDownloaded(DateTime pDate, LocalAuth pAuth)
        {
            try
            {
                var monthRet = DataHelper.GetCachedListData<DateTime>("cached_history_months", pAuth.UserId);
                var monthList = monthRet != null ? monthRet.Data : new List<DateTime>();
                // Contains uses DateTime equality on ticks, so the check only works when callers
                // pass the same normalised value each time. For example, a month start at midnight
                // and the same day at 09:00 count as two entries.
                if(!monthList.Contains(pDate))
                {
                    monthList.Add(pDate);
                }
                DataHelper.SaveCachedListData<DateTime>(monthList, "cached_history_months", pAuth.UserId);
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Never returns null: a missing, empty or unreadable file gives an empty list.
        /// </summary>
        public static List<DateTime> GetTrackedMonthsDownloaded(LocalAuth pAuth)
        {
            var rvalue = new List<DateTime>();
            try
            {
                var monthRet = DataHelper.GetCachedListData<DateTime>("cached_history_months", pAuth.UserId);
                rvalue = monthRet != null ? monthRet.Data : new List<DateTime>();
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Saving an empty list makes GetCachedListData report the file as absent, so later reads
        /// return no months.
        /// </summary>
        public static void ClearTrackedMonthDownloaded(LocalAuth pAuth)
        {
            try
            {
                DataHelper.SaveCachedListData<DateTime>(new List<DateTime>(), "cached_history_months", pAuth.UserId);
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        #region Dashboard Tasks/Posts
        /// <summary>
        /// Fetches the first page of image posts, converts each post to BIPhoto, caches the list
        /// per user and stamps the Photos area only when the save succeeded. On a failed response
        /// or an exception it returns an empty list and leaves the cache untouched.
        /// </summary>
        public static async Task<List<BIPhoto>> DownloadLatestPhotos(LocalAuth pAuth, int screenpx)
        {
            var rvalue = new List<BIPhoto>();

            try
            {                
                var webHandler = WebHandler.Instance;
                // Arguments follow GetPosts order: post type, start page 0, status 2, then the
                // pixel width for resources. GetMorePosts passes the same values in that order.
                var ret = await webHandler.GetPosts(pAuth, (int)BIPostTypes.Image, 0, 2, screenpx);
                
                if (ret != null && ret.Success)
                {
                    var items = ret.Posts;
                    var translatedItems = new List<BIPhoto>();
                    foreach (var item in items)
                    {
                        translatedItems.Add(new BIPhoto(item));
                    }
                    rvalue = translatedItems;

                    // An empty result is still saved and stamped. Because empty lists read back as
                    // null, GetLatestPhotos then returns an empty list.
                    var didSave = DataHelper.SaveCachedListData<BIPhoto>(translatedItems, "latest_photos.txt", pAuth.UserId);
                    if (didSave)
                    {
                        DataHelper.SyncLastLocalUpdate(BIAppAreas.Photos, pAuth);
                    }
                }   
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }

            return rvalue;
        }

        /// <summary>
        /// Reads only the cached photos and never calls the server. It returns an empty list when
        /// nothing valid is stored.
        /// </summary>
        public static List<BIPhoto> GetLatestPhotos(LocalAuth pAuth)
        {
            var rvalue = new List<BIPhoto>();
            var cachedData = DataHelper.GetCachedListData<BIPhoto>("latest_photos.txt", pAuth.UserId);

            if(cachedData != null && cachedData.Data != null)
            {
                rvalue = cachedData.Data;
            }

            return rvalue;
        }

        /// <summary>
        /// Same flow as DownloadLatestPhotos for video posts, cached in the videos file and stamped
        /// under the Videos area.
        /// </summary>
        public static async Task<List<BIVideo>> DownloadLatestVideos(LocalAuth pAuth, int screenpx)
        {
            var rvalue = new List<BIVideo>();

            try
            {                
                var webHandler = new WebHandler();
                var ret = await webHandler.GetPosts(pAuth, (int)BIPostTypes.Video, 0, 2, screenpx);

                if (ret != null && ret.Success)
                {
                    var items = ret.Posts;
                    var translatedItems = new List<BIVideo>();
                    foreach (var item in items)
                    {
                        translatedItems.Add(new BIVideo(item));
                    }
                    rvalue = translatedItems;

                    var didSave = DataHelper.SaveCachedListData<BIVideo>(translatedItems, "latest_videos.txt", pAuth.UserId);
                    if (didSave)
                    {
                        DataHelper.SyncLastLocalUpdate(BIAppAreas.Videos, pAuth);
                    }
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }

            return rvalue;
        }

        /// <summary>
        /// Local read of the cached videos. Returns an empty list when nothing valid is stored.
        /// </summary>
        public static List<BIVideo> GetLatestVideos(LocalAuth pAuth)
        {
            var rvalue = new List<BIVideo>();
            var cachedData = DataHelper.GetCachedListData<BIVideo>("latest_videos.txt", pAuth.UserId);

            if (cachedData != null && cachedData.Data != null)
            {
                rvalue = cachedData.Data;
            }

            return rvalue;
        }

        /// <summary>
        /// Same flow as DownloadLatestPhotos for blog posts, stamped under the Blogs area.
        /// </summary>
        public static async Task<List<BIBlog>> DownloadLatestBlogs(LocalAuth pAuth, int screenPx)
        {
            var rvalue = new List<BIBlog>();

            try
            {                
                var webHandler = new WebHandler();
                var ret = await webHandler.GetPosts(pAuth, (int)BIPostTypes.Blog, 0, 2, screenPx);

                if (ret != null && ret.Success)
                {
                    var items = ret.Posts;
                    var translatedItems = new List<BIBlog>();
                    foreach (var item in items)
                    {
                        translatedItems.Add(new BIBlog(item));
                    }
                    rvalue = translatedItems;

                    var didSave = DataHelper.SaveCachedListData<BIBlog>(translatedItems, "latest_blogs.txt", pAuth.UserId);
                    if (didSave)
                    {
                        DataHelper.SyncLastLocalUpdate(BIAppAreas.Blogs, pAuth);
                    }
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }

            return rvalue;
        }

        /// <summary>
        /// Local read of the cached blogs. Returns an empty list when nothing valid is stored.
        /// </summary>
        public static List<BIBlog> GetLatestBlogs(LocalAuth pAuth)
        {
            var rvalue = new List<BIBlog>();
            var cachedData = DataHelper.GetCachedListData<BIBlog>("latest_blogs.txt", pAuth.UserId);

            if (cachedData != null && cachedData.Data != null)
            {
                rvalue = cachedData.Data;
            }

            return rvalue;
        }

        /// <summary>
        /// Same flow as DownloadLatestPhotos for promo posts, stamped under the Promos area.
        /// </summary>
        public static async Task<List<BIPromo>> DownloadLatestPromos(LocalAuth pAuth, int screenpx)
        {
            var rvalue = new List<BIPromo>();

            try
            {                
                var webHandler = new WebHandler();
                var ret = await webHandler.GetPosts(pAuth, (int)BIPostTypes.Promo, 0, 2, screenpx);

                if (ret != null && ret.Success)
                {
                    var items = ret.Posts;
                    var translatedItems = new List<BIPromo>();
                    foreach (var item in items)
                    {
                        translatedItems.Add(new BIPromo(item));
                    }
                    rvalue = translatedItems;

                    var didSave = DataHelper.SaveCachedListData<BIPromo>(translatedItems, "latest_promos.txt", pAuth.UserId);
                    if (didSave)
                    {
                        DataHelper.SyncLastLocalUpdate(BIAppAreas.Promos, pAuth);
                    }
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }

            return rvalue;
        }

        /// <summary>
        /// Local read of the cached promos. Returns an empty list when nothing valid is stored.
        /// </summary>
        public static List<BIPromo> GetLatestPromos(LocalAuth pAuth)
        {
            var rvalue = new List<BIPromo>();
            var cachedData = DataHelper.GetCachedListData<BIPromo>("latest_promos.txt", pAuth.UserId);

            if (cachedData != null && cachedData.Data != null)
            {
                rvalue = cachedData.Data;
            }

            return rvalue;
        }
        #endregion

        #region Company Tasks

        #region Customer Tasks
        /// <summary>
        /// Downloads the company profile and stores the company row and its locations. It returns
        /// an APPCompany built from the response and publishes its currency symbol. Returns null
        /// when the call gives nothing or anything throws.
        /// </summary>
        public static async Task<APPCompany> DownloadCompanyData(LocalAuth auth)
        {
            APPCompany rvalue = null;

            try
            {                
                var webHandler = new WebHandler();
                var ret = await webHandler.GetCompanyProfile(auth);

                // Only a null response is rejected here; the response's Success flag is not
                // checked before storing.
                if (ret != null)
                {
                    var item = ret.Company;
                    var svc = await APPCompanyService.NewService();
                    // The company is stored before its locations. The locations are saved under
                    // auth.CompanyId, not under an id read from the response.
                    await svc.UpdateCompany(ret);

                    var locationSvc = await APPCompanyLocationService.NewService();
                    await locationSvc.UpdateCompanyLocations(item.Locations, auth.CompanyId);

                    rvalue = new APPCompany(ret);
                    // Sets the static currency symbol that StringFormatHelper uses, so later
                    // formatting follows the downloaded company.
                    StringFormatHelper.mCompanyCurrencySymbol = rvalue.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Local first: a stored company is loaded with its children, otherwise the profile is
        /// downloaded. In both cases a non-null result updates the shared currency symbol.
        /// </summary>
        public static async Task<APPCompany> GetCompany(LocalAuth auth)
        {
            APPCompany rvalue = null;

            try
            {
                var svc = await APPCompanyService.NewService();
                var existing = await svc.Get(x => x.CompanyId == auth.CompanyId);
                if (existing != null)
                {
                    rvalue = (await svc.GetWithChildren(auth.CompanyId, true));
                }
                else
                {
                    rvalue = await DownloadCompanyData(auth);
                }

                if(rvalue != null)
                {
                    StringFormatHelper.mCompanyCurrencySymbol = rvalue.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Local-only form of GetCompany. Returns null without touching the network or the currency
        /// symbol when no company row is stored.
        /// </summary>
        public static async Task<APPCompany> GetLocalCompanyData(LocalAuth auth)
        {
            APPCompany rvalue = null;

            try
            {
                var svc = await APPCompanyService.NewService();
                var existing = await svc.Get(x => x.CompanyId == auth.CompanyId);
                if (existing != null)
                {
                    rvalue = await svc.GetWithChildren(auth.CompanyId, true);
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Stored locations for the signed-in company, loaded with children. Returns an empty list
        /// when none are stored or the query fails.
        /// </summary>
        public static async Task<List<APPCompanyLocation>> GetCompanyLocations(LocalAuth auth)
        {
            var items = new List<APPCompanyLocation>();

            try
            {
                var svc = await APPCompanyLocationService.NewService();
                var locations = await svc.GetAllWithChildren(x => x.CompanyId == auth.CompanyId, true);
                if (locations != null)
                {
                    items = locations;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return items;
        }

        /// <summary>
        /// The first query only tests that the location exists; the second loads it with children
        /// so that Address is filled. Returns null when the location is not stored.
        /// </summary>
        public static async Task<APPAddress> GetCompanyLocationAddress(long pLocationId)
        {
            APPAddress rvalue = null;

            try
            {
                var svc = await APPCompanyLocationService.NewService();
                var existing = await svc.Get(x => x.LocationId == pLocationId);
                if (existing != null)
                {
                    var loc = await svc.GetWithChildren(pLocationId, true);
                    rvalue = loc.Address;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Same two-step lookup as GetCompanyLocationAddress, for the company's own address.
        /// </summary>
        public static async Task<APPAddress> GetCompanyAddress(long pCompanyId)
        {
            APPAddress rvalue = null;

            try
            {
                var svc = await APPCompanyService.NewService();
                var existing = await svc.Get(x => x.CompanyId == pCompanyId);
                if (existing != null)
                {
                    var comp = await svc.GetWithChildren(pCompanyId, true);
                    rvalue = comp.Address;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        #endregion

        #region Global Tasks
        /// <summary>
        /// Countries are cached in a file shared by all users, with no user suffix. The file is
        /// used when it parses and holds at least one country; otherwise the list is downloaded and
        /// written back.
        /// </summary>
        public static async Task<BICountryReturn> GetCountries()
        {
            var rvalue = new BICountryReturn();

            try
            {
                var serialized = DataHelper.GetSerializedFromFile("countries.txt");
                if(!string.IsNullOrEmpty(serialized))
                {
                    var cachedCountries = JsonConvert.DeserializeObject<BICountryReturn>(serialized);
                    if(cachedCountries != null)
                    {
                        rvalue = cachedCountries;
                        // A cached file holding zero countries counts as a miss and triggers a
                        // download.
                        if (rvalue.Countries.Count == 0)
                        {
                            rvalue = await downloadCountries();
                        }
                    }
                    else
                    {
                        rvalue = await downloadCountries();
                    }
                }
                else
                {
                    rvalue = await downloadCountries();
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }
                                    
            return rvalue;
        }

        /// <summary>
        /// Saves the response only when it succeeded, but returns it either way, so callers may get
        /// a failed or null response. Exceptions are discarded and leave the empty BICountryReturn.
        /// </summary>
        private static async Task<BICountryReturn> downloadCountries()
        {
            var rvalue = new BICountryReturn();

            try
            {
                var webHandler = new WebHandler();
                rvalue = await webHandler.GetCountries();
                
                if (rvalue != null && rvalue.Success)
                {
                    var serialized = JsonConvert.SerializeObject(rvalue);
                    DataHelper.SaveSerializedToFile("countries.txt", serialized);
                }
            }
            catch (Exception ex)
            {
            }

            return rvalue;
        }

        /// <summary>
        /// Returns cached genders when the file holds any. In that case a download is also started
        /// so that the file is refreshed for the next call. With no usable cache it awaits the
        /// download and uses its list only if it succeeded.
        /// </summary>
        public static async Task<List<BIGender>> GetGenders(LocalAuth pAuth)
        {
            var rvalue = new List<BIGender>();

            try
            {
                var genders = new BIGenderReturn();
                var serialized = DataHelper.GetSerializedFromFile("lannenix_genders.txt");
                if (!string.IsNullOrEmpty(serialized))
                {
                    var cachedGenders = JsonConvert.DeserializeObject<BIGenderReturn>(serialized);
                    if (cachedGenders != null)
                    {
                        genders = cachedGenders;
                        if (genders.Genders.Count > 0)
                        {
                            rvalue = genders.Genders;
                        }
                    }
                }

                if(rvalue.Count == 0)
                {
                    genders = await downloadGenders(pAuth);
                    if (genders.Success)
                    {
                        rvalue = genders.Genders;
                    }
                }
                else
                {
                    // The download task is not awaited, so this call returns the cached list at
                    // once. The refresh writes the file whenever it finishes.
                    var ret = downloadGenders(pAuth);
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Uses WebHandler.GetAllGenders and the shared genders file. Exceptions are discarded.
        /// </summary>
        private static async Task<BIGenderReturn> downloadGenders(LocalAuth pAuth)
        {
            var rvalue = new BIGenderReturn();

            try
            {
                var webHandler = new WebHandler();
                rvalue = await webHandler.GetAllGenders(pAuth);

                if (rvalue != null && rvalue.Success)
                {
                    var serialized = JsonConvert.SerializeObject(rvalue);
                    DataHelper.SaveSerializedToFile("lannenix_genders.txt", serialized);
                }
            }
            catch (Exception ex)
            {
            }

            return rvalue;
        }

        /// <summary>
        /// Unlike GetGenders, this always awaits a download, even when the cache has entries. The
        /// cached list is kept only when the download does not succeed.
        /// </summary>
        public static async Task<List<BIGender>> GetStaffGenders(LocalAuth pAuth)
        {
            var rvalue = new List<BIGender>();

            try
            {
                var genders = new BIGenderReturn();
                var serialized = DataHelper.GetSerializedFromFile("lannenix_staff_genders.txt");
                if (!string.IsNullOrEmpty(serialized))
                {
                    var cachedGenders = JsonConvert.DeserializeObject<BIGenderReturn>(serialized);
                    if (cachedGenders != null)
                    {
                        genders = cachedGenders;
                        if (genders.Genders.Count > 0)
                        {
                            rvalue = genders.Genders;
                        }
                    }
                }

                // This response replaces the cached list whenever it reports success, even if its
                // list is shorter.
                genders = await downloadStaffGenders(pAuth);
                if (genders.Success)
                {
                    rvalue = genders.Genders;
                }
                
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Uses WebHandler.GetGenders, a different call from downloadGenders, and writes to a
        /// separate staff genders file.
        /// </summary>
        private static async Task<BIGenderReturn> downloadStaffGenders(LocalAuth pAuth)
        {
            var rvalue = new BIGenderReturn();

            try
            {
                var webHandler = new WebHandler();
                rvalue = await webHandler.GetGenders(pAuth);

                if (rvalue != null && rvalue.Success)
                {
                    var serialized = JsonConvert.SerializeObject(rvalue);
                    DataHelper.SaveSerializedToFile("lannenix_staff_genders.txt", serialized);
                }
            }
            catch (Exception ex)
            {
            }

            return rvalue;
        }


        #endregion

        #region User Tasks
        /// <summary>
        /// Downloads the signed-in profile and stores it. It then refreshes the user's forms and
        /// caches the notification settings in a per-user file. Nothing is written unless the
        /// response succeeded with exactly one user.
        /// </summary>
        public static async Task DownloadMyUserProfile(LocalAuth auth)
        {
            try
            {
                var webHandler = new WebHandler();
                var ret = await webHandler.GetMyProfile(auth);

                var svc = await APPUserService.NewService();
                // A response with zero or several users is ignored entirely.
                if (ret != null && ret.Success && ret.Users.Count == 1)
                {
                    var biUser = ret.Users.First();
                    // The existing row is looked up by the response's UserId, while the forms and
                    // notification settings below use the id on the user record itself.
                    var existing = await svc.Get(x => x.UserId == ret.UserId);
                    if (existing == null)
                    {                        
                        await svc.InsertOrUpdateUserData(new APPUser(biUser, ret.Token, ret.UserId), true);
                    }
                    else
                    {
                        // An existing row is reloaded with children and refilled, so its child
                        // links are part of what gets saved.
                        var e = await svc.GetWithChildren(ret.UserId, true);
                        e.FillData(ret.Users.First(), ret.Token);
                        e.FillMetaData<BIUserReturn>(ret);
                        await svc.InsertOrUpdateUserData(e, true);
                    }

                    // Forms are updated only when the profile carries a form holder.
                    if(biUser.Forms != null)
                    {
                        var formHolder = biUser.Forms;
                        var formSvc = await APPFormService.NewService();
                        await formSvc.UpdateUserForms(formHolder.Forms, ret.Users.First().UserId);
                    }

                    // Notification settings go to a file cache rather than the database. A null
                    // list is refused by SaveCachedListData, and an empty list reads back as
                    // absent.
                    DataHelper.SaveCachedListData<BIUserNotificationSetting>(ret.Users[0].NotificationSettings, "cached_notifSettings", ret.Users[0].UserId);
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Downloads the profile when no local row exists, then reads it with children. Exceptions
        /// are discarded, so callers get whatever value was last assigned, starting from a blank
        /// APPUser, or null when the lookup found nothing.
        /// </summary>
        public static async Task<APPUser> GetLocalUserData(LocalAuth auth)
        {
            var svc = await APPUserService.NewService();
            var user = new APPUser();
            
            try
            {
                var existing = await svc.Get(x => x.UserId == auth.UserId);
                if (existing == null)
                {
                    await DownloadMyUserProfile(auth);
                    user = await svc.GetWithChildren(auth.UserId, true);
                }
                else
                {
                    user = await svc.GetWithChildren(auth.UserId, true);
                }
            }
            catch (Exception)
            {
            }

            return user;
        }

        /// <summary>
        /// Loads the stored user named by the response, applies the response metadata and saves the
        /// row with children. It then notifies AccountHandler of the updated current user. Nothing
        /// happens when the user is not stored.
        /// </summary>
        public static async Task UpdateUserMetaData<T>(GenericSvcReturn<T> pRet)
        {
            try
            {
                var svc = await APPUserService.NewService();
                var existingUser = await svc.GetWithChildren(pRet.UserId, true);
                if (existingUser != null)
                {
                    existingUser.FillMetaData<T>(pRet);
                    // The home location chosen in the app may be newer than the stored row, so it is kept.
                    var current = TelleLioApp.CurrentUser;
                    if (current != null && current.UserId == existingUser.UserId && current.HomeLocation != null)
                    {
                        existingUser.HomeLocationId = current.HomeLocationId;
                        existingUser.HomeLocation = current.HomeLocation;
                    }
                    // The save is wrapped separately so that a failure is only printed.
                    // HandleCurrentUserUpdate is then skipped and the outer logging is not
                    // reached.
                    try
                    {
                        await (await APPUserService.NewService()).InsertOrReplaceWithChildren(existingUser);
                        AccountHandler.HandleCurrentUserUpdate(existingUser);
                    }
                    catch(Exception ex)
                    {
                        System.Console.WriteLine(ex.StackTrace);
                    }
                    
                }
            }
            catch(Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }
        #endregion

        public static async Task<bool> CheckIfDataSynched(LocalAuth auth)
        {
            return false;
        }

        /// <summary>
        /// Does nothing when offline. When forceSyncAll is set, the company and profile are
        /// refreshed first, in that order. Then customers refresh their payment methods and every
        /// other role refreshes loyalty tiers. Each step is awaited before the next starts.
        /// </summary>
        public static async Task SyncLocalData(LocalAuth auth, bool forceSyncAll)
        {
            try
            {
                if(CrossConnectivity.Current.IsConnected)
                {
                    if(forceSyncAll)
                    {
                        await DownloadCompanyData(auth);
                        await DownloadMyUserProfile(auth);                        
                    }

                    if (auth.RoleId == Roles.CustomerUser)
                    {
                        await DownloadCustomerPaymentMethods(auth);
                    }
                    else
                    {
                        await DownloadLoyaltyTiers(auth);
                    }
                }
            }
            catch(Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }
        #endregion

        /// <summary>
        /// Reads the whole file from LocalApplicationData. A missing file or any read error gives
        /// an empty string, which every caller tests with IsNullOrEmpty.
        /// </summary>
        public static string GetSerializedFromFile(string filename)
        {
            string rvalue = "";

            try
            {
                var listFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                              filename);
                rvalue = System.IO.File.ReadAllText(listFile);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return rvalue;
        }

        #region Posts
        /// <summary>
        /// Returns one page of posts, or an empty list when the response is null or unsuccessful. A
        /// width of 0 means the width stored on the auth record, which must parse as an int.
        /// </summary>
        public static async Task<List<BIPost>> GetMorePosts(LocalAuth auth, int postType, int startPage, int resourceWidth, int statusType)
        {
            var items = new List<BIPost>();
            var webHandler = new WebHandler();
            if (resourceWidth == 0)
            {
                resourceWidth = int.Parse(auth.DeviceWidth);
            }

            // This method's parameters put resourceWidth before statusType, but GetPosts takes the
            // status before the width, so the arguments are reordered here.
            var ret = await webHandler.GetPosts(auth, postType, startPage, statusType, resourceWidth);
            if (ret != null)
            {
                if (ret.Success)
                {
                    items = ret.Posts;
                }

                return items;
            }
            else
            {
                return items;
            }
        }

        /// <summary>
        /// Converts the returned resources with BIPostResource.TranslateFromBIResource. Returns an
        /// empty list on any failed response.
        /// </summary>
        public static async Task<List<BIPostResource>> GetPostResources(LocalAuth auth, long pPostId, int pResourceWidth)
        {
            var webHandler = new WebHandler();
            var ret = await webHandler.GetPostResources(auth, pPostId, pResourceWidth);

            if (ret != null && ret.Success)
            {
                var items = BIPostResource.TranslateFromBIResource(ret.Resources);
                return items;
            }
            else
            {
                return new List<BIPostResource>();
            }
        }
        
        /// <summary>
        /// Returns the decoded bytes of the first returned thumbnail. It returns null when there is
        /// none, its Base64 text is empty, or any step throws, such as Convert.FromBase64String on
        /// malformed text. Exceptions are discarded.
        /// </summary>
        public static async Task<byte[]> GetResourceThumbnailByteArr(LocalAuth auth, long pResourceId, long pResourceType)
        {
            byte[] data = null;

            try
            {
                var webHandler = new WebHandler();
                // The trailing 0 is passed as the width argument.
                var ret = await webHandler.DownloadThumbnail(auth, pResourceType, pResourceId, 0);

                if(ret != null && ret.Success && ret.Resources.Count > 0)
                {
                    var item = ret.Resources[0];

                    if(!string.IsNullOrEmpty(ret.Resources[0].FileDataB64))
                    {
                        data = System.Convert.FromBase64String(ret.Resources[0].FileDataB64);
                    }
                }

            }
            catch(Exception ex)
            {
            }

            return data;
        }
        #endregion

        #region Schedule
        /// <summary>
        /// Combines six server lists into one schedule: appointments, pending appointments,
        /// reminders, consultations, class waiting list and completed appointments. Returns null,
        /// not an empty list, when the call fails, so callers must tell failure apart from an empty
        /// schedule.
        /// </summary>
        public static async Task<List<APPScheduleListItem>> GetAllAppointmentsAndReminders(LocalAuth auth)
        {
            List<APPScheduleListItem> items = null;
                        
            var webHandler = new WebHandler();            
            var ret = await webHandler.GetAppointments(auth);
            if (ret != null)
            {
                if (ret.Success)
                {
                    // The list is created only on success. Missing sub-lists are skipped, so a
                    // success with none of them yields an empty list.
                    items = new List<APPScheduleListItem>();

                    if(ret.Appointments != null)
                    {
                        foreach (var item in ret.Appointments)
                        {
                            items.Add(new APPScheduleListItem(item, Enums.ScheduleItemType.Appointment));
                        }
                    }

                    if (ret.PendingAppointments != null)
                    {
                        foreach (var item in ret.PendingAppointments)
                        {
                            items.Add(new APPScheduleListItem(item, Enums.ScheduleItemType.Appointment));
                        }
                    }

                    if (ret.Reminders != null)
                    {
                        foreach (var item in ret.Reminders)
                        {
                            items.Add(new APPScheduleListItem(item, Enums.ScheduleItemType.Reminder));
                        }
                    }

                    if (ret.InAppConsultations != null)
                    {
                        foreach (var item in ret.InAppConsultations)
                        {
                            items.Add(new APPScheduleListItem(item));
                        }
                    }

                    if(ret.ClassWaitingList != null)
                    {
                        foreach(var item in ret.ClassWaitingList)
                        {
                            items.Add(new APPScheduleListItem(item));
                        }
                    }

                    if(ret.CompleteAppointments != null)
                    {
                        foreach(var item in ret.CompleteAppointments)
                        {
                            items.Add(new APPScheduleListItem(item, Enums.ScheduleItemType.Appointment));
                        }
                    }
                }
                else
                {
                    System.Console.WriteLine("Error");
                }
            }
            else
            {
                System.Console.WriteLine("Error");
            }

            // OrderBy is stable, so items with equal dates keep the order they were added in. For
            // example, an appointment and a reminder on the same date stay appointment first.
            if(items != null)
            {
                return items.OrderBy(x => x.AppointmentDate).ToList();
            }

            return null;
        }
        #endregion

        #region Services
        
        /// <summary>
        /// Refreshes categories and services in the store and stamps the Services area on success.
        /// Either way it returns the locally stored categorized view, so a failed download still
        /// yields the previous data.
        /// </summary>
        public static async Task<Dictionary<string, List<APPService>>> DownloadServices(LocalAuth auth)
        {
            var items = new Dictionary<string, List<APPService>>();

            var webHandler = new WebHandler();
            var ret = await webHandler.GetServices(auth);
            if (ret != null && ret.Success)
            {
                var services = ret.Services;
                var categories = ret.Categories;

                var ssvc = await APPServiceService.NewService();
                var svccat = await APPServiceCategoryService.NewService();
                // Categories are written before services.
                await svccat.UpdateCompanyCategories(categories, auth.CompanyId);
                await ssvc.UpdateCompanyServices(services, auth.CompanyId);
                DataHelper.SyncLastLocalUpdate(BIAppAreas.Services, auth);
            }

            return await DataHelper.GetCategorizedServices(auth);
        }

        /// <summary>
        /// Same store update as DownloadServices, but it returns the raw response, which may be
        /// null or unsuccessful.
        /// </summary>
        public static async Task<BIServiceReturn> GetAndCacheServices(LocalAuth auth)
        {
            var webHandler = new WebHandler();
            var ret = await webHandler.GetServices(auth);
            if (ret != null && ret.Success)
            {
                var services = ret.Services;
                var categories = ret.Categories;

                var ssvc = await APPServiceService.NewService();
                var svccat = await APPServiceCategoryService.NewService();
                await svccat.UpdateCompanyCategories(categories, auth.CompanyId);
                await ssvc.UpdateCompanyServices(services, auth.CompanyId);
                DataHelper.SyncLastLocalUpdate(BIAppAreas.Services, auth);
            }
            return ret;
        }

        /// <summary>
        /// Builds a map from category name to that category's services, from the store only.
        /// </summary>
        public static async Task<Dictionary<string, List<APPService>>> GetCategorizedServices(LocalAuth auth)
        {
            var items = new Dictionary<string, List<APPService>>();

            var categoryList = await (await APPServiceCategoryService.NewService()).GetAllWithChildren(x => x.CompanyId == auth.CompanyId, true);
            if (categoryList != null)
            {
                // Category names must be unique within the company, because ToDictionary throws on
                // a repeated key. The exception is not caught here.
                items = categoryList.ToDictionary(x => x.Name, v => v.Services);
            }

            return items;
        }

        /// <summary>
        /// Stored services for the company with children. Returns an empty list when the query
        /// gives null.
        /// </summary>
        public static async Task<List<APPService>> GetServices(LocalAuth auth)
        {
            var items = new List<APPService>();
            var serviceList = await (await APPServiceService.NewService()).GetAllWithChildren(x => x.CompanyId == auth.CompanyId, true);
            if (serviceList != null)
            {
                items = serviceList;
            }

            return items;
        }

        /// <summary>
        /// Fetches one service from the server, optionally for a date and location. Returns null
        /// when the response fails or has no services; only the first service is used.
        /// </summary>
        public static async Task<BIService> GetService(LocalAuth auth, long pServiceID, DateTime? pGetForDate = null, long? pGetForLocation = null)
        {
            BIService item = null;

            var webHandler = new WebHandler();
            var ret = await webHandler.GetService(auth, pServiceID, null, pGetForDate, pGetForLocation);
            if (ret != null && ret.Success && ret.Services.Count > 0)
            {
                item = ret.Services.First();
            }

            return item;
        }

        /// <summary>
        /// Loads the user with children and the service, then adds the service to or removes it
        /// from the favourites. The user is saved with children. Every exception is discarded.
        /// </summary>
        public static async Task FavoriteService(LocalAuth pAuth, long pServiceId, bool pFavorite)
        {
            try
            {
                var userSvc = await APPUserService.NewService();
                var svc = await APPServiceService.NewService();
                var user = await userSvc.GetWithChildren(pAuth.UserId, true);
                var service = await svc.GetById(pServiceId);
                if (user != null)
                {
                    // When favourites are added, newList is the same list object as the one on the
                    // user, so Add changes it directly. Removal builds a new filtered list.
                    var existingList = user.FavoriteServices != null ? user.FavoriteServices : new List<APPService>();
                    var newList = existingList;
                    if (pFavorite)
                    {
                        newList.Add(service);
                    }
                    else
                    {
                        newList = existingList.Where((x) => { return !(x.ServiceId == pServiceId); }).ToList();
                    }

                    user.FavoriteServices = newList;
                    await userSvc.InsertOrReplaceWithChildren(user);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Favourites come from the stored user's child list. Returns an empty list when the user
        /// or list is missing.
        /// </summary>
        public static async Task<List<APPService>> GetFavorites(LocalAuth auth)
        {
            var items = new List<APPService>();

            try
            {
                var userSvc = await APPUserService.NewService();
                var user = await userSvc.GetWithChildren(auth.UserId, true);
                if (user != null)
                {
                    if (user.FavoriteServices != null)
                    {
                        items = user.FavoriteServices;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return items;
        }
        #endregion

        #region Packages

        /// <summary>
        /// Stores the downloaded categories and packages on success and stamps the Packages area.
        /// It then returns the stored packages, so a failed call yields the previous data.
        /// </summary>
        public static async Task<List<APPPackage>> DownloadPackages(LocalAuth pAuth)
        {
            var webHandler = new WebHandler();
            var ret = await webHandler.GetPackages(pAuth);
            if (ret != null && ret.Success)
            {
                var svc = await APPPackageService.NewService();
                await svc.UpdateCompanyPackages(ret.Categories, ret.Packages, pAuth.CompanyId);
                DataHelper.SyncLastLocalUpdate(BIAppAreas.Packages, pAuth);
            }

            return await DataHelper.GetPackages(pAuth);
        }

        /// <summary>
        /// Loads the company's packages ordered by name, and rebuilds each ItemSummary from its
        /// comma-separated ItemSummaryStr.
        /// </summary>
        public static async Task<List<APPPackage>> GetPackages(LocalAuth auth)
        {
            var items = new List<APPPackage>();
            var packageSvc = await APPPackageService.NewService();
            var itemList = await packageSvc.Get(x => x.CompanyId == auth.CompanyId, v => v.Name, true);
            if (itemList != null)
            {
                items = itemList;

                items = itemList.Select((c) => { 
                    // Splits on commas without trimming. For example, "Cut,Colour" gives two
                    // entries, while "Cut, Colour" gives "Cut" and " Colour". A null string gives
                    // an empty list.
                    c.ItemSummary = c.ItemSummaryStr != null ? c.ItemSummaryStr.Split(',').ToList() : new List<string>(); 
                    return c; 
                }).ToList();
            }

            return items;
        }

        #endregion

        #region Classes
        /// <summary>
        /// Returns the first class from the response and stamps the Classes area. On failure it
        /// returns a blank BIClass, not null.
        /// </summary>
        public static async Task<BIClass> GetClass(LocalAuth auth, long pClassId)
        {
            var item = new BIClass();

            var webHandler = new WebHandler();
            var ret = await webHandler.GetClass(auth, pClassId);
            if (ret != null && ret.Success && ret.Classes.Count > 0)
            {
                item = ret.Classes.First();
                DataHelper.SyncLastLocalUpdate(BIAppAreas.Classes, auth);
            }
            return item;
        }

        /// <summary>
        /// Fetches classes for a location over a span of days and expands each class into one
        /// APPClassSchedule per schedule. For example, two classes with three schedules each give
        /// six items.
        /// </summary>
        public static async Task<List<APPClassSchedule>> DownloadClasses(LocalAuth auth, long pLocationId, DateTime? pStartDate = default(DateTime?), long pNumberOfDays = 7)
        {
            var items = new List<APPClassSchedule>();

            var webHandler = new WebHandler();
            var ret = await webHandler.GetClasses(auth, pLocationId, pStartDate, pNumberOfDays);
            if (ret != null && ret.Success)
            {
                var classes = ret.Classes;
                var svc = await APPClassService.NewService();

                foreach(var item in classes)
                {
                    foreach(var sched in item.Schedules)
                    {
                        var scheduleItem = new APPClassSchedule(item, sched);
                        items.Add(scheduleItem);
                    }
                }
            }

            return items;
        }
        #endregion

        #region My Packages
        public static async Task<BIAppointmentReturn> BookClass()
        {
            var ret = new BIAppointmentReturn();
            var webHandler = new WebHandler();
            return ret;
        }

        /// <summary>
        /// Only a successful response with a package list replaces the stored packages; any other
        /// response falls back to the database copy.
        /// </summary>
        public static async Task<List<APPUserPackages>> DownloadMyPackages(LocalAuth pAuth)
        {
            var items = new List<APPUserPackages>();

            var webHandler = new WebHandler();
            var ret = await webHandler.GetMyPackages(pAuth);
            var svc = await APPUserPackagesService.NewService();
            if (ret != null && ret.Success && ret.Packages != null)
            {
                await svc.UpdateUserPackages(ret.Packages);

                return ret.Packages.Select(r => new APPUserPackages(r)).ToList();
            }

            return await DataHelper.GetMyPackages(pAuth);
        }

        /// <summary>
        /// Stored packages for the user. Returns an empty list when the service gives null.
        /// </summary>
        public static async Task<List<APPUserPackages>> GetMyPackages(LocalAuth mAuth)
        {
            var items = new List<APPUserPackages>();
            var existingItems = await (await APPUserPackagesService.NewService()).GetPackagesForUser(mAuth.UserId);
            if (existingItems != null)
            {
                items = existingItems;
            }

            return items;
        }

        /// <summary>
        /// Returns what the store gives for this package, user and location, which can replace the
        /// blank object with null.
        /// </summary>
        public static async Task<APPUserPackages> GetMyPackage(LocalAuth auth, long pPackageId, long pLocationId)
        {
            var item = new APPUserPackages();
            var svc = await APPUserPackagesService.NewService();
            item = await svc.GetPackageForUser(pPackageId, auth.UserId, pLocationId);

            return item;
        }
        #endregion

        #region Chat
        /// <summary>
        /// Appointment chats are listed first, then consultation chats. Returns an empty list on a
        /// failed response.
        /// </summary>
        public static async Task<List<APPChatInfo>> GetChatList(LocalAuth auth)
        {
            var items = new List<APPChatInfo>();

            var webHandler = new WebHandler();
            var ret = await webHandler.GetConfirmedAppointmentChats(auth);
            if (ret != null && ret.Success)
            {
                items = new List<APPChatInfo>();
                if(ret.AppointmentChats != null)
                {
                    foreach (var item in ret.AppointmentChats)
                    {
                        items.Add(new APPChatInfo(item));
                    }
                }

                if(ret.ConsultationChats != null)
                {
                    foreach(var item in ret.ConsultationChats)
                    {
                        items.Add(new APPChatInfo(item));
                    }
                }
            }

            return items;
        }

        #endregion

        #region Availability
        /// <summary>
        /// Groups available slots by their Date value and keeps server order within each group. For
        /// example, three slots where two share a date give two keys.
        /// </summary>
        public static async Task<Dictionary<DateTime, List<BIAvailability>>> GetAvailabilityList(LocalAuth auth, TelleLio.Models.RequestModels.Impl.AvailabilityRequest pRequest)
        {
            var items = new Dictionary<DateTime, List<BIAvailability>>();

            var webHandler = new WebHandler();
            var ret = await webHandler.GetAvailability(auth, pRequest);
            if (ret != null && ret.Success)
            {
                if (ret.Availability.Count > 0)
                {
                    foreach (var item in ret.Availability)
                    {
                        // Grouping uses the exact DateTime key, so two slots on the same day with
                        // different time parts land in separate groups.
                        if (!items.ContainsKey(item.Date))
                        {
                            items.Add(item.Date, new List<BIAvailability>());
                        }

                        items[item.Date].Add(item);
                    }
                }
            }

            return items;
        }
        #endregion
        #region Payment
        /// <summary>
        /// Targets the signed-in user unless pUserId is given. On success it replaces that user's
        /// stored cards and returns them converted from the response. On failure it returns an
        /// empty list instead of the stored cards.
        /// </summary>
        public static async Task<List<APPPaymentMethod>> DownloadCustomerPaymentMethods(LocalAuth pAuth, long? pUserId = null)
        {
            var userId = pAuth.UserId;
            if(pUserId != null)
            {
                userId = (long)pUserId;
            }
            var items = new List<APPPaymentMethod>();
            var svc = await APPPaymentMethodService.NewService();
            var existingCards = await svc.Get(x => x.UserId == userId, y => y.CardId, true);

            BIUserReturn ret = null;
            // Another user's methods come through GetCustomerPaymentMFor; the signed-in user's own
            // come through GetCustomerPaymentM.
            if (pAuth.UserId != userId)
            {
                ret = await WebHandler.Instance.GetCustomerPaymentMFor(pAuth, userId);
            }
            else
            {
                ret = await WebHandler.Instance.GetCustomerPaymentM(pAuth);
            }

            if (ret != null && ret.Success && ret.Users.Count > 0)
            {
                var user = ret.Users.First();
                await svc.UpdateUserPaymentMethods(user.PaymentMethods, userId);
                items = user.PaymentMethods.Select(r => new APPPaymentMethod(r, userId)).ToList();
            }

            return items;
        }
        #endregion

        #region Account Activity
        /// <summary>
        /// Fixed labels for the activity filter, with 0 as the all-activity entry.
        /// </summary>
        public static async Task<Dictionary<long, string>> GetActivityTypes(LocalAuth auth)
        {
            var dict = new Dictionary<long, string>()
            {
                { 0, "All Activity" },
                { 1, "Payments" },
                { 2, "Appointments" },
                { 3, "Packages" },
                { 4, "In-App Consultations" }
            };
            return dict;
        }

        /// <summary>
        /// Stores the downloaded history when the response succeeds with a list, then returns the
        /// stored history for the user. A failed call therefore still returns earlier rows.
        /// </summary>
        public static async Task<List<APPActivityHistory>> DownloadActivityHistory(LocalAuth auth)
        {
            var webHandler = new WebHandler();
            // Passes 0 and 20 as the two paging arguments.
            var ret = await webHandler.GetActivityHistory(auth, 0, 20);
            if (ret != null && ret.Success && ret.History != null)
            {
                var svc = await APPActivityHistoryService.NewService();
                await svc.UpdateUserActivityHistory(ret.History);
            }

            return await DataHelper.GetActivityHistory(auth);
        }

        /// <summary>
        /// Filters by company and user, and also by activity type when pType is not blank. Type
        /// matching is exact string equality.
        /// </summary>
        public static async Task<List<APPActivityHistory>> GetActivityHistory(LocalAuth auth, string pType = "")
        {
            var items = new List<APPActivityHistory>();

            var svc = await APPActivityHistoryService.NewService();
            if(!string.IsNullOrWhiteSpace(pType))
            {
                var allItems = await svc.GetAllWithChildren(x => x.CompanyId == auth.CompanyId && x.UserId == auth.UserId && x.ActivityType == pType, true);
                if (allItems != null)
                {
                    items = allItems;
                }
            }
            else
            {
                var allItems = await svc.GetAllWithChildren(x => x.CompanyId == auth.CompanyId && x.UserId == auth.UserId, true);
                if (allItems != null)
                {
                    items = allItems;
                }
            }
            return items;
        }
        #endregion

        #region Loyalty Points
        /// <summary>
        /// Stores tiers, then points, from the same response, then reads the tiers back with
        /// children. Returns an empty list when the response fails.
        /// </summary>
        public static async Task<List<APPLoyaltyTier>> DownloadLoyaltyTiers(LocalAuth auth)
        {
            var items = new List<APPLoyaltyTier>();
            var webHandler = new WebHandler();
            var ret = await webHandler.GetLoyaltyTiers(auth);
            if (ret != null && ret.Success)
            {
                var svc = await APPLoyaltyTierService.NewService();
                await svc.UpdateCompanyLoyaltyTiers(ret.Tiers, auth.CompanyId);

                var pointsSvc = await APPLoyaltyPointsService.NewService();
                await pointsSvc.UpdateCompanyLoyaltyPoints(ret, auth);

                items = await svc.GetAllWithChildren(x => x.CompanyId == auth.CompanyId, true);
            }
            return items;
        }

        /// <summary>
        /// Store-only read of the company's loyalty tiers.
        /// </summary>
        public static async Task<List<APPLoyaltyTier>> GetSavedLoyaltyTiers(LocalAuth auth)
        {
            var items = new List<APPLoyaltyTier>();
            var svc = await APPLoyaltyTierService.NewService();
            var existingItems = await svc.GetAllWithChildren(x => x.CompanyId == auth.CompanyId, true);
            if (existingItems != null)
            {
                items = existingItems;
            }

            return items;
        }

        /// <summary>
        /// Store-only read of the company's loyalty points.
        /// </summary>
        public static async Task<List<APPLoyaltyPoints>> GetSavedLoyaltyPoints(LocalAuth auth)
        {
            var items = new List<APPLoyaltyPoints>();
            var svc = await APPLoyaltyPointsService.NewService();
            var existingItems = await svc.GetAllWithChildren(x => x.CompanyId == auth.CompanyId, true);
            if (existingItems != null)
            {
                items = existingItems;
            }

            return items;
        }

        #endregion

        #region Forms
        /// <summary>
        /// Stores the form data for the given customer, passing false as the third argument, and
        /// returns the raw response.
        /// </summary>
        public static async Task<BIFormReturn> DownloadFormData(LocalAuth auth, long pFormDataId, long pCustomerId)
        {
            var webHandler = new WebHandler();
            var ret = await webHandler.GetFormWithData(auth, pFormDataId, pCustomerId);
            if (ret != null && ret.Success)
            {
                var svc = await APPFormService.NewService();
                await svc.UpdateUserForms(ret.Form, pCustomerId, false);
            }

            return ret;
        }
        #endregion

        #region Manage Users
        #region Clients
        /// <summary>
        /// Full client download. It replaces the company's clients in the store, passing true, and
        /// stamps the Clients area. Errors are only printed.
        /// </summary>
        public static async Task DownloadCompanyClients(LocalAuth auth)
        {
            try
            {
                var webHandler = WebHandler.Instance;
                var ret = await webHandler.GetCustomers(auth);

                if (ret != null && ret.Success)
                {
                    var svc = await APPUserService.NewService();
                    await svc.UpdateCompanyClients(ret.Users, auth, true);
                    DataHelper.SyncLastLocalUpdate(BIAppAreas.Clients, auth);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Downloads clients changed since pLastUpdate, or all clients when the date is null or
        /// MinValue. hasUpdateDate tells UpdateCompanyClientsV2 which kind of response it received.
        /// </summary>
        public static async Task DownloadCompanyClientsForCache(LocalAuth auth, DateTime? pLastUpdate = null)
        {
            try
            {
                var hasUpdateDate = false;
                // DateTime.MinValue counts as no date, so a value from GetLastLocalUpdateDate with
                // no stamp triggers a full download.
                if (pLastUpdate != null && pLastUpdate != DateTime.MinValue)
                {
                    hasUpdateDate = true;
                    // The date is converted by the ToSpecificTimeZone extension with the zone name
                    // "EST" before being sent.
                    pLastUpdate = ((DateTime)pLastUpdate).ToSpecificTimeZone("EST");
                }
                var webHandler = new WebHandler();
                var ret = await webHandler.GetCachedCustomers(auth, pLastUpdate);

                if (ret != null && ret.Success)
                {
                    var svc = await APPUserService.NewService();
                    await svc.UpdateCompanyClientsV2(ret.Users, auth, hasUpdateDate);
                    DataHelper.SyncLastLocalUpdate(BIAppAreas.Clients, auth);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads every stored user and filters in memory to active customers of the signed-in
        /// company.
        /// </summary>
        public static async Task<List<APPUser>> GetCompanyClients(LocalAuth pAuth)
        {
            var rvalue = new List<APPUser>();
            try
            {
                var svc = await APPUserService.NewService();
                var users = await svc.GetAll();
                if (users != null)
                {
                    rvalue = users.Where(x => x.Deactivated == false).Where(x => x.RoleId == Roles.CustomerUser && x.CompanyId == pAuth.CompanyId).ToList();
                }

            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Counts all stored users with no role or company filter, so stored customers alone also
        /// make this true.
        /// </summary>
        public static async Task<bool> CheckIfStaffExists()
        {
            var svc = await APPUserService.NewService();
            var users = svc.GetAll().GetAwaiter().GetResult();
            return users.Count > 0;
        }

        /// <summary>
        /// Use this to update the current cache
        /// </summary>
        public static async Task<BICompanyReturn> DownloadCompanyStaff(LocalAuth auth)
        {
            var ret = new BICompanyReturn();
            var webHandler = new WebHandler();

            try
            {
                ret = await webHandler.GetCompanyStaff(auth);

                // A null or failed response leaves the store unchanged and is only printed. The
                // response is still returned to the caller.
                if (ret != null)
                {
                    if (ret.Success)
                    {
                        var svc = await APPUserService.NewService();
                        await svc.UpdateCompanyStaff(ret.Staff, auth, true);
                        DataHelper.SyncLastLocalUpdate(BIAppAreas.Staff, auth);
                    }
                    else
                    {
                        System.Console.WriteLine("Error downloading staff -- " + ret.Message);
                    }
                }
                else
                {
                    System.Console.WriteLine("Error downloading stafff");
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return ret;
        }

        /// <summary>
        /// Reads non-customer users of the company, with or without children. When none are stored
        /// it downloads staff once and repeats the same query.
        /// </summary>
        public static async Task<List<APPUser>> GetCompanyStaff(LocalAuth pAuth, bool getChildren = true)
        {
            var rvalue = new List<APPUser>();
            try
            {
                var svc = await APPUserService.NewService();

                if (getChildren)
                {
                    var users = await svc.GetAllWithChildren(x => x.RoleId != Roles.CustomerUser && x.CompanyId == pAuth.CompanyId, true);
                    if (users != null)
                    {
                        rvalue = users;
                    }
                }
                else
                {
                    var users = await svc.GetAll();
                    if (users != null)
                    {

                        rvalue = users.Where(x => x.RoleId != Roles.CustomerUser && x.CompanyId == pAuth.CompanyId).ToList();
                    }
                }

                // Only one download is tried; if the store is still empty afterwards, the empty
                // list is returned.
                if (rvalue.Count == 0)
                {
                    await DataHelper.DownloadCompanyStaff(pAuth);
                    if (getChildren)
                    {
                        var users = await svc.GetAllWithChildren(x => x.RoleId != Roles.CustomerUser && x.CompanyId == pAuth.CompanyId, true);
                        if (users != null)
                        {
                            rvalue = users;
                        }
                    }
                    else
                    {
                        var users = await svc.GetAll();
                        if (users != null)
                        {

                            rvalue = users.Where(x => x.RoleId != Roles.CustomerUser && x.CompanyId == pAuth.CompanyId).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Looks up any stored user by id without checking the role, so it also returns staff.
        /// Returns a blank APPUser when none is found.
        /// </summary>
        public static async Task<APPUser> GetClient(LocalAuth pAuth, long pUserId)
        {
            var rvalue = new APPUser();
            try
            {
                var svc = await APPUserService.NewService();
                var user = await svc.GetWithChildren(pUserId, true);
                if (user != null)
                {
                    rvalue = user;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Same lookup as GetClient, with the same lack of a role check.
        /// </summary>
        public static async Task<APPUser> GetStaff(LocalAuth pAuth, long pUserId)
        {
            var rvalue = new APPUser();
            try
            {
                var svc = await APPUserService.NewService();
                var user = await svc.GetWithChildren(pUserId, true);
                if (user != null)
                {
                    rvalue = user;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Builds the choices for one client filter type. Services are sorted by name, tiers by
        /// minimum points, and the two time filters use fixed day counts. An unknown type gives an
        /// empty list.
        /// </summary>
        public static async Task<List<APPFilterOption>> GetClientFilterOptions(LocalAuth pAuth, long pFilterType)
        {
            var items = new List<APPFilterOption>();
            try
            {
                if (pFilterType == (long)BIAppFilterTypesEnum.Service)
                {
                    var svc = await APPServiceService.NewService();
                    var services = await svc.Get(x => x.CompanyId == pAuth.CompanyId, y => y.Name, true);
                    items = services.Select((x) => { return new APPFilterOption() { OptionType = pFilterType, Text = x.Name, Value = x.ServiceId }; }).ToList();
                }
                else if (pFilterType == (long)BIAppFilterTypesEnum.Tier)
                {
                    var svc = await APPLoyaltyTierService.NewService();
                    var tiers = await svc.Get(x => x.CompanyId == pAuth.CompanyId, y => y.PointsMin, true);
                    items = tiers.Select((x) => { return new APPFilterOption() { OptionType = pFilterType, Text = x.Name, Value = x.TierId }; }).ToList();
                }
                else if (pFilterType == (long)BIAppFilterTypesEnum.Recent)
                {
                    // Value holds days: "4 months" is stored as 120.
                    items.Add(new APPFilterOption() { OptionType = pFilterType, Text = "30 days", Value = 30 });
                    items.Add(new APPFilterOption() { OptionType = pFilterType, Text = "60 days", Value = 60 });
                    items.Add(new APPFilterOption() { OptionType = pFilterType, Text = "90 days", Value = 90 });
                    items.Add(new APPFilterOption() { OptionType = pFilterType, Text = "4 months", Value = 120 });
                }
                else if (pFilterType == (long)BIAppFilterTypesEnum.MissedAppointments)
                {
                    items.Add(new APPFilterOption() { OptionType = pFilterType, Text = "7 days", Value = 7 });
                    items.Add(new APPFilterOption() { OptionType = pFilterType, Text = "30 days", Value = 30 });
                    items.Add(new APPFilterOption() { OptionType = pFilterType, Text = "60 days", Value = 60 });
                    items.Add(new APPFilterOption() { OptionType = pFilterType, Text = "90 days", Value = 90 });
                    items.Add(new APPFilterOption() { OptionType = pFilterType, Text = "4 months", Value = 120 });
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }
            return items;
        }

        public static async Task<List<APPUser>> GetClientsByFilter(LocalAuth pAuth)
        {
            return new List<APPUser>();
        }

        /// <summary>
        /// Case-insensitive substring search over first and last names of all company users, any
        /// role, ordered by last name. Errors are logged and give an empty list.
        /// </summary>
        public static async Task<List<APPUser>> SearchClientsByString(LocalAuth pAuth, string pKey)
        {
            var rvalue = new List<APPUser>();
            try
            {
                var svc = await APPUserService.NewService();
                var users = await svc.Get(x => x.CompanyId == pAuth.CompanyId && (x.FirstName.ToLower().Contains(pKey.ToLower()) || x.LastName.ToLower().Contains(pKey.ToLower())), a => a.LastName, true);
                if (users != null)
                {
                    rvalue = users;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Case-insensitive substring search over the company's service names, ordered by name.
        /// Errors are logged and give an empty list.
        /// </summary>
        public static async Task<List<APPService>> SearchServicesByString(LocalAuth pAuth, string pKey)
        {
            var items = new List<APPService>();
            try
            {
                var svc = await APPServiceService.NewService();
                var services = await svc.Get(x => x.CompanyId == pAuth.CompanyId && (x.Name.ToLower().Contains(pKey.ToLower())), a => a.Name, true);
                if (services != null)
                {
                    items = services;
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return items;
        }
        #endregion        
        #endregion
    }
}
