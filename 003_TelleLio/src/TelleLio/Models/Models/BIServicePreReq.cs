/*
 * Prerequisite timing and penalty settings for a service. DaysSince and PenaltyMaxDays are
 * required numbers. The week and month variants are nullable and stay null when not used.
 */
namespace TelleLio.Models.Models
{
    public class BIServicePreReq : BaseModel
    {
        public BIServicePreReq() { }

        public long DaysSince { get; set; }
        public decimal PenaltyPrice { get; set; }
        public long PenaltyMaxDays { get; set; }
        public string PenaltyMessage { get; set; }
        public string PenaltyMaxDaysMessage { get; set; }

        public long? WeeksSince { get; set; }
        public long? MonthsSince { get; set; }
        public long? PenaltyMaxWeeks { get; set; }
        public long? PenaltyMaxMonths { get; set; }
    }
}
