/*
 * Callback reporting a new number for the object identified by its reference id.
 */
namespace TelleLio.AndroidNS
{
    public interface INumberSpinnerChangeDelegate
    {
        void NumberChanged(long pObjRefId, long pNumber);
    }
}
