/*
 * Keeps a saved payment card locally as a SQLite row keyed by CardId, built from the server's
 * BIUserPayment and converted back to it for sending. Equality and hashing use CardId only.
 */
using System;
using TelleLio.Models.Models;
using SQLite;
using SharedCore.Enums;

namespace SharedCore.Domain
{
    public class APPPaymentMethod
    {
        public APPPaymentMethod() { }

        /// <summary>
        /// IsDefault is not copied here, so it stays false until set separately.
        /// </summary>
        public APPPaymentMethod(BIUserPayment pItem, long pUserId)
        {
            CardId = pItem.CardId;
            UserId = pUserId;
            Last4 = pItem.Last4;
            ExpiryMonth = pItem.ExpiryMonth;
            ExpiryYear = pItem.ExpiryYear;
            Brand = pItem.Brand;
            Country = pItem.Country;
            // The server's Type field is the card's funding type; this class's own Type is a
            // ProcessPaymentType value, and a stored card is paid through Stripe.
            FundingType = pItem.Type;
            Type = (long)ProcessPaymentType.Stripe;
        }

        [PrimaryKey]
        public string CardId { get; set; }
        public long UserId { get; set; }
        public string Last4 { get; set; }
        public string Country { get; set; }
        public long ExpiryMonth { get; set; }
        public long ExpiryYear { get; set; }
        public bool IsDefault { get; set; }
        public string Brand { get; set; }
        public string FundingType { get; set; }
        public long Type { get; set; }
        #region Methods
        /// <summary>
        /// FundingType goes back into the server's Type field, while UserId and the processor Type
        /// are not carried over.
        /// </summary>
        public BIUserPayment ToBIUserPayment()
        {
            BIUserPayment pItem = new BIUserPayment();
            pItem.CardId = CardId;
            pItem.Brand = Brand;
            pItem.Type = FundingType;
            pItem.Country = Country;
            pItem.ExpiryMonth = ExpiryMonth;
            pItem.ExpiryYear = ExpiryYear;
            pItem.Last4 = Last4;
            pItem.IsDefault = IsDefault;
            return pItem;
        }
        #endregion
        /// <summary>
        /// CardId must be non-null before hashing or comparing, since both call methods on it.
        /// </summary>
        public override int GetHashCode()
        {
            return this.CardId.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            if (!(obj is APPPaymentMethod))
                return false;

            return CardId.Equals(((APPPaymentMethod)obj).CardId);
        }


    }
}
