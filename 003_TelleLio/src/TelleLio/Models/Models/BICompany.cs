/*
 * Describes a company with its address, locations, payment settings, products and a list of keyed
 * parameters. HasProduct answers whether an active product with a given code exists, and the
 * parameter methods each take the first parameter with a fixed ParameterTypes id and read it
 * through GetBool or GetLong. Parameter values are strings, so every flag is "1" for on and
 * anything else for off, and the theme is parsed as a number. The constructor creates every list
 * plus the address and payment objects.
 */
namespace TelleLio.Models.Models
{
using TelleLio.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

    public class BICompany : BaseModel
    {
        /// <summary>
        /// Builds empty lists and child objects so the parameter lookups and HasProduct can
        /// enumerate them without null checks right after construction.
        /// </summary>
        public BICompany()
        {
            this.Parameters = new List<BICompanyParam>();
            this.Address = new BIAddress();
            this.Locations = new List<BICompanyLocation>();
            this.Payment = new BICompanyPay();
            this.AppLinks = new List<BICompanyAppLink>();
            this.CompanyProducts = new List<BIGlobalTierPrice>();
            this.SocialMedia = new List<BICompanySocialMedia>();
        }

        public long CompanyId { get; set; }
        public string CompanyName { get; set; }
        public BIAddress Address { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Currency { get; set; }
        public decimal TaxPercent { get; set; }
        public string Industry { get; set; }
        public byte[] Logo { get; set; }
        public string LogoBase64 { get; set; }
        public List<BICompanyParam> Parameters { get; set; }
        public List<BICompanyLocation> Locations { get; set; }

        public bool HasMultipleLocations { get; set; }
        public bool HasMultipleStaff { get; set; }
        public bool HasClasses { get; set; }
        public bool HasServices { get; set; }
        public bool AllowGuestBooking { get; set; }
        public long MultiQuoteLimit { get; set; }
        public BICompanyPay Payment { get; set; }
        public List<BICompanyAppLink> AppLinks { get; set; }
        public List<BIGlobalTierPrice> CompanyProducts { get; set; }
        public long MaxBookingLeadTime { get; set; }
        public bool StickyBooking { get; set; }
        public bool HasTerminal { get; set; }
        public List<BICompanySocialMedia> SocialMedia { get; set; }

        /// <summary>
        /// Returns false when CompanyProducts is null, since 0 &gt; 0 is always false. Otherwise it
        /// counts products that are Active and whose AppCode matches pProduct, ignoring case under
        /// the current culture. With pCheckHasValue set, a product also needs Quantity above zero.
        /// For example, an active "SMS" product with Quantity 0 gives true for HasProduct("sms")
        /// but false for HasProduct("sms", true).
        /// </summary>
        public Boolean HasProduct(String pProduct, Boolean pCheckHasValue = false)
        {
            return CompanyProducts == null ?
               0 > 0 : CompanyProducts
               .Where(r => r.Active && r.AppCode.Equals(pProduct, StringComparison.CurrentCultureIgnoreCase) &&
                  (!pCheckHasValue || r.Quantity > 0)).Count() > 0;
        }
        #region Parameters

        /// <summary>
        /// A missing ShowPhotos parameter gives false through GetBool; the other Show methods and
        /// AllowWidget follow the same pattern with their own ids.
        /// </summary>
        public Boolean ShowPhotos()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.ShowPhotos).FirstOrDefault();
            return GetBool(xTemp);
        }

        public Boolean ShowVideos()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.ShowVideos).FirstOrDefault();
            return GetBool(xTemp);
        }

        public Boolean ShowLoyalty()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.ShowLoyalty).FirstOrDefault();
            return GetBool(xTemp);
        }

        public Boolean ShowShop()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.ShowShop).FirstOrDefault();
            return GetBool(xTemp);
        }

        public Boolean ShowBlog()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.ShowBlog).FirstOrDefault();
            return GetBool(xTemp);
        }

        public Boolean ShowPromo()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.ShowPromo).FirstOrDefault();
            return GetBool(xTemp);
        }

        public Boolean ShowClasses()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.ShowClasses).FirstOrDefault();
            return GetBool(xTemp);
        }

        /// <summary>
        /// Unlike the other flags, a missing parameter means booking is allowed; once present, only
        /// the value "1" allows it.
        /// </summary>
        public Boolean AllowBooking()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.AllowBooking).FirstOrDefault();
            return (xTemp == null ? true : GetBool(xTemp));
        }

        public Boolean AllowWidget()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.AllowWidget).FirstOrDefault();
            return GetBool(xTemp);
        }

        /// <summary>
        /// Returns -1 when no Theme parameter exists. A present but non-numeric value gives 0,
        /// because TryParse sets its out value to 0 when it fails.
        /// </summary>
        public Int64 GetTheme()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.Theme).FirstOrDefault();
            return (GetLong(xTemp));
        }

        public Boolean ShowChat()
        {
            BICompanyParam xTemp = this.Parameters.Where(r => r.ParameterId == ParameterTypes.ShowAppChat).FirstOrDefault();
            return GetBool(xTemp);
        }

        #endregion
        #region Helper Methods

        /// <summary>
        /// Only the exact string "1" counts as true, so "true", " 1" or "01" read as false.
        /// pDefaultIfNull is returned only when the parameter itself is null; no caller here passes
        /// it.
        /// </summary>
        private Boolean GetBool(BICompanyParam pValue, Boolean pDefaultIfNull = false)
        {
            var xRet = pDefaultIfNull;
            if (pValue != null)
            {
                try
                {
                    xRet = pValue.ParameterValue == "1" ? true : false;
                }
                catch (Exception)
                {
                }
            }
            return xRet;
        }

        /// <summary>
        /// Starts from -1 as the not-found marker, but TryParse overwrites it with 0 on a failed
        /// parse; for example, "abc" gives 0 and "12" gives 12.
        /// </summary>
        private Int64 GetLong(BICompanyParam pValue)
        {
            Int64 xRet = -1;
            if (pValue != null)
            {
                try
                {
                    Int64.TryParse(pValue.ParameterValue, out xRet);
                }
                catch (Exception)
                {
                }
            }
            return xRet;
        }

        #endregion
    }
}
