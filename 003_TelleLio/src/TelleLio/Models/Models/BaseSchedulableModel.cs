using TelleLio.Models.Enums;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Base of the models that take a place in the schedule. What the customer may do follows
    /// StatusId (AppointmentStatus codes): an open booking (requested, booked or awaiting either
    /// side) can be cancelled, one awaiting the client's approval of edits can be approved, and the
    /// others that are open can be rescheduled. Cancelled and complete allow nothing.
    /// </summary>
    public class BaseSchedulableModel : BaseModel
    {
        public long StatusId { get; set; }
        public long ContainerId { get; set; }
        public bool AutomaticBank { get; set; }

        public bool CanCancel
        {
            get { return StatusId >= AppointmentStatus.Requested && StatusId <= AppointmentStatus.InProgress_E; }
        }

        public bool CanApprove
        {
            get { return StatusId == AppointmentStatus.InProgress_C; }
        }

        public bool CanReschedule
        {
            get { return CanCancel && !CanApprove; }
        }
    }
}
