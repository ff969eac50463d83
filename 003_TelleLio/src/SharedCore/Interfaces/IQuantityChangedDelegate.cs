/*
 * Callback that reports a new quantity for an add-on.
 */
using TelleLio.Models.Models;

namespace SharedCore.Interfaces;

public interface IQuantityChangedDelegate
{
    void ChangedQuantity(BIAddOn pItem, long pQty);
}
