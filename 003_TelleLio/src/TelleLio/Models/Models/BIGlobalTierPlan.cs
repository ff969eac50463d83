/*
 * Holds four strings with no logic: a group tier code, a currency, a main code and an additional
 * code.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BIGlobalTierPlan
    {
        #region Properties

        public String GroupTierCode { get; set; }
        public String Currency { get; set; }
        public String MainCode { get; set; }
        public String AdditionalCode { get; set; }


        #endregion Properties

        #region Constructors

        #endregion Constructors
    }
}
