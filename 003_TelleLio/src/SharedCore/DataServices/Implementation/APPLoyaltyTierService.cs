/*
 * Replaces a company's stored loyalty tiers with the BILoyaltyTier list. Each tier is converted to
 * an APPLoyaltyTier and saved. Stored tiers for pCompanyId that Except does not match against the
 * saved ones are then deleted. Errors only print the stack trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPLoyaltyTierService : Data<APPLoyaltyTier>
    {
        public APPLoyaltyTierService() : base() { }

        public static async Task<APPLoyaltyTierService> NewService()
        {
            APPLoyaltyTierService service = new APPLoyaltyTierService();
            await service.Init();

            return service;
        }

        public async Task UpdateCompanyLoyaltyTiers(List<BILoyaltyTier> pItems, long pCompanyId)
        {
            try
            {
                var added = new List<APPLoyaltyTier>();

                if (this.Initialized)
                {
                    foreach (var item in pItems)
                    {
                        var appItem = new APPLoyaltyTier(item);

                        await InsertOrReplace(appItem);
                        added.Add(appItem);
                    }
                }

                // An empty pItems list leaves added empty, so every stored tier for the company is
                // deleted.
                var list = (await this.Get(x => x.CompanyId == pCompanyId, x => x.TierId)).Except(added).ToList();
                await DeleteAll(list);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }
    }
}
