/*
 * Two plain data holders: a receipt line with amounts, taxes, staff, client and service fields,
 * and the gratuity rows attached to it. Neither has behaviour beyond the receipt starting with an
 * empty Tips list.
 */
namespace TelleLio.Models.Models
{
    using System;
    using System.Collections.Generic;

    public class BIAppointmentIntReceipt
    {
        public BIAppointmentIntReceipt() { Tips = new List<BIAppointmentIntReceiptGratuity>(); }

        public long ID { get; set; }
        public string RECEIPT { get; set; }
        public DateTime DATE_IBSF { get; set; }
        public string KIND { get; set; }
        public long QUANTITY { get; set; }
        public decimal AMOUNT { get; set; }
        public decimal HST { get; set; }
        public decimal PST { get; set; }
        public string COMSTAFF1 { get; set; }
        public string COMSTAFF2 { get; set; }
        public string CLIENT { get; set; }
        public string CLIENTID { get; set; }
        public string STAFF { get; set; }
        public string STAFF1ID { get; set; }
        public string STAFF2 { get; set; }
        public string STAFF2ID { get; set; }
        public string DESCRIPTION { get; set; }
        public string SERVICEID { get; set; }
        public string SERVICECODE { get; set; }
        /// <summary>
        /// CustomerId, EmployeeId and ServiceId are long ids kept beside the string CLIENTID,
        /// STAFF1ID and SERVICEID fields above; nothing in this class keeps the two kinds in step.
        /// </summary>
        public long CustomerId { get; set; }
        public long EmployeeId { get; set; }
        public long ServiceId { get; set; }
        public List<BIAppointmentIntReceiptGratuity> Tips { get; set; }
    }



    /// <summary>
    /// Gratuity row with its own STAFFID, CLIENTID, RECEIPT and date fields; it holds no reference
    /// back to the receipt whose Tips list contains it.
    /// </summary>
    public class BIAppointmentIntReceiptGratuity
    {

        public long ID { get; set; }
        public string STAFFID { get; set; }
        public string CLIENTID { get; set; }
        public string RECEIPT { get; set; }
        public DateTime DATE_IBSF { get; set; }
        public decimal AMOUNT { get; set; }

        public BIAppointmentIntReceiptGratuity()
        {

        }
    }
}
