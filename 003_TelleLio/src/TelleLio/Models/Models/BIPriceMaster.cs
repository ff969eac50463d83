/*
 * Price rule model with optional day, time, date and quantity ranges, plus a collection that
 * groups rules into variable, time, quantity and promotion lists alongside a currency symbol.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIPriceMaster
    {
        public long PriceID { get; set; }

        public string DaysOfWeek { get; set; }

        public long PriceType { get; set; }

        public decimal? PriceAmount { get; set; }

        public bool AllowDiscount { get; set; }

        public string TimeFrom { get; set; }

        public string TimeTo { get; set; }

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        /// <summary>
        /// QuantityFrom and QuantityTo are nullable, so either end of the quantity range can be
        /// absent.
        /// </summary>
        public int? QuantityFrom { get; set; }

        public int? QuantityTo { get; set; }

        public string ObjectName { get; set; }

        public string PriceDescription { get; set; }

        /// <summary>
        /// Returns a new instance built from pItem's amount, type, range and discount values, so
        /// later property edits on either object leave the other unchanged. A null pItem throws
        /// NullReferenceException.
        /// </summary>
        public static BIPriceMaster DeepCopy(BIPriceMaster pItem)
        {
            BIPriceMaster retVar = new()
            {
                AllowDiscount = pItem.AllowDiscount,
                DateFrom = pItem.DateFrom,
                DateTo = pItem.DateTo,
                DaysOfWeek = "",
                PriceAmount = pItem.PriceAmount,
                PriceID = pItem.PriceID,
                PriceType = pItem.PriceType,
                QuantityFrom = pItem.QuantityFrom,
                QuantityTo = pItem.QuantityTo,
                TimeFrom = pItem.TimeFrom,
                TimeTo = pItem.TimeTo
            };
            return retVar;
        }
    }

    /// <summary>
    /// No constructor fills these lists, so each is null until assigned.
    /// </summary>
    public class BIPriceMasterCollection
    {
        public string CurrencySymbol { get; set; }

        public List<BIPriceMaster> VariablePrices { get; set; }
        public List<BIPriceMaster> TimeBasedPrices { get; set; }
        public List<BIPriceMaster> QuantityBasedPrices { get; set; }
        public List<BIPriceMaster> PromotionBasedPrices { get; set; }
    }
}
