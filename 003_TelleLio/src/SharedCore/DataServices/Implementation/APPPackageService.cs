/*
 * Saves a company's packages from the server, ordering them within their category by rewriting
 * each package's Sequence. Afterwards it deletes that company's stored packages that Except does
 * not match against the saved ones. The category list should contain the categories the packages
 * point to through CategoryId. A package with no matching category keeps its own Sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPPackageService : Data<APPPackage>
    {
        public APPPackageService() : base() { }

        public static async Task<APPPackageService> NewService()
        {
            APPPackageService service = new APPPackageService();
            await service.Init();

            return service;
        }

        public async Task UpdateCompanyPackages(List<BIServiceCategory> pPackageCategories, List<BIPackage> pItems, long pCompanyId)
        {
            try
            {
                var added = new List<APPPackage>();

                if (this.Initialized)
                {
                    await APPCompanyLocationService.NewService(); // needed for packages. just to reference foreign key

                    foreach (var item in pItems)
                    {
                        try
                        {
                            var category = pPackageCategories.Where(r => r.ServiceCategoryId == item.CategoryId).FirstOrDefault();

                            if(category != null)
                            {
                                // Concatenates the digits, so category 3 and package 12 give 312,
                                // and the BIPackage passed in is changed in place. If the text
                                // will not parse, the exception is swallowed and the original
                                // Sequence stays. Examples are a negative package Sequence, which
                                // gives "3-1", or a result past int.MaxValue.
                                item.Sequence = int.Parse($"{category.Sequence}{item.Sequence}");
                            }
                        }
                        catch(Exception)
                        {

                        }


                        var appItem = new APPPackage(item);
                        // The summary lines are joined with CRLF into the single stored string.
                        appItem.ItemSummaryStr = string.Join("\r\n", item.ItemSummary.ToArray());

                        await InsertOrReplace(appItem);
                        added.Add(appItem);
                    }
                }

                var list = (await this.Get(x => x.CompanyId == pCompanyId, x => x.PackageId)).Except(added).ToList();
                await DeleteAll(list);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }
    }
}
