/*
 * Local store of BIUploadDraft records with no extra queries. NewService returns it only after
 * Init has been awaited.
 */
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class BIUploadDraftService : Data<BIUploadDraft>
    {
        public BIUploadDraftService() : base()
        {
        }

        public async static Task<BIUploadDraftService> NewService()
        {
            var service = new BIUploadDraftService();
            await service.Init();
            return service;
        }
    }
}
