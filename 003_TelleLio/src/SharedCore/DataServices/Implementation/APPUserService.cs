/*
 * Local store of APPUser records that brings incoming BIEmployee and BIUser lists into local
 * storage and saves a single user's full data. The staff and client updates build APPUser rows,
 * save addresses, locations and services through their own services, and keep any photo already
 * stored for the same id. They may also prune users absent from the list. UpdateCompanyClientsV2
 * and RefreshCompanyClients only choose which pruning mode UpdateCompanyClients runs.
 * InsertOrUpdateUserData merges an incoming user with its stored row before saving it and its
 * child records.
 */
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using SharedCore.AuthServices;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPUserService : Data<APPUser>
    {
        public APPUserService() : base()
        {
            
        }

        public async static Task<APPUserService> NewService()
        {
            var service = new APPUserService();
            await service.Init();
            return service;
        }

        #region Public Methods
        /// <summary>
        /// Saves each employee with its address, stored employed locations and any photo already
        /// stored for that id. When pDeleteItemsNotInList is true, it then removes stored users
        /// missing from pUsers. An exception is logged and ends the run, so items saved before it
        /// stay saved and the deletion is skipped.
        /// </summary>
        public async Task UpdateCompanyStaff(List<BIEmployee> pUsers, LocalAuth pAuth, bool pDeleteItemsNotInList = true)
        {
            try
            {
                if (Initialized)
                {

                    var locationService = await APPCompanyLocationService.NewService();
                    var addressService = await APPAddressService.NewService();
                    var serviceService = await APPServiceService.NewService();

                    var added = new List<APPUser>();

                    foreach (var item in pUsers)
                    {
                        var addr = new APPAddress(item.Address);
                        await addressService.InsertOrReplace(addr);

                        var toBeSaved = new APPUser(item);
                        toBeSaved.Address = addr;
                        var employeeLocIds = item.EmployeeLocations.Select(x => x.LocationId).ToList();
                        // Location ids come from item.EmployeeLocations, and only ids with a
                        // stored APPCompanyLocation end up in EmployedLocations.
                        var employeeLocations = await locationService.Get<APPCompanyLocation>(x => employeeLocIds.Contains(x.LocationId), null, true);
                        toBeSaved.EmployedLocations = employeeLocations;
                        // Restore the locally saved photo
                        try
                        {
                            // The photo from an existing row with this EmployeeId replaces the one
                            // built from item. If the lookup throws, the error is swallowed and
                            // the built photo stays.
                            var savedUser = await GetWithChildren(item.EmployeeId);
                            if (savedUser != null)
                            {
                                toBeSaved.Photo = savedUser.Photo;
                            }
                        }
                        catch (Exception e) { }
                        await InsertOrReplaceWithChildren(toBeSaved);
                        added.Add(toBeSaved);
                    }

                    if (pDeleteItemsNotInList)
                    {
                        var deletedUsers = (await GetAll()).Except(added).ToList();
                        // Only non-customer users other than the user in pAuth are deleted.
                        // Example: with stored staff A and D, customer B and current user C, and
                        // pUsers holding only A, D alone is deleted.
                        deletedUsers = deletedUsers.Where(x => x.UserId != pAuth.UserId && x.RoleId != Roles.CustomerUser).ToList();
                        await DeleteAll(deletedUsers);
                    }
                }
            }
            catch (Exception e)
            {
                AccountHandler.LogError(e);
            }
        }

        /// <summary>
        /// Saves each client with its optional address, most-booked service and any stored photo.
        /// With pDeltas true, the default, nothing is deleted. With false, stored customer users
        /// absent from pUsers are removed, except the user in pAuth.
        /// </summary>
        public async Task UpdateCompanyClients(List<BIUser> pUsers, LocalAuth pAuth, bool pDeltas = true)
        {
            try
            {
                if (Initialized)
                {
                    var addressService = await APPAddressService.NewService();
                    var serviceService = await APPServiceService.NewService();
                    var added = new List<APPUser>();
                    foreach (var item in pUsers)
                    {
                        APPAddress addr = null;
                        if (item.Address != null)
                        {
                            addr = new APPAddress(item.Address);
                            await addressService.InsertOrReplace(addr);
                        }
                        var toBeSaved = new APPUser(item);
                        if (addr != null)
                        {
                            toBeSaved.Address = addr;
                        }

                        if (item.MostBookedService != null)
                        {
                            // When the most-booked service has no stored row, it is inserted
                            // first. Either way, the user gets a new APPService built from item's
                            // data, along with its ServiceId.
                            var service = await serviceService.Get(x => x.ServiceId == item.MostBookedService.ServiceId);
                            var faveSvc = new APPService(item.MostBookedService);
                            if (service == null)
                            {
                                await serviceService.InsertOrReplaceWithChildren(faveSvc);
                            }
                            toBeSaved.MostBookedService = faveSvc;
                            toBeSaved.MostBookedServiceId = faveSvc.ServiceId;
                        }

                        // Restore the locally saved photo
                        try
                        {
                            // Here the photo lookup is keyed on item.UserId; the staff update uses
                            // EmployeeId.
                            var savedUser = await GetWithChildren(item.UserId);
                            if (savedUser != null)
                            {
                                toBeSaved.Photo = savedUser.Photo;
                            }
                        }
                        catch (Exception e) { }

                        await InsertOrReplaceWithChildren(toBeSaved);
                        added.Add(toBeSaved);
                        addr = null;
                    }
                    if (!pDeltas)
                    {
                        var deletedUsers = (await GetAll()).Except(added).ToList();
                        // The reverse of the staff filter: only CustomerUser rows are removed, so
                        // a full client list never deletes staff.
                        deletedUsers = deletedUsers.Where(x => x.UserId != pAuth.UserId && x.RoleId == Roles.CustomerUser).ToList();
                        await DeleteAll(deletedUsers);
                    }
                }
            }
            catch (Exception e)
            {
                AccountHandler.LogError(e);
            }
        }

        /// <summary>
        /// Update or refresh the list of company clients
        /// </summary>
        /// <param name="pUsers">The list to replace the current list with.</param>
        /// <param name="pAuth">The local authentication of the current user.</param>
        /// <param name="pDeltas">If true, update existing users with new values, else, remove all existing users and add the new users. If you are getting a full list, then set this value false</param>
        public async Task UpdateCompanyClientsV2(List<BIUser> pUsers, LocalAuth pAuth, bool pDeltas = true)
        {
            try
            {
                if (Initialized)
                {

                    // A full list (pDeltas false) goes through RefreshCompanyClients, which prunes
                    // stored customers missing from pUsers. A delta list is only upserted. Both
                    // paths end in UpdateCompanyClients.
                    if (!pDeltas)
                    {
                        await RefreshCompanyClients(pUsers, pAuth);
                        return;
                    }

                    await UpdateCompanyClients(pUsers, pAuth);
                }
            }
            catch (Exception e)
            {
                AccountHandler.LogError(e);
            }
        }

        /// <summary>
        /// Refresh a list of all the company's clients.
        /// </summary>
        public async Task RefreshCompanyClients(List<BIUser> pUsers, LocalAuth pAuth)
        {
            try
            {
                if (Initialized)
                {

               
                    // Passing false selects the pruning branch of UpdateCompanyClients.
                    await UpdateCompanyClients(pUsers, pAuth, false);
              
                    
                }
            }
            catch (Exception e)
            {
                AccountHandler.LogError(e);
            }
        }

        /// <summary>
        /// Merges pUser with its stored row and resolves its home and employed locations against
        /// stored data. It upserts the most-booked service, allergies, notes and address, then
        /// saves the user with children. pIsCurrentUser also notifies AccountHandler. pUser is
        /// modified in place, and an exception prints its stack trace and stops the remaining
        /// steps.
        /// </summary>
        public async Task InsertOrUpdateUserData(APPUser pUser, bool pIsCurrentUser = false)
        {
            try
            {
                if (Initialized)
                {
                    var serviceService = await APPServiceService.NewService();
                    var addressService = await APPAddressService.NewService();
                    var locationService = await APPCompanyLocationService.NewService();

                    try
                    {
                        // Stored values fill gaps. A stored home location survives when pUser's id
                        // is 0, and stored favorites replace pUser's whenever they are non-null.
                        // The stored most-booked service is kept when pUser has none and the
                        // stored id is above 0. A failed lookup prints the error and skips the
                        // merge.
                        var savedUser = await GetWithChildren(pUser.UserId);
                        if (savedUser != null)
                        {
                            if (savedUser.HomeLocationId > 0 && pUser.HomeLocationId == 0)
                            {
                                pUser.HomeLocationId = savedUser.HomeLocationId;
                                pUser.HomeLocation = savedUser.HomeLocation;
                            }
                            pUser.FavoriteServices = savedUser.FavoriteServices != null ? savedUser.FavoriteServices : pUser.FavoriteServices;
                            pUser.MostBookedServiceId = savedUser.MostBookedServiceId > 0 && pUser.MostBookedService == null ? savedUser.MostBookedServiceId : pUser.MostBookedServiceId;
                            pUser.MostBookedService = savedUser.MostBookedServiceId > 0 && pUser.MostBookedService == null ? savedUser.MostBookedService : pUser.MostBookedService;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    // With neither a home id nor a home object, the first location the company
                    // query returns is used. With only an id, that location is loaded with
                    // children if stored, otherwise the company's first location is used. For
                    // example, HomeLocationId 7 with no stored location 7 becomes the first
                    // company location. An object already present is left alone even with id 0,
                    // and a company with no stored locations leaves the home location unset.
                    if (pUser.HomeLocationId == 0 && pUser.HomeLocation == null)
                    {
                        var allLocations = await locationService.Get<long>(x => x.CompanyId == pUser.CompanyId, x => x.LocationId);
                        if (allLocations != null && allLocations.Count > 0)
                        {
                            pUser.HomeLocation = allLocations.First();
                            pUser.HomeLocationId = allLocations.First().LocationId;
                        }
                    }
                    else if (pUser.HomeLocation == null)
                    {
                        var maybeLoc = await locationService.Get(x => x.LocationId == pUser.HomeLocationId);
                        if (maybeLoc != null)
                        {
                            var userHomeLoc = await locationService.GetWithChildren(pUser.HomeLocationId);
                            if (userHomeLoc != null)
                            {
                                pUser.HomeLocation = userHomeLoc;
                                pUser.HomeLocationId = userHomeLoc.LocationId;
                            }
                        }
                        else
                        {
                            var allLocations = await locationService.Get<long>(x => x.CompanyId == pUser.CompanyId, x => x.LocationId);
                            if (allLocations != null && allLocations.Count > 0)
                            {
                                pUser.HomeLocation = allLocations.First();
                                pUser.HomeLocationId = allLocations.First().LocationId;
                            }
                        }
                    }

                    // Employed locations are replaced by their stored rows, and ids with no stored
                    // location drop out.
                    if (pUser.EmployedLocations != null && pUser.EmployedLocations.Count > 0)
                    {
                        var employeeLocIds = pUser.EmployedLocations.Select(x => x.LocationId).ToList();
                        var employeeLocations = await locationService.Get<APPCompanyLocation>(x => employeeLocIds.Contains(x.LocationId), null, true);
                        pUser.EmployedLocations = employeeLocations;
                    }
                    // The most-booked service is inserted only when no row with its ServiceId
                    // exists, so an existing row is not overwritten.
                    if (pUser.MostBookedService != null)
                    {
                        var service = await serviceService.Get(x => x.ServiceId == pUser.MostBookedService.ServiceId);
                        var faveSvc = pUser.MostBookedService;
                        if (service == null)
                        {
                            await serviceService.InsertOrReplaceWithChildren(faveSvc);
                        }
                    }

                    // A non-null allergy list is treated as complete. Each entry is stamped with
                    // the user id and upserted, then this user's stored allergies not in the list
                    // are deleted. An empty list deletes them all, while a null list leaves them
                    // untouched.
                    if (pUser.Allergies != null)
                    {
                        var userAllergyService = await APPUserAllergyService.NewService();
                        var addedAllergies = new List<APPUserAllergy>();
                        foreach (var allergy in pUser.Allergies)
                        {
                            allergy.UserId = pUser.UserId;
                            await userAllergyService.InsertOrReplace(allergy);
                            addedAllergies.Add(allergy);
                        }
                        var deletedAllergies = (await userAllergyService.Get<long>(x => x.UserId == pUser.UserId, x => x.AllergyId)).Except(addedAllergies).ToList();
                        await userAllergyService.DeleteAll(deletedAllergies);
                    }

                    // Notes follow the same replace-all rule as allergies, but their UserId is
                    // taken as given rather than stamped. Pruning only looks at stored notes whose
                    // UserId matches pUser.
                    if (pUser.Notes != null)
                    {
                        var userNoteService = await APPUserNoteService.NewService();
                        var addedNotes = new List<APPUserNote>();
                        foreach (var note in pUser.Notes)
                        {
                            await userNoteService.InsertOrReplace(note);
                            addedNotes.Add(note);
                        }
                        var deletedNotes = (await userNoteService.Get<long>(x => x.UserId == pUser.UserId, x => x.NoteId)).Except(addedNotes).ToList();
                        await userNoteService.DeleteAll(deletedNotes);
                    }

                    // Child rows are written before the user itself, and the current-user notice
                    // comes only after the user row is saved.
                    var addr = pUser.Address;
                    await addressService.InsertOrReplace(addr);

                    await InsertOrReplaceWithChildren(pUser);
                    if (pIsCurrentUser)
                        AccountHandler.HandleCurrentUserUpdate(pUser);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }
        #endregion
    }
}
