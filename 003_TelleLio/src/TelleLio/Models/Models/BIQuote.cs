/*
 * Describes a quote for a company: a Guid reference, creation, update and expiry times, booking
 * and mobile flags, an applied discount, price totals, balance, gratuity, its line items and form
 * URLs.
 */
using TelleLio.Models.Enums;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIQuote : BaseModel
    {
        #region Properties

        public long QuoteId { get; set; }
        public Guid QuoteRef { get; set; }
        public BICompany Company { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? LastUpdate { get; set; }
        public Boolean IsBooked { get; set; }
        public Boolean IsMobile { get; set; }
        public DateTime ExpiresOn { get; set; }
        public BILoyaltyDiscount AppliedDiscount { get; set; }
        /// <summary>
        /// The totals are stored values that default to 0. They are not computed from Items here,
        /// so whoever fills the quote must keep them in step.
        /// </summary>
        public decimal TotalPrice { get; set; } = 0;
        public decimal TotalServicePrice { get; set; } = 0;
        public decimal TotalTaxAmount { get; set; } = 0;
        public decimal TotalDiscountAmount { get; set; } = 0;
        public List<BIQuoteItem> Items { get; set; }
        public Boolean HasInvalidItems { get; set; }
        public decimal Balance { get; set; } = 0;
        public decimal Gratuity { get; set; } = 0;
        public List<string> FormUrls { get; set; }

        #endregion Properties

        #region Constructors

        public BIQuote()
        {
            // Items and FormUrls start empty, while Company and AppliedDiscount start null.
            this.Items = new List<BIQuoteItem>();
            this.FormUrls = new List<string>();
        }

        #endregion Constructors
    }
}
