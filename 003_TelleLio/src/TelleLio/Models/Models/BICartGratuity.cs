/*
 * Gratuity entry on a cart. It holds the amount, the payment type and an optional employee with
 * name, and can be linked to a cart item through a nullable reference id and type. AmountType and
 * AmountValue are stored alongside Amount.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BICartGratuity : BaseModel
    {
        public BICartGratuity()
        {

        }

        public Int64 CartId { get; set; }

        public Int64? EmployeeId { get; set; }

        public String FirstName { get; set; }

        public String LastName { get; set; }

        public Int64 PaymentTypeId { get; set; }

        public String PaymentType { get; set; }

        public decimal Amount { get; set; }

        public Int64? ItemReferenceId { get; set; }

        public Int64? ItemReferenceTypeId { get; set; }

        public String ItemReferenceType { get; set; }

        public String AmountType { get; set; }

        public decimal AmountValue { get; set; }
    }
}
