/*
 * Syncs the local activity-history table with a list of BIActivityHistory items: each is converted
 * and written, then stored rows outside the written set are deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPActivityHistoryService : Data<APPActivityHistory>
    {
        public APPActivityHistoryService()
        {
        }

        /// <summary>
        /// Returns a service whose Init has run; Data&lt;T&gt; calls on an uninitialized instance
        /// only log and return a default.
        /// </summary>
        public static async Task<APPActivityHistoryService> NewService()
        {
            var service = new APPActivityHistoryService();
            await service.Init();
            return service;
        }

        

        public async Task UpdateUserActivityHistory(List<BIActivityHistory> pItems)
        {
            try
            {
                List<APPActivityHistory> added = new List<APPActivityHistory>();
                if (Initialized)
                {
                    foreach (var item in pItems)
                    {
                        var appSvc = new APPActivityHistory(item);
                        // Update is tried first and Insert only when no row matched, so a known
                        // record is overwritten in place.
                        await InsertOrReplace(appSvc);
                        added.Add(appSvc);
                
                    }
                }

                //Delete items that were not uploaded
                var toBeDeletedItems = (await GetAll()).Except(added).ToList();
                await DeleteAll(toBeDeletedItems);
            }
            catch (Exception e)
            {
                // Errors reach only the console; the returned task still completes normally.
                Console.WriteLine(e.StackTrace);
            }
        }
        
    }
}
