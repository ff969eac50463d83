/*
 * Extension methods for filling IList collections of BI cached appointment data. The user,
 * location and service variants keep one entry per key (Id, LocationId, ServiceId): AddUnique
 * appends only when no entry with that key is present, and their AddRange overloads filter the
 * input and then go through AddUnique, so the first item seen for a key wins. The appointment,
 * consultation and availability-block overloads append everything, duplicates included. Because
 * instance methods take precedence over extensions, a receiver typed as List<T> calls
 * List<T>.AddRange instead, with no key checks. Each key check is a linear scan of the list.
 */
using TelleLio.Models.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace TelleLio.Models.Helpers
{
    public static class BIPayloadReturnHelpers
    {


        public static void AddUnique(this IList<BICachedAppointmentUser> self, BICachedAppointmentUser obj)
        {

            if (!self.Any(a => a.Id == obj.Id))
            {
                self.Add(obj);
            }

        }
        public static void AddUnique(this IList<BICachedAppointmentLocation> self, BICachedAppointmentLocation obj)
        {

            if (!self.Any(a => a.LocationId == obj.LocationId))
            {
                self.Add(obj);
            }

        }
        public static void AddUnique(this IList<BICachedAppointmentService> self, BICachedAppointmentService obj)
        {

            if (!self.Any(a => a.ServiceId == obj.ServiceId))
            {
                self.Add(obj);
            }

        }
        public static void AddRange(this IList<BICachedAppointment> self, IEnumerable<BICachedAppointment> obj)
        {
            foreach (BICachedAppointment itm in obj)
            {
                self.Add(itm);
            }

        }
        public static void AddRange(this IList<BICachedAppointmentUser> self, IEnumerable<BICachedAppointmentUser> obj)
        {
            // The Where filter runs lazily against the growing list, so duplicates inside obj are
            // dropped too: of two items with Id 7, only the first is added.
            foreach (BICachedAppointmentUser itm in obj.Where(w => !self.Any(a => a.Id == w.Id)))
            {
                self.AddUnique(itm);
            }

        }
        public static void AddRange(this IList<BICachedAppointmentUser> self, IEnumerable<IEnumerable<BICachedAppointmentUser>> obj)
        {
            foreach (BICachedAppointmentUser itm in obj.SelectMany(s => s).Where(w => !self.Any(a => a.Id == w.Id)))
            {
                self.AddUnique(itm);
            }

        }
        public static void AddRange(this IList<BICachedAppointmentLocation> self, IEnumerable<BICachedAppointmentLocation> obj)
        {
            // Items with a null LocationId are skipped here, though AddUnique called on its own
            // accepts one.
            foreach (BICachedAppointmentLocation itm in obj.Where(w => w.LocationId != null && !self.Any(a => a.LocationId == w.LocationId)))
            {
                self.AddUnique(itm);
            }

        }
        public static void AddRange(this IList<BICachedAppointmentService> self, IEnumerable<BICachedAppointmentService> obj)
        {
            foreach (BICachedAppointmentService itm in obj.Where(w => !self.Any(a => a.ServiceId == w.ServiceId)))
            {
                self.AddUnique(itm);
            }

        }
        public static void AddRange(this IList<BICachedAppointmentService> self, IEnumerable<IEnumerable<BICachedAppointmentService>> obj)
        {
            // Each inner sequence goes through the flat overload, so keys stay unique across all
            // of them.
            foreach (IEnumerable<BICachedAppointmentService> itm in obj)
            {
                self.AddRange(itm);
            }

        }
        public static void AddRange(this IList<BICachedAppointmentConsultation> self, IEnumerable<BICachedAppointmentConsultation> obj)
        {
            foreach (BICachedAppointmentConsultation itm in obj)
            {
                self.Add(itm);
            }

        }
        public static void AddRange(this IList<BIAvailabilityBlock> self, IList<BIAvailabilityBlock> obj)
        {
            foreach (BIAvailabilityBlock itm in obj)
            {
                self.Add(itm);
            }

        }

    }
}
