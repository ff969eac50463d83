using Android.Text;
using Java.Lang;
using String = Java.Lang.String;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TelleLio.AndroidNS.InputFilters
{
  /// <summary>
  /// Rejects any edit that would leave the text as more than the allowed digits before and after
  /// the decimal point.
  /// </summary>
  public class DecimalInputFilter : Java.Lang.Object, IInputFilter
  {
    string regex = @"^[0-9]\d{0,2}(?:\.\d{0,2})?$";

    public DecimalInputFilter(int digitsBeforeZero, int digitsAfterZero)
    {
      //Default should be '^[0-9]\d{0,2}(?:\.\d{0,2})?$'
      regex = @"^[0-9]\d{0," + (digitsBeforeZero - 1) + @"}(?:\.\d{0," + digitsAfterZero + @"})?$";
    }

    public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
    {

      var destList = dest.ToList();
      // Builds the text as it would look after inserting the new input; the replaced range
      // dstart..dend is removed first.
      destList.RemoveRange(dstart, dend - dstart);
      destList.InsertRange(dstart, source.ToList());

      string destString = string.Join("", destList);

      if (Regex.IsMatch(destString, regex) || destString.Equals(""))
      {
        // Returning the source unchanged accepts it; an empty string rejects the whole input.
        return new String(source.ToString());
      }
      else
      {
        return new String(string.Empty);
      }

    }

  }
}
