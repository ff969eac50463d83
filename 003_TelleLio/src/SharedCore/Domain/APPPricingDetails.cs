/*
 * Carries the money figures for one booking (price, deposit, taxes, discount, tip, paid, balance,
 * total) along with the coupons, discount, payment source and extra charges behind them. The
 * constructors either start empty or seed the totals from a post item. Both collections start
 * non-null in the parameterless constructor.
 */
using System.Collections.Generic;
using TelleLio.Models.Models;
using Newtonsoft.Json;

namespace SharedCore.Domain
{
    public class APPPricingDetails
    {

        public long PointsAwarded { get; set; }

        public decimal Price { get; set; }

        public decimal AddedMobilePrice { get; set; }
        public decimal Deposit { get; set; }

        public decimal Balance { get; set; }

        public decimal Total { get; set; }

        public decimal Tip { get; set; }
        public decimal Paid { get; set; }
        public decimal SubTotal { get; set; }

        public List<BIServiceDiscount> AvailableCoupons { get; set; }

        public decimal TaxesApplied { get; set; }

        public decimal Discount { get; set; }

        public BIServiceDiscount AppliedDiscount { get; set; }

        public long RedeemedPackageId { get; set; }

        public bool IsPaymentComplete { get; set; }

        public BIUserPayment PaymentSource { get; set; }

        public BIAppointmentPrevValues PreviousSettings { get; set; }
        public decimal AddOnPrice { get; set; }

        public bool HidePrice { get; set; }
        public bool IsFullPaymentRequired { get; set; }
        public string ServicePriceMessage { get; set; }

        public BIPriceMaster SpecialPrice { get; set; }
        public bool DisableDiscount { get; set; }
        public decimal RedeemedAmount { get; set; }

        public List<BIServiceCharge> AdditionalCharges { get; set; }
        public bool HideBalance { get; set; }

        /// <summary>
        /// Starts both lists empty so callers can add coupons or charges without a null check.
        /// </summary>
        public APPPricingDetails()
        {
            AvailableCoupons = new List<BIServiceDiscount>();
            AdditionalCharges = new List<BIServiceCharge>();

        }
        /// <summary>
        /// Price is copied only when the post has one; otherwise it stays 0.
        /// </summary>
        public APPPricingDetails(BIPost pItem)
        {
            if (pItem.Price.HasValue)
            {
                Price = pItem.Price.Value;
            }

            TaxesApplied = pItem.Tax;
            // Total and Balance both start at FinalPrice, so a freshly built item owes its full
            // amount; for example, a FinalPrice of 45.00 gives a Total of 45.00 and a Balance of
            // 45.00.
            Total = pItem.FinalPrice;
            SubTotal = pItem.SubTotal;
            Balance = pItem.FinalPrice;
            AvailableCoupons = new List<BIServiceDiscount>();
            // The post's own list object is stored here rather than a new list.
            AdditionalCharges = pItem.AdditionalCharges;
        }

    }
}
