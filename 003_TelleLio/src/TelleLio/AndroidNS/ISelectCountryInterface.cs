/*
 * Callback contract that receives the selected country item.
 */
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS
{
    public interface ISelectCountryInterface
    {
        void SelectItem(BICountry pItem);
    }
}
