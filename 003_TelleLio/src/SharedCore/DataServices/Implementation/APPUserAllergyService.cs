/*
 * Gives user allergy rows the generic Data<T> operations; NewService returns an instance whose
 * Init has already run, so calls are accepted.
 */
using System.Threading.Tasks;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPUserAllergyService : Data<APPUserAllergy>
    {
        public APPUserAllergyService()
        {
        }

        public static async Task<APPUserAllergyService> NewService()
        {
            var service = new APPUserAllergyService();
            await service.Init();
            return service;
        }
        
    }
}
