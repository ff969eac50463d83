using System;
using System.Collections.Generic;
using System.Linq;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Groups the tax rates that apply to one cart item or appointment add-on.
    /// </summary>
    public class BITaxableItem : BaseModel
    {
        public BITaxableItem()
        {
            TaxRates = new List<BITaxRate>();
        }

        #region Properties

        public String Description { get; set; }

        public List<BITaxRate> TaxRates { get; set; }

        /// <summary>
        /// Sums only rates that are not exempted. TaxExempted defaults to true, so a rate counts
        /// once it is set to false, or to null (no exemption). Example: amounts 2.00 and 0.50
        /// with the second exempted give 2.00.
        /// </summary>
        public decimal TotalTax
        {
            get
            {
                return TaxRates.Where(r => r.TaxExempted != true).Select(r => r.TaxAmount).Sum();
            }
        }

        public long? CartItemId { get; set; }

        /// <summary>
        /// Set instead of CartItemId when IsCartItemApptAddOn is true.
        /// </summary>
        public long? CartItemApptAddOnId { get; set; }

        public bool IsCartItemApptAddOn { get; set; }

        public bool AllowTaxExemption { get; set; }

        #endregion

    }
}
