/*
 * Saves company data from the server locally. UpdateCompany stores the company's address first,
 * attaches it and its AddressId to a new APPCompany, saves that with its children and hands it to
 * AccountHandler. UpdateCompanyMetaData copies four payment flags from a service response onto the
 * stored company for the signed-in CompanyId and saves it again. Both do nothing unless the
 * service is initialized.
 */
using System;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.AuthServices;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPCompanyService : Data<APPCompany>
    {
        public APPCompanyService()
        {
        }

        public static async Task<APPCompanyService> NewService()
        {
            var service = new APPCompanyService();
            await service.Init();
            return service;
        }

        public async Task UpdateCompany(BICompanyReturn pRet)
        {
            if (Initialized)
            {
                try
                {
                    if (pRet.Company != null)
                    {
                        var addrServc = await APPAddressService.NewService();
                        var addr = new APPAddress(pRet.Company.Address);
                        // The address is written before the company so the company row can refer
                        // to it through AddressId.
                        await addrServc.InsertOrReplace(addr);
                        
                        APPCompany toBeSaved = new APPCompany(pRet);
                        toBeSaved.Address = addr;
                        toBeSaved.AddressId = addr.AddressId;

                        await InsertOrReplaceWithChildren(toBeSaved);

                        // Runs only after the save, so the handler receives the entity as it was
                        // stored.
                        AccountHandler.HandleCurrentCompanyUpdate(toBeSaved);

                    }

                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        public async Task UpdateCompanyMetaData<T>(LocalAuth pAuth, GenericSvcReturn<T> pRet)
        {
            if (Initialized && pAuth != null)
            {
                try
                {
                    // Loading with children lets the save below write the relationships back
                    // unchanged instead of saving the bare row.
                    var temp = await GetWithChildren(pAuth.CompanyId);
                    if (temp != null)
                    {
                        temp.IsPaymentEnabled = pRet.IsPaymentEnabled;
                        temp.IsPayPalEnabled = pRet.IsPayPalEnabled;
                        temp.IsStripeEnabled = pRet.IsStripeEnabled;
                        temp.IsCloverEnabled = pRet.IsCloverEnabled;
                        await InsertOrReplaceWithChildren(temp);
                    }
                    
                    
                }
                catch (Exception e)
                {
                }
            }
        }

    }
}
