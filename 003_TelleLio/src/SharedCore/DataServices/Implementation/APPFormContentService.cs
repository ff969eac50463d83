/*
 * Gives form content rows the generic Data<T> operations; NewService returns an instance whose
 * Init has already run, so calls are accepted.
 */
using System.Threading.Tasks;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPFormContentService : Data<APPFormContent>
    {
        public APPFormContentService()
        {
        }

        public static async Task<APPFormContentService> NewService()
        {
            var service = new APPFormContentService();
            await service.Init();
            return service;
        }
        
    }
}
