/*
 * Local store of ServiceLocations records with no extra queries. NewService returns it only after
 * Init has been awaited.
 */
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class ServiceLocationsService : Data<ServiceLocations>
    {
        public ServiceLocationsService() : base()
        {
        }

        public async static Task<ServiceLocationsService> NewService()
        {
            var service = new ServiceLocationsService();
            await service.Init();
            return service;
        }
    }
}
