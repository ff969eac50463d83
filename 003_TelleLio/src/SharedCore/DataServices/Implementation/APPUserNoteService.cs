/*
 * Gives user note rows the generic Data<T> operations; NewService returns an instance already
 * initialized, so its calls are accepted.
 */
using System.Threading.Tasks;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    
    public class APPUserNoteService : Data<APPUserNote>
    {
        public APPUserNoteService()
        {
        }

        public static async Task<APPUserNoteService> NewService()
        {
            var service = new APPUserNoteService();
            await service.Init();
            return service;
        }
        
    }
}
