/*
 * Pairs a purchased user package with the ids of classes it can redeem.
 */
using SharedCore.Domain;
using System.Collections.Generic;

namespace TelleLio.AndroidNS.Delegates
{
    public class SelectRedeemableClassDelegate
    {
        public List<long> RedeemableClassIds { get; set; }
        public APPUserPackages PurchasedPackage { get; set; }
    }
}
