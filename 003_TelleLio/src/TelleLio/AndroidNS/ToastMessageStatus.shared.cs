/*
 * Toast message kinds; values are implicit, from Warning as 0 to Default as 4.
 */
namespace TelleLio.AndroidNS
{
    public enum ToastMessageStatus
    {
        Warning, Success, Error, Info, Default
    }
}
