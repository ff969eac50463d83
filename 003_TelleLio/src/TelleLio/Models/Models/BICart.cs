/*
 * Cart model holding the customer, its items, gratuities, gift card, several payment lists, tax
 * data, lock state and quote links. The constructor starts every list and the gift card non-null,
 * so readers such as AllPayments can walk them at once. AllPayments merges the three payment
 * sources into one date-ordered list. LockedBy and StaffLockedBy are computed name strings built
 * from their first and last name fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelleLio.Models.Models
{
    public class BICart : BasePricedModel
    {
        public BICart()
        {
            Items = new List<BICartItem>();
            Gratuities = new List<BICartGratuity>();
            ExtPayments = new List<BICartExtPayment>();
            GiftCard = new BICartGiftCard();
            Payments = new List<BICartTransaction>();
            CartItemQuantityErrors = new List<string>();
            TaxableItems = new List<BITaxableItem>();
            TaxRateTotals = new List<BITaxRate>();
            AppointmentPayments = new List<BITransactionHistory>();
        }

        public long CartId { get; set; }
        public Guid? CartGuid { get; set; }
        public long CompanyId { get; set; }
        public long CustomerId { get; set; }
        public string CustomerPayRef { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public long StatusId { get; set; }
        public string Status { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
        public DateTime? ClosedOn { get; set; }
        public string DiscountType { get; set; }
        public decimal? DiscountAmount { get; set; }
        public List<BICartItem> Items { get; set; }
        public List<BICartGratuity> Gratuities { get; set; }
        public BICartGiftCard GiftCard { get; set; }
        public List<BICartExtPayment> ExtPayments { get; set; }
        public List<BICartTransaction> Payments { get; set; }
        public List<BITransactionHistory> AppointmentPayments { get; set; }
        public string Currency { get; set; }
        public string CurrencySymbol { get; set; }
        
        public bool ReadyForCheckout { get; set; }
        public bool Locked { get; set; }
        public DateTime? LockedOn { get; set; }
        /// <summary>
        /// The getter joins the two name fields with a space and the setter discards its value, so
        /// assigning or deserializing LockedBy has no effect; names A and B give "A B", and two
        /// nulls give a single space.
        /// </summary>
        public string LockedBy { get { return string.Format("{0} {1}", LockedByFirstName, LockedByLastName); } set { } }
        public string LockedByFirstName { get; set; }
        public string LockedByLastName { get; set; }
        public string OrderId { get; set; }
        public long NumberOpenApptsBeforeEarliest { get; set; }
        public DateTime? EarliestCartAppointmentDate { get; set; }
        public bool StaffLocked { get; set; }
        public DateTime? StaffLockedOn { get; set; }
        /// <summary>
        /// Built the same way as LockedBy, from the staff lock name fields, with an ignored setter.
        /// </summary>
        public string StaffLockedBy { get { return string.Format("{0} {1}", StaffLockedByFirstName, StaffLockedByLastName); } set { } }
        public string StaffLockedByFirstName { get; set; }
        public string StaffLockedByLastName { get; set; }
        public List<string> CartItemQuantityErrors { get; set; }
        public bool IsTaxExempt { get; set; }
        public int NumberOfItems { get; set; }

        public long CheckoutLocationId { get; set; }
        public bool DisableCheckoutLocationSelection { get; set; }
        public List<BITaxableItem> TaxableItems { get; set; }
        public List<BITaxRate> TaxRateTotals { get; set; }
        public bool AllowCartTaxExemption { get; set; }
        public bool AllowItemizedTaxExemption { get; set; }
        public bool HasGuestBookings { get; set; }
        public long? QuoteId { get; set; }
        public string QuoteGuid { get; set; }
        public DateTime? QuoteExpiryDate { get; set; }
        public int CartType { get; set; }

        /// <summary>
        /// Builds a new list on each read: appointment payments are copied with AmountPaid as
        /// Amount, external payments with their Amount, and cart Payments are added as the same
        /// objects. OrderBy is stable, so ties on TransactionDate keep that source order; an
        /// external payment on day 1, an appointment payment on day 2 and a cart payment on day 1
        /// come out as external, cart, appointment. A null AppointmentPayments, ExtPayments or
        /// Payments makes the read throw.
        /// </summary>
        public List<BICartTransaction> AllPayments 
        { 
            get 
            {
                var lAllPayments = new List<BICartTransaction>();
                foreach(var item in AppointmentPayments)
                {
                    lAllPayments.Add(new BICartTransaction { TransactionDescription = item.TransactionDescription, TransactionDate = item.TransactionDate, Amount = item.AmountPaid });
                }
                foreach (var item in ExtPayments)
                {
                    lAllPayments.Add(new BICartTransaction { TransactionDescription = item.TransactionDescription, TransactionDate = item.TransactionDate, Amount = item.Amount });
                }
                lAllPayments.AddRange(Payments);
                return lAllPayments.OrderBy(r => r.TransactionDate).ToList();

            } 
        }
    }
}
