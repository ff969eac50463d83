/*
 * Brings a company's stored locations in line with a list of BICompanyLocation items. Each
 * location's address is saved through its own address service and attached, the Services and
 * Employees already stored for that LocationId are carried over, and the row is saved with its
 * children. Locations of the company not saved in this pass are then deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPCompanyLocationService : Data<APPCompanyLocation>
    {
        public APPCompanyLocationService()
        {
        }

        public static async Task<APPCompanyLocationService> NewService()
        {
            var service = new APPCompanyLocationService();
            await service.Init();
            return service;
        }

        public async Task UpdateCompanyLocations(List<BICompanyLocation> pLocations, long pCompanyId)
        {
            if (Initialized)
            {
                try
                {
                    // A separate, already initialized service owns the address table; it works
                    // through the same single database connection.
                    var addrServc = await APPAddressService.NewService();
                    
                    List<APPCompanyLocation> added = new List<APPCompanyLocation>();
                    
                    foreach (var loc in pLocations)
                    {
                        APPAddress addr = new APPAddress(loc.Address);
                        await addrServc.InsertOrReplace(addr);

                        var toBeSaved = new APPCompanyLocation(loc);
                        toBeSaved.Address = addr;
                        //Preserve the dispatcher children
                        if (!(await Get(x => x.LocationId == loc.LocationId) is null))
                        {
                            var old = await GetWithChildren(loc.LocationId);
                            toBeSaved.Services = old.Services;
                            toBeSaved.Employees = old.Employees;

                        }

                        await InsertOrReplaceWithChildren(toBeSaved);
                        added.Add(toBeSaved);


                    }
                    //Delete items that we somehow missed
                    var toBeDeletedItems = (await GetAllWithChildren(x=> x.CompanyId == pCompanyId)).Except(added).ToList();
                    await DeleteAll(toBeDeletedItems);

                }
                catch (Exception e)
                {
                    // Any failure stops the loop and skips the cleanup, and only the message is
                    // logged.
                    Console.WriteLine(e.Message);
                }
            }
        }

    }
}
