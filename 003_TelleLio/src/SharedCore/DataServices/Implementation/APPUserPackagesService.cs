/*
 * Stores a user's purchased packages together with the package definition and the per-service
 * quantities they include, across three services. For each BIPackage, the package definition is
 * saved with its children and read back. Each included service becomes a PackagedServiceQuantity
 * linked to its stored service. Only then is the APPUserPackages row saved, with those links set.
 * UpdateUserPackages does this for a whole list and then prunes rows; InsertOrUpdatePurchase does
 * it for one purchase, and two getters read purchases back with their children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPUserPackagesService : Data<APPUserPackages>
    {
        public APPUserPackagesService() : base() { }

        public static async Task<APPUserPackagesService> NewService()
        {
            APPUserPackagesService service = new APPUserPackagesService();
            await service.Init();

            return service;
        }

        /// <summary>
        /// Both cleanups read entire tables with no user filter. Every stored row that Except does
        /// not match against what this call saved is deleted, whichever user it belongs to. Errors
        /// are logged through AccountHandler.LogError and not rethrown.
        /// </summary>
        public async Task UpdateUserPackages(List<BIPackage> pItems)
        {
            try
            {
                var added = new List<APPUserPackages>();

                if (this.Initialized)
                {
                    var qSvc = await PackagedServiceQuantityService.NewService();
                    var pSvc = await APPPackageService.NewService();
                    var sSvc = await APPServiceService.NewService();

                    var addedSvc = new List<PackagedServiceQuantity>();

                    foreach (var item in pItems)
                    {
                        var appItem = new APPUserPackages(item);

                        //get service from last redeemed
                        if (appItem.LastRedeemedServiceId > 0)
                        {
                            if (appItem.LastRedeemedOn != null)
                            {
                                appItem.LastRedeemedService = await sSvc.Get(x => x.ServiceId == appItem.LastRedeemedServiceId);
                            }
                        }

                        //package
                        var appId = new APPPackage(item);
                        // This call joins the summary lines with commas before the package is
                        // saved.
                        appId.ItemSummaryStr = String.Join(",", item.ItemSummary.ToArray());

                        await pSvc.InsertOrReplaceWithChildren(appId);

                        // The package is read back by PackageId after saving, so Package holds the
                        // stored row rather than the freshly built object.
                        appItem.Package = await pSvc.Get(x => x.PackageId == item.PackageId);

                        //services
                        appItem.PackagedServiceQuantity = new List<PackagedServiceQuantity>();

                        foreach (var svc in item.Services) // save services for later retrieval
                        {
                            // Each quantity row carries the purchase's UserId and
                            // PackagePurchaseId. Its Service is fetched from the stored services
                            // by ServiceId and may be null when that service is not stored.
                            var servItem = new PackagedServiceQuantity(svc, item.UserId, item.PackagePurchaseId);
                            servItem.Service = await sSvc.Get(x => x.ServiceId == svc.ServiceId);
                            await qSvc.InsertOrReplace(servItem);
                            appItem.PackagedServiceQuantity.Add(servItem);

                            //capture for cleanup below
                            addedSvc.Add(servItem);
                        }

                        // Saved last, once Package and PackagedServiceQuantity are set on the
                        // object, so the row is written with those links in place.
                        await InsertOrReplace(appItem);

                        added.Add(appItem);
                    }

                    //cleanup unused ones
                    var sList = (await qSvc.GetAll()).Except(addedSvc).ToList();
                    await qSvc.DeleteAll(sList);
                }

                // An empty pItems list leaves added empty, so every stored purchase row is
                // deleted.
                var list = (await GetAll()).Except(added).ToList();
                await DeleteAll(list);
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Applies the same per-purchase steps as the loop in UpdateUserPackages, for one
        /// BIPackage, and deletes no purchase rows. It returns the saved APPUserPackages. It
        /// returns null when the service is not initialized or a step throws; the exception is
        /// logged.
        /// </summary>
        public async Task<APPUserPackages> InsertOrUpdatePurchase(BIPackage pItem)
        {
            APPUserPackages rvalue = null;
            try
            {
                if (this.Initialized)
                {
                    var qSvc = await PackagedServiceQuantityService.NewService();
                    var pSvc = await APPPackageService.NewService();
                    var sSvc = await APPServiceService.NewService();

                    var addedSvc = new List<PackagedServiceQuantity>();

                    var appItem = new APPUserPackages(pItem);

                    //get service from last redeemed
                    if (appItem.LastRedeemedServiceId > 0)
                    {
                        if (appItem.LastRedeemedOn != null)
                        {
                            appItem.LastRedeemedService = await sSvc.Get(x => x.ServiceId == appItem.LastRedeemedServiceId);
                        }
                    }

                    //package
                    var appId = new APPPackage(pItem);
                    appId.ItemSummaryStr = string.Join("\r\n", pItem.ItemSummary.ToArray());

                    await pSvc.InsertOrReplaceWithChildren(appId);

                    appItem.Package = await pSvc.Get(x => x.PackageId == pItem.PackageId);

                    //services
                    appItem.PackagedServiceQuantity = new List<PackagedServiceQuantity>();

                    foreach (var svc in pItem.Services) // save services for later retrieval
                    {
                        var servpItem = new PackagedServiceQuantity(svc, pItem.UserId, pItem.PackagePurchaseId);
                        servpItem.Service = await sSvc.Get(x => x.ServiceId == svc.ServiceId);
                        await qSvc.InsertOrReplace(servpItem);
                        appItem.PackagedServiceQuantity.Add(servpItem);

                        //capture for cleanup below
                        addedSvc.Add(servpItem);
                    }

                    await InsertOrReplace(appItem);

                    rvalue = appItem;

                    //cleanup unused ones
                    var sList = (await qSvc.GetAll()).Except(addedSvc).ToList();
                    await qSvc.DeleteAll(sList);
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }

        /// <summary>
        /// Returns an empty list, never null, when the service is not initialized or nothing comes
        /// back. Unlike the sync methods, it does not catch exceptions.
        /// </summary>
        public async Task<List<APPUserPackages>> GetPackagesForUser(long pUserId)
        {
            var rvalue = new List<APPUserPackages>();

            if (this.Initialized)
            {
                var found = await GetAllWithChildren(x => x.UserId == pUserId, true);
                if (found != null)
                {
                    rvalue = found;
                }
            }

            return rvalue;
        }

        /// <summary>
        /// Returns the first purchase matching user, package and location. When there is none, it
        /// returns a new empty APPUserPackages rather than null, so callers must test its fields
        /// instead of checking for null. Exceptions propagate.
        /// </summary>
        public async Task<APPUserPackages> GetPackageForUser(long pPackageId, long pUserId, long pLocationId)
        {
            var rvalue = new APPUserPackages();

            if (this.Initialized)
            {
                var found = await GetAllWithChildren(x => x.UserId == pUserId && x.PackageId == pPackageId && x.LocationId == pLocationId, true);
                if (found != null)
                {
                    var found2 = found.FirstOrDefault();
                    if (found2 != null)
                    {
                        rvalue = found2;
                    }
                }
            }

            return rvalue;
        }
    }
}
