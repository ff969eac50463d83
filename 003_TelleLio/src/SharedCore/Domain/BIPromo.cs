/*
 * Builds a promo post in one of three ways: from a title, description and URL plus a fixed
 * built-in PromoImage value; from those three plus a base64 string the caller supplies; or from a
 * BIPost. The BIPost path copies content, lock and pricing values the same way the other post
 * types do. It also turns the post's discount fields into a short display summary.
 * PromoDiscountSummary starts empty and stays empty unless both the discount amount and its
 * dollar-or-percent flag are present.
 */
using TelleLio.Models.Models;
using System;

namespace SharedCore.Domain
{
    public class BIPromo : BIBasePost
    {
        public string PromoTitle { get; set; }
        public string PromoDescription { get; set; }
        public string PromoImage { get; set; } // base64 string B64
        public string PromoURL { get; set; }
        public string PromoDiscountSummary { get; set; }
        public DateTime? ExpirationDate { get; set; }

        public BIPromo() : base() { }

        public BIPromo(
            string pt,
            string pd,
            string pu
        )
        {
            PromoTitle = pt;
            PromoDescription = pd;
            PromoURL = pu;
            // Every promo built with this constructor gets the same embedded base64 value; the
            // four-argument form lets the caller supply its own.
            PromoImage = "R0lGODlhPQBEAPeoAJosM//AwO/AwHVYZ/z595kzAP/s7P+goOXMv8+fhw/v739/f+8PD98fH/8mJl+fn/9ZWb8/PzWlwv///6wWGbImAPgTEMImIN9gUFCEm/gDALULDN8PAD6atYdCTX9gUNKlj8wZAKUsAOzZz+UMAOsJAP/Z2ccMDA8PD/95eX5NWvsJCOVNQPtfX/8zM8+QePLl38MGBr8JCP+zs9myn/8GBqwpAP/GxgwJCPny78lzYLgjAJ8vAP9fX/+MjMUcAN8zM/9wcM8ZGcATEL+QePdZWf/29uc/P9cmJu9MTDImIN+/r7+/vz8/P8VNQGNugV8AAF9fX8swMNgTAFlDOICAgPNSUnNWSMQ5MBAQEJE3QPIGAM9AQMqGcG9vb6MhJsEdGM8vLx8fH98AANIWAMuQeL8fABkTEPPQ0OM5OSYdGFl5jo+Pj/+pqcsTE78wMFNGQLYmID4dGPvd3UBAQJmTkP+8vH9QUK+vr8ZWSHpzcJMmILdwcLOGcHRQUHxwcK9PT9DQ0O/v70w5MLypoG8wKOuwsP/g4P/Q0IcwKEswKMl8aJ9fX2xjdOtGRs/Pz+Dg4GImIP8gIH0sKEAwKKmTiKZ8aB/f39Wsl+LFt8dgUE9PT5x5aHBwcP+AgP+WltdgYMyZfyywz78AAAAAAAD///8AAP9mZv///wAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACH5BAEAAKgALAAAAAA9AEQAAAj/AFEJHEiwoMGDCBMqXMiwocAbBww4nEhxoYkUpzJGrMixogkfGUNqlNixJEIDB0SqHGmyJSojM1bKZOmyop0gM3Oe2liTISKMOoPy7GnwY9CjIYcSRYm0aVKSLmE6nfq05QycVLPuhDrxBlCtYJUqNAq2bNWEBj6ZXRuyxZyDRtqwnXvkhACDV+euTeJm1Ki7A73qNWtFiF+/gA95Gly2CJLDhwEHMOUAAuOpLYDEgBxZ4GRTlC1fDnpkM+fOqD6DDj1aZpITp0dtGCDhr+fVuCu3zlg49ijaokTZTo27uG7Gjn2P+hI8+PDPERoUB318bWbfAJ5sUNFcuGRTYUqV/3ogfXp1rWlMc6awJjiAAd2fm4ogXjz56aypOoIde4OE5u/F9x199dlXnnGiHZWEYbGpsAEA3QXYnHwEFliKAgswgJ8LPeiUXGwedCAKABACCN+EA1pYIIYaFlcDhytd51sGAJbo3onOpajiihlO92KHGaUXGwWjUBChjSPiWJuOO/LYIm4v1tXfE6J4gCSJEZ7YgRYUNrkji9P55sF/ogxw5ZkSqIDaZBV6aSGYq/lGZplndkckZ98xoICbTcIJGQAZcNmdmUc210hs35nCyJ58fgmIKX5RQGOZowxaZwYA+JaoKQwswGijBV4C6SiTUmpphMspJx9unX4KaimjDv9aaXOEBteBqmuuxgEHoLX6Kqx+yXqqBANsgCtit4FWQAEkrNbpq7HSOmtwag5w57GrmlJBASEU18ADjUYb3ADTinIttsgSB1oJFfA63bduimuqKB1keqwUhoCSK374wbujvOSu4QG6UvxBRydcpKsav++Ca6G8A6Pr1x2kVMyHwsVxUALDq/krnrhPSOzXG1lUTIoffqGR7Goi2MAxbv6O2kEG56I7CSlRsEFKFVyovDJoIRTg7sugNRDGqCJzJgcKE0ywc0ELm6KBCCJo8DIPFeCWNGcyqNFE06ToAfV0HBRgxsvLThHn1oddQMrXj5DyAQgjEHSAJMWZwS3HPxT/QMbabI/iBCliMLEJKX2EEkomBAUCxRi42VDADxyTYDVogV+wSChqmKxEKCDAYFDFj4OmwbY7bDGdBhtrnTQYOigeChUmc1K3QTnAUfEgGFgAWt88hKA6aCRIXhxnQ1yg3BCayK44EWdkUQcBByEQChFXfCB776aQsG0BIlQgQgE8qO26X1h8cEUep8ngRBnOy74E9QgRgEAC8SvOfQkh7FDBDmS43PmGoIiKUUEGkMEC/PJHgxw0xH74yx/3XnaYRJgMB8obxQW6kL9QYEJ0FIFgByfIL7/IQAlvQwEpnAC7DtLNJCKUoO/w45c44GwCXiAFB/OXAATQryUxdN4LfFiwgjCNYg+kYMIEFkCKDs6PKAIJouyGWMS1FSKJOMRB/BoIxYJIUXFUxNwoIkEKPAgCBZSQHQ1A2EWDfDEUVLyADj5AChSIQW6gu10bE/JG2VnCZGfo4R4d0sdQoBAHhPjhIB94v/wRoRKQWGRHgrhGSQJxCS+0pCZbEhAAOw==";
            
        }

