/*
 * Kinds of masked text field, Currency or Custom, where Currency is 0 and the default.
 */
using Android.Content;
using Android.SE.Omapi;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

namespace TelleLio.AndroidNS.Listeners
{
    public enum MaskedTextFieldTypes
    {
        Currency,
        Custom
    }
}
