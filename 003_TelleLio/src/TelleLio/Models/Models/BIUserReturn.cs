/*
 * Wraps a service result holding a list of users and a separate count, which is not derived from
 * the list.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

    public class BIUserReturn : GenericSvcReturn<BIUserReturn>
    {
        public BIUserReturn()
        {
            Users = new List<BIUser>();
        }

        /// <summary>
        /// Set independently of Users, so it can hold a total larger than the users returned.
        /// </summary>
        public Int64 UsersCount { get; set; }
        public List<BIUser> Users { get; set; }

        public static new BIUserReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return FromCoreReturn<BIUserReturn>(pRet, pLang);
        }
    }
}
