/*
 * Saves a company's service categories from the server and removes that company's stored
 * categories that Except does not match against them. APPServiceService is prepared before the
 * loop. Here the cleanup sits inside the Initialized check, so nothing is deleted when the service
 * is not initialized. Errors print the stack trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPServiceCategoryService : Data<APPServiceCategory>
    {
        public APPServiceCategoryService() : base() { }

        public static async Task<APPServiceCategoryService> NewService()
        {
            APPServiceCategoryService service = new APPServiceCategoryService();
            await service.Init();

            return service;
        }

        public async Task UpdateCompanyCategories(List<BIServiceCategory> pCategories, long pCompanyId)
        {
            try
            {
                if (Initialized)
                {
                    var added = new List<APPServiceCategory>();

                    await APPServiceService.NewService(); // needed for services. just to reference foreign key from APPServiceCategory

                    foreach (var cat in pCategories)
                    {
                        var toBeSaved = new APPServiceCategory(cat);
 
                        await InsertOrReplace(toBeSaved);                                            
    
                        added.Add(toBeSaved); 
                        // this is done ahead of saving services or packages. need the categories saved in the table for FK and child population 
                    }

                    // With an empty pCategories list, every stored category for pCompanyId is
                    // deleted.
                    var list = (await this.Get(x => x.CompanyId == pCompanyId, x => x.ServiceCategoryId)).Except(added).ToList();
                    await DeleteAll(list);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }
    }
}
