/*
 * Derives an appointment's sub-status display flags from its reminder, cancellation, confirmation,
 * arrival and check-in fields and today's date. Up to two statuses are set: Status1 for
 * confirmation and Status2 for arrival or check-in. A check-in prompt and its button text are set
 * as well.
 */
using System;
using TelleLio.Models.Models;
using BookItCore.AppLocalization;
using SharedCore.Domain;
using SharedCore.Enums;
using TelleLio.Models.Enums;

namespace SharedCore.Helpers
{
    public static class SubstatusHelper
    {
        public static ApptSubStatusFlags GetSubStatusFlags(APPApptSubStatusDates pAppt)
        {
            var rvalue = new ApptSubStatusFlags();

            // Statuses are shown only after a reminder or on the appointment day. A client
            // cancellation with a timestamp then replaces every other status.
            if (pAppt.ReminderSent || (pAppt.AppointmentDate.Date == DateTime.Today.Date))
            {
                rvalue.ShouldShowStatus = true;
                if (pAppt.CancellationReceived && pAppt.CancellationReceivedOn.HasValue)
                {
                    rvalue.ClientCancelled = true;
                    rvalue.ClientCancelLabel = String.Format(Messages.substatus_apptCancelledByClientOn, pAppt.CancellationReceivedOn.Value.ToString("MMM dd, yyyy h:mm tt"));

                }
                else
                {
                    // An arrival or check-in without a confirmation, or a confirmation without its
                    // timestamp, leaves Status1 unset.
                    if (!pAppt.ConfirmationReceived && !pAppt.ArrivalReceived && !pAppt.CheckedIn)
                    {
                        rvalue.Status1 = new AppointmentSubtStatus(pAppt, AppointmentSubStatuses.NotConfirmed);
                    }
                    else if (pAppt.ConfirmationReceived && pAppt.ConfirmationReceivedOn.HasValue)
                    {
                        rvalue.Status1 = new AppointmentSubtStatus(pAppt, AppointmentSubStatuses.Confirmed);
                    }

                    // Check-in outranks arrival for Status2, and each one needs its timestamp.
                    if (pAppt.CheckedIn && pAppt.CheckedInOn.HasValue)
                    {
                        rvalue.Status2 = new AppointmentSubtStatus(pAppt, AppointmentSubStatuses.CheckedIn);
                    }
                    else if (pAppt.ArrivalReceived && pAppt.ArrivalReceivedOn.HasValue)
                    {
                        rvalue.Status2 = new AppointmentSubtStatus(pAppt, AppointmentSubStatuses.Arrived);
                        

                        if (pAppt.StatusId != AppointmentStatus.Complete && pAppt.StatusId != AppointmentStatus.Cancelled)
                        {
                            if (pAppt.AppointmentDate.Date == DateTime.Now.Date)
                            {
                                rvalue.PromptCheckIn = true;
                                rvalue.CheckInButtonText = Labels.substatus_checkIn;
                            }
                        }
                    }
                    else
                    {
                        if (pAppt.StatusId != AppointmentStatus.Complete && pAppt.StatusId != AppointmentStatus.Cancelled)
                        {
                            if (pAppt.AppointmentDate.Date == DateTime.Now.Date)
                            {
                                rvalue.PromptCheckIn = true;
                                // With neither arrival nor check-in recorded, the button asks the
                                // user to arrive and check in at once.
                                rvalue.CheckInButtonText = Labels.substatus_arriveAndCheckIn;
                            }
                        }
                    }
                }
            }

            // This runs after the block above and for every appointment. On the appointment day,
            // any appointment not checked in gets the prompt with the check-in text, replacing the
            // arrive-and-check-in text, whatever its status, reminder or cancellation.
            if (!pAppt.CheckedIn)
            {
                if (pAppt.AppointmentDate.Date == DateTime.Now.Date)
                {
                    rvalue.PromptCheckIn = true;
                    rvalue.CheckInButtonText = Labels.substatus_checkIn;
                }
            }

            return rvalue;
        }
    }
}
