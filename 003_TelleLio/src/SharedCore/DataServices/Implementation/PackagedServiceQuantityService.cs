/*
 * Local store of PackagedServiceQuantity records with no extra queries. NewService returns the
 * instance only after Init has been awaited.
 */
using System.Threading.Tasks;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class PackagedServiceQuantityService : Data<PackagedServiceQuantity>
    {
        public PackagedServiceQuantityService() : base()
        {
        }

        public async static Task<PackagedServiceQuantityService> NewService()
        {
            var service = new PackagedServiceQuantityService();
            await service.Init();
            return service;
        }
    }
}
