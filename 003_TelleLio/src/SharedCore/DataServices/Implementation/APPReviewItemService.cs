/*
 * Replaces the stored review items with the list just received. Each BIAppointmentReview is
 * converted using the LocalAuth and saved. Stored rows that Except does not match against the
 * saved ones are then deleted. Errors only print the stack trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.AuthServices;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPReviewItemService : Data<APPReviewItem>
    {
        public APPReviewItemService() : base() { }

        public static async Task<APPReviewItemService> NewService()
        {
            APPReviewItemService service = new APPReviewItemService();
            await service.Init();

            return service;
        }

        public async Task UpdateCompanyReviews(List<BIAppointmentReview> pItems, LocalAuth pAuth)
        {
            try
            {
                var added = new List<APPReviewItem>();

                if (this.Initialized)
                {
                    foreach (var item in pItems)
                    {
                        var newItem = new APPReviewItem(item, pAuth);

                        await InsertOrReplace(newItem);
                        added.Add(newItem);
                    }
                }

                // The cleanup reads the whole table with no company or user filter. Any stored
                // review not matched against this batch is deleted, whichever context it was saved
                // for.
                var list = (await GetAll()).Except(added).ToList();
                await DeleteAll(list);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }
    }
}
