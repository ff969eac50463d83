using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    /// <summary>
    /// Repository for class schedules. NewService returns an instance that has already run Init.
    /// </summary>
    public class APPClassService : Data<APPClassSchedule>
    {
        public APPClassService()
        {
        }

        public static async Task<APPClassService> NewService()
        {
            var service = new APPClassService();
            await service.Init();
            return service;
        }

        /// <summary>
        /// Mirrors the server classes for one company. Rows for other companies are left alone. An
        /// empty pClasses deletes all cached classes of pCompanyId.
        /// </summary>
        public async Task UpdateCompanyClasses(List<BIClass> pClasses, long pCompanyId)
        {
            try
            {
                List<APPClassSchedule> added = new List<APPClassSchedule>();
                if (Initialized)
                {
                    //Load the locations first. The Class entity does not have foreign
                    // key references to company location. Our reference is via the comma serparated 
                    // location string. We still need this to be loaded for other APIs
                    await APPCompanyLocationService.NewService();

                    foreach (var item in pClasses)
                    {
                        var appClass = new APPClassSchedule(item);
                        await InsertOrReplace(appClass);
                        added.Add(appClass);
                
                    }
                }

                //Delete items that were not uploaded
                var toBeDeletedItems = (await Get(x=> x.CompanyId == pCompanyId, x => x.ClassId)).Except(added).ToList();
                await DeleteAll(toBeDeletedItems);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }
        
    }
}
