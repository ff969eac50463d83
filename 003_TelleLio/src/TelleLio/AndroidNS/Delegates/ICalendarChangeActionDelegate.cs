/*
 * Callback contract for calendar navigation: previous, next and a selected date.
 */
using System;

namespace TelleLio.AndroidNS.Delegates
{
    public interface ICalendarChangeActionDelegate
    {
        void TappedPrevious();
        void TappedNext();
        void SelectedDate(DateTime pDate);
    }
}
