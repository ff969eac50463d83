/*
 * Local store of EmployeeLocations records with no extra queries. NewService returns it only after
 * Init has been awaited.
 */
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class EmployeeLocationsService : Data<EmployeeLocations>
    {
        public EmployeeLocationsService() : base()
        {
        }

        public async static Task<EmployeeLocationsService> NewService()
        {
            var service = new EmployeeLocationsService();
            await service.Init();
            return service;
        }
    }
}
