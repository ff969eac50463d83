using System.Collections.Generic;
using System.Linq;

namespace SharedCore.Domain
{
    /// <summary>
    /// What the customer chose for one booked appointment's customised items, sent with the payment.
    /// </summary>
    public class CustomizedItemDisplay
    {
        public long AppointmentId { get; set; }
        public string ServiceName { get; set; }
        public List<string> Values { get; set; }

        public static CustomizedItemDisplay CreateFromAppointmentItem(APPAppointmentItem pItem)
        {
            return new CustomizedItemDisplay
            {
                AppointmentId = pItem.AppointmentId,
                ServiceName = pItem.ServiceName,
                Values = pItem.CustomizedItems?.Where(x => x.CustomizedItemValue != null).Select(x => x.CustomizedItemValue).ToList() ?? new List<string>()
            };
        }
    }
}
