/*
 * Callback raised to add or remove an add-on, as chosen by pAdd.
 */
using TelleLio.Models.Models;

namespace SharedCore.Interfaces;

public interface IAddRemoveAddOnDelegate
{
    void AddRemoveAddOn(BIAddOn pItem, bool pAdd);
}
