/*
 * Wraps a service result about a company, with its theme, clients, staff and product tier, all
 * created empty by the constructor.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

    public class BICompanyReturn : GenericSvcReturn<BICompanyReturn>
    {
        public BICompanyReturn()
        {
            this.Company = new BICompany();
            this.Clients = new List<BIUser>();
            this.Staff = new List<BIEmployee>();
            this.Theme = new BITheme();
            this.CompanyTier = new BIGlobalProductGroupTier();
        }

        public BICompany Company { get; set; }
        public BITheme Theme { get; set; }
        public List<BIUser> Clients { get; set; }
        public List<BIEmployee> Staff { get; set; }
        public BIGlobalProductGroupTier CompanyTier { get; set; }

        /// <summary>
        /// Delegates to the generic FromCoreReturn with this class as the type, turning a
        /// CoreReturn and language code into a BICompanyReturn.
        /// </summary>
        public static new BICompanyReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return FromCoreReturn<BICompanyReturn>(pRet, pLang);
        }
    }
}
