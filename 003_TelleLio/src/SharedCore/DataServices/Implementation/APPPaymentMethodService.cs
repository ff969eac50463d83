/*
 * Keeps a user's stored payment cards in step with the server and handles the default-card choice.
 * UpdateUserPaymentMethods saves each reported card, reusing any stored row with the same CardId,
 * then deletes the user's cards that Except does not match against them. SetPaymentMethodAsDefault
 * sets IsDefault across the user's cards. TryGetDefaultCard reads that choice back, falling back
 * to the first card.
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
    public class APPPaymentMethodService : Data<APPPaymentMethod>
    {
        public APPPaymentMethodService() : base() { }

        public static async Task<APPPaymentMethodService> NewService()
        {
            APPPaymentMethodService service = new APPPaymentMethodService();
            await service.Init();

            return service;
        }

        public async Task UpdateUserPaymentMethods(List<BIUserPayment> pItems, long pUserId)
        {
            try
            {
                var added = new List<APPPaymentMethod>();

                if (this.Initialized)
                {
                    foreach (var card in pItems)
                    {
                        // The lookup is by CardId alone, not filtered by user.
                        var existing = await Get(x => x.CardId == card.CardId);

                        if (existing == null)
                        {
                            var appSvc = new APPPaymentMethod(card, pUserId);

                            await InsertOrReplace(appSvc);
                            added.Add(appSvc);
                        }
                        else
                        {
                            // A card already stored is saved again unchanged, so the server's copy
                            // of it is not applied and local fields such as IsDefault are kept.
                            await InsertOrReplace(existing);
                            added.Add(existing);
                        }
                    }
                }

                var list = (await this.Get(x => x.UserId == pUserId, x => x.UserId)).Except(added).ToList();
                await DeleteAll(list);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }
        }

        public async Task SetPaymentMethodAsDefault(string pCardId, LocalAuth pAuth)
        {
            try
            {
                if (Initialized)
                {
                    // Loads the whole table and filters it in memory to the signed-in user's
                    // cards.
                    var cards = (await GetAll()).Where(x => x.UserId == pAuth.UserId).ToList();

                    foreach (var card in cards)
                    {
                        // Only cards whose CardId equals pCardId become default. If none match,
                        // for example with an unknown id, every card of the user ends up with
                        // IsDefault false.
                        card.IsDefault = card.CardId == pCardId ? true : false;
                        await InsertOrReplace(card);
                    }

                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Returns the user's card marked default, otherwise the first of the user's cards in
        /// GetAll order, otherwise null. It also returns null when the service is not initialized
        /// or a call throws; the exception is logged.
        /// </summary>
        public async Task<APPPaymentMethod> TryGetDefaultCard(LocalAuth pAuth)
        {
            APPPaymentMethod rvalue = null;

            try
            {
                if (Initialized)
                {
                    rvalue = await Get(x => x.IsDefault == true && x.UserId == pAuth.UserId);

                    if(rvalue == null)
                    {
                        //fall back to the first payment method
                        var paymentMethods = (await GetAll()).Where(x => x.UserId == pAuth.UserId).ToList();
                        if(paymentMethods.Count > 0)
                        {
                            rvalue = paymentMethods.First();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AccountHandler.LogError(ex);
            }

            return rvalue;
        }
    }
}
