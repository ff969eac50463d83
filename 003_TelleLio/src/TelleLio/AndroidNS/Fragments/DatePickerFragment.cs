/*
 * Wraps Android's DatePickerDialog in a dialog fragment that opens on today's date and reports
 * either the chosen date or a cancel through callbacks supplied to NewInstance.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Java.Lang;
using System;

namespace TelleLio.AndroidNS.fragments
{
    public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public static readonly string TAG = typeof(DatePickerFragment).Name.ToUpper();

        /// <summary>
        /// Both handlers start as empty delegates, so an instance made with the parameterless
        /// constructor can be set or cancelled without a null check.
        /// </summary>
        Action<DateTime> _dateSelectedHandler = delegate { };
        Action _cancelHandler = delegate { };

        public DatePickerFragment()
        {
        }

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected, Action onCancel)
        {
            return new DatePickerFragment { _dateSelectedHandler = onDateSelected, _cancelHandler = onCancel };
        }




        /// <summary>
        /// Android numbers months from 0, so today's month is reduced by one before it is passed
        /// in, e.g. March (3) is passed as 2.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {

            // Use the current date as the default date in the dialog
            DateTime date = DateTime.Now;

            // Create a new instance of DatePickerDialog and return it
            var dp = new DatePickerDialog(Activity, this, date.Year, date.Month-1, date.Day);

            return dp;
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // The month of the year that was selected. 
            var month = monthOfYear + 1;

            // monthOfYear is 0-based, so one is added back before the DateTime is built, e.g. 2
            // becomes March.
            System.DateTime selectedDate = new System.DateTime(year, month, dayOfMonth);
            System.Console.WriteLine(DatePickerFragment.TAG, selectedDate.ToLongDateString());
            _dateSelectedHandler(selectedDate);
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            _cancelHandler();
        }
    }
}
