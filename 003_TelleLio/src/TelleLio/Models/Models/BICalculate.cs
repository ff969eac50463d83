/*
 * Holds one pricing line per product: tier quantity, included amount, unit price, total and an
 * optional maximum.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BICalculate
    {
        #region Properties

        public String AppCode { get; set; }
        public String ProductName { get; set; }
        public Int64 TierQuantity { get; set; }
        public Int64 Included { get; set; } = 0;
        public Decimal AmountPerUnit { get; set; } = 0;
        public Decimal Total { get; set; } = 0;
        /// <summary>
        /// Maximum is nullable, so an unset value is kept apart from zero.
        /// </summary>
        public Int64? Maximum { get; set; }

        #endregion Properties

        #region Constructors

        #endregion Constructors
    }
}
