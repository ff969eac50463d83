/*
 * Gives address rows the generic Data<T> operations; NewService returns an instance already
 * initialized, so its calls are not rejected.
 */
using System.Threading.Tasks;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPAddressService : Data<APPAddress>
    {
        public APPAddressService()
        {
        }

        public static async Task<APPAddressService> NewService()
        {
            var service = new APPAddressService();
            await service.Init();
            return service;
        }
        
    }
}