        public BIPromo(
            string pt,
            string pd,
            string pu,
            string b64
        )
        {
            PromoTitle = pt;
            PromoDescription = pd;
            PromoURL = pu;
            PromoImage = b64;
        }

        public BIPromo(BIPost post)
        {
            PostId = post.PostId;
            PromoTitle = post.Title;
            PromoDescription = post.Body;
            // Starting from an empty string means a promo without a usable discount shows an empty
            // summary rather than null.
            PromoDiscountSummary = "";
            if (post.PublishedOn.HasValue)
            {
                PostDate = post.PublishedOn.Value;
            }
            // Both the amount and the PromoDiscountDollar flag must have values; a discount whose
            // flag is null still produces no summary.
            if (post.PromoDiscount.HasValue)
            {
                if (post.PromoDiscountDollar.HasValue)
                {
                    // The amount is rounded to two decimal places and formatted with the current
                    // culture. For example, 12.3456 gives "$12.35 OFF" when the flag is true and
                    // "12.35% OFF" when it is false.
                    if (post.PromoDiscountDollar.Value)
                    {
                        PromoDiscountSummary = "$" + Math.Round(post.PromoDiscount.Value,2).ToString() + " OFF";
                    }
                    else
                    {
                        PromoDiscountSummary = Math.Round(post.PromoDiscount.Value,2).ToString() + "% OFF";
                    }
                }
            }
            // The post's Link becomes PromoURL here, whereas the photo and video types copy it
            // into Link.
            PromoURL = post.Link;                      
            Code = post.Code;
            Resources = BIPostResource.TranslateFromBIResource(post.Resources);
            IsLocked = post.IsLocked;
            IsPurchased = post.IsPurchased;
            LockPrice = post.Price;
            // This is fixed text, set regardless of IsLocked.
            LockDescription = "This is available for purchase.";
            PricingDetails = new APPPricingDetails(post);
        }
    }
}
