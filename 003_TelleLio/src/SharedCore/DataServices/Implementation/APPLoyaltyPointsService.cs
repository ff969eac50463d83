/*
 * Replaces a company's stored loyalty point entries with the ones in a BILoyaltyTierReturn: one
 * referral entry plus one entry per service, all stamped with the company from the LocalAuth.
 * After saving them, it deletes that company's stored rows that Except does not match against the
 * saved entries. Failures print the stack trace and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using BookItCore;
using Newtonsoft.Json;
using SharedCore.AuthServices;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPLoyaltyPointsService : Data<APPLoyaltyPoints>
    {
        public APPLoyaltyPointsService() : base() { }

        public static async Task<APPLoyaltyPointsService> NewService()
        {
            APPLoyaltyPointsService service = new APPLoyaltyPointsService();
            await service.Init();

            return service;
        }

        public async Task UpdateCompanyLoyaltyPoints(BILoyaltyTierReturn pRet, LocalAuth pAuth)
        {
            try
            {
                var added = new List<APPLoyaltyPoints>();

                if (this.Initialized)
                {
                    var referralItem = new APPLoyaltyPoints();

                    referralItem.CompanyId = pAuth.CompanyId;
                    // The referral entry is always saved with Id 0, beside the service entries
                    // that use their ServiceId as Id. Its title comes from the localized label
                    // rather than from the server.
                    referralItem.Id = 0;
                    referralItem.Title = AppLocalization.Labels.common_referral;                    
                    referralItem.Points = pRet.ReferralPoints;


                    await InsertOrReplace(referralItem);
                    added.Add(referralItem);

                    foreach (var item in pRet.Services)
                    {
                        var appItem = new APPLoyaltyPoints();
                        appItem.CompanyId = pAuth.CompanyId;
                        appItem.Id = item.ServiceId;
                        appItem.Title = item.ServiceName;
                        appItem.Points = item.ServicePoints;

                        await InsertOrReplace(appItem);
                        added.Add(appItem);
                    }


                }

                // Scoped to pAuth.CompanyId, so other companies' point rows are left alone.
                var list = (await this.Get(x => x.CompanyId == pAuth.CompanyId, x => x.CompanyId)).Except(added).ToList();
                await DeleteAll(list);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }
    }
}
