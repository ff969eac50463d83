/*
 * Local store of APPFormExt records. NewService awaits Init before returning, so the instance it
 * hands back is already initialized.
 */
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPFormExtService : Data<APPFormExt>
    {
        public APPFormExtService() : base()
        {
        }

        public async static Task<APPFormExtService> NewService()
        {
            var service = new APPFormExtService();
            await service.Init();
            return service;
        }
    }
}
