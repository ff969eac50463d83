/*
 * Local store of APPService records that syncs a company's service list and answers favorite
 * checks. UpdateCompanyServices saves each incoming service with its matching stored locations,
 * then deletes the company's stored services that were not in the incoming list. IsFavorite reads
 * a user's favorites through APPUserService. Both methods skip their work when Initialized is
 * false and print exceptions instead of throwing.
 */
using TelleLio.Models.Models;
using SharedCore.AuthServices;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPServiceService : Data<APPService>
    {
        public APPServiceService() : base()
        {
        }

        public async static Task<APPServiceService> NewService()
        {
            var service = new APPServiceService();
            await service.Init();
            return service;
        }

        #region Public Methods

        public async Task UpdateCompanyServices(List<BIService> pServices, long pCompanyId)
        {
            try
            {
                var added = new List<APPService>();
                var serviceLocations = new List<ServiceLocations>();
                if (Initialized)
                {
                    var locationService = await APPCompanyLocationService.NewService();
                    var catService = await APPServiceCategoryService.NewService();
                    var serviceLocationService = await ServiceLocationsService.NewService();

                    foreach (var svc in pServices)
                    {
                        var appSvc = new APPService(svc);
                        // Only locations already stored with an id in svc.LocationIds are
                        // attached. Ids with no stored row are left out without notice.
                        var locations = await locationService.Get<APPCompanyLocation>(x => svc.LocationIds.Contains(x.LocationId), null, true);
                        var serviceCategory = await catService.GetById(svc.ServiceCategoryId);
                        appSvc.Locations = locations;
                        await InsertOrReplaceWithChildren(appSvc);
                        added.Add(appSvc);
                    }

                    // The company's stored services, minus those just saved as judged by
                    // APPService equality, are deleted. An empty pServices therefore clears every
                    // stored service of the company.
                    var deletedSVC = (await Get<long>(x => x.CompanyId == pCompanyId, x => x.ServiceId, true)).Except(added).ToList();
                    await DeleteAll(deletedSVC);
                    await GetAllWithChildren();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }
    
        public async Task<bool> IsFavorite(long pUserId, long pServiceId)
        {
            var rvalue = false;
            if (Initialized)
            {
                var service = await APPUserService.NewService();
                try
                {
                    var user = await service.GetWithChildren(pUserId);
                    // Any exception in the lookup leaves the result false, so a failure reads as
                    // "not a favorite".
                    rvalue = user.FavoriteServices.Any(x => x.ServiceId == pServiceId);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
            }
            return rvalue;
        }
        #endregion
        
    }
}
