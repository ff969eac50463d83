/*
 * Returns fixed lists used as choices: upload drafts, content sections, galleries, recipient
 * groups and filters, landing pages and action-button labels. Every method builds a new hard-coded
 * list on each call and contains no await, so the task it returns is already complete and awaiting
 * it does no I/O. Several lists put a prompt or heading entry at index 0, so in those lists the
 * first entry is not one of the choices.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using SharedCore.Helpers;
using SharedCore.Domain;
using SharedCore.AuthServices;
using TelleLio.Models.Enums;
using System.Security.Cryptography;
using BookItCore.AppLocalization;
using SharedCore.DataServices.Implementation;

namespace SharedCore
{
    public class Core
    {
        #region enhanced
        /// <summary>
        /// Four drafts, each built with the default constructor and with no data set.
        /// </summary>
        public async Task<List<BIUploadDraft>> GetDrafts()
        {
            return new List<BIUploadDraft>
            {
                new BIUploadDraft(),
                new BIUploadDraft(),
                new BIUploadDraft(),
                new BIUploadDraft(),
            };
        }

        /// <summary>
        /// Six entries: the prompt Choose Section at index 0, then the five section names.
        /// </summary>
        public async Task<List<string>> GetSections()
        {
            return new List<string>
            {
                "Choose Section",
                "Photo",
                "Video",
                "Blog",
                "Promo",
                "Push"
            };
        }
        /// <summary>
        /// A prompt at index 0, followed by three gallery names.
        /// </summary>
        public async Task<List<string>> GetGalleries()
        {
            return new List<string>
            {
                "Choose Gallery",
                "Gallery 1",
                "Gallery 2",
                "Gallery 3"
            };
        }

		/// <summary>
		/// Seven recipient groups with no prompt entry, so index 0 is already a group.
		/// </summary>
		public async Task<List<string>> GetGeneralRecipientList()
		{
            return new List<string>
            {
                "All Clients",
                "Service A Clients",
                "Service B Clients",
                "Service C Clients",
                "Inactive 30 Days",
                "Inactive 90 Days",
                "Inactive 4+ Months"
            };
		}

		/// <summary>
		/// Five recipient-selection modes, with no prompt entry.
		/// </summary>
		public async Task<List<string>> GetRecipientOptions()
        {
            return new List<string>
			{
				"All Clients",
				"Clients by Loyalty Level",
				"Clients by Service",
				"By Client Name",
				"By Appointment Activity"
			};
		}

        /// <summary>
        /// Index 0 is the heading Service, and the four services follow. The loyalty, name and
        /// appointment lists below use the same heading-first layout.
        /// </summary>
        public async Task<List<string>> GetRecipientsByService()
        {
            return new List<string>
			{
                "Service",
                "Hair Cut",
                "Microblading",
                "Hair Styling",
                "Eyebrow Wax"
            };
        }

        public async Task<List<string>> GetRecipientsByLoyalty()
        {
            return new List<string>
			{
                "Loyalty Level",
				"Silver",
                "Gold",
                "Platinum",
                "Platinum Elite"
            };
        }

		public async Task<List<string>> GetRecipientsByName()
		{
			return new List<string>
			{
                "Client",
				"Jane Doe",
                "Mary Roe",
                "Ann Poe",
                "Lisa Moe"
			};
		}

		public async Task<List<string>> GetRecipientsByAppointment()
		{
            return new List<string>
			{
                "Time since last appointment",
                "Less than 3 months",
                "3 - 6 months",
                "6 - 9 months",
                "9 - 12 months"
			};
        }

        /// <summary>
        /// Five landing pages, with no prompt entry.
        /// </summary>
        public async Task<List<string>> GetLandingPages()
        {
            return new List<string>
            {
                "Photos",
                "Videos",
                "Blog",
                "Promos",
                "Book Appointment"
            };
        }

        /// <summary>
        /// The heading Action Button at index 0, then five button captions.
        /// </summary>
        public async Task<List<string>> GetActionButtons()
        {
            return new List<string>
            {
                "Action Button",
                "Book Now",
                "Check it out",
                "Learn More",
                "View",
                "Shop now"
            };
        }

        #endregion
    }
}
