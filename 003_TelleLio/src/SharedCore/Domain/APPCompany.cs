/*
 * Keeps a local SQLite copy of one company's profile and app settings, built from the server's
 * BICompanyReturn. The constructor copies profile fields and decodes the base64 logo. It turns
 * product codes into feature flags and picks the iOS and Android links and the social links out of
 * lists by type or key. SQLiteNetExtensions loads the Address relation through AddressId. Equality
 * and hashing rest on CompanyId alone.
 */
using System;
using System.Linq;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SharedCore.Domain
{
    public class APPCompany
    {
        /// <summary>
        /// Id column for database use only
        /// </summary>
        [PrimaryKey]
        [Indexed]
        public long CompanyId { get; set; }
        public string CompanyName { get; set; }

        /// <summary>
        /// AddressId is the foreign key SQLiteNetExtensions follows to load Address. The
        /// constructor sets it from the same server address it copies into Address, so the two
        /// agree.
        /// </summary>
        [ForeignKey(typeof(APPAddress))]
        public long AddressId { get; set; }
        /// <summary>
        /// CascadeRead loads the address when the company is read with its children. Inserting or
        /// updating the company does not write the address through this relation.
        /// </summary>
        [OneToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public APPAddress Address { get; set; }

        
        /// <summary>
        /// First name of owner of the company
        /// </summary>
        public string FirstName { get; set; }
        /// <summary>
        /// Last name of owner of the company
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// Phone of owner of the company
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// Email address of the owner of the company
        /// </summary>
        public string Email { get; set; }
        // Currency of the company
        public string Currency { get; set; }
        // Currency symbol of the company
        public string CurrencySymbol { get; set; }

        // Sales tax percent.  this value is a multiplier, example value of 0.06, or better yet, 6%
        public decimal TaxPercent { get; set; }
        public bool HasMultipleLocations { get; set; }
        public bool HasMultipleStaff { get; set; }

        public bool ShowPhotos { get; set; }
        public bool ShowVideos { get; set; }
        public bool ShowLoyalty { get; set; }
        public bool ShowShop { get; set; }
        public bool ShowBlog { get; set; }
        public bool ShowPromo { get; set; }
        public bool ShowClasses { get; set; }
        public bool AllowClientBooking { get; set; }

        public bool IsStripeEnabled { get; set; }
        public bool IsCloverEnabled { get; set; }
        public bool IsTDEnabled { get; set; }
        /// <summary>
        /// Computed on every read and has no stored value of its own. It is true when any of the
        /// Stripe, Clover or TD flags is set: for example, Stripe false, Clover true and TD false
        /// gives true. It ignores IsPayPalEnabled and IsPaymentEnabled.
        /// </summary>
        public bool IsCardPaymentEnabled
        {
            get { return IsStripeEnabled || IsCloverEnabled || IsTDEnabled; }
        }
        public bool IsPayPalEnabled { get; set; }
        public bool IsPaymentEnabled { get; set; }

        public long MultiQuoteLimit { get; set; }
        public string iOSAppLink { get; set; }
        public string AndroidAppLink { get; set; }
        public bool AnarchyMode { get; set; }
        public string CloverPK { get; set; }
        public string StripePK { get; set; }
        public bool IsStripeConnect { get; set; }
        public string StripeClientConnectID { get; set; }
        /// <summary>
        /// Raw image bytes decoded from the server's base64 text. Stays null when that text is null
        /// or empty.
        /// </summary>
        public Byte[] Logo { get; set; }
        public bool HasConsultationsEnabled { get; set; }
        public bool HasPrivatePosts { get; set; }
        public bool HasPhotoUpload { get; set; }
        public bool HasPromoUpload { get; set; }
        public bool HasVideoUpload { get; set; }
        public bool HasBlogUpload { get; set; }
        public bool CanPushNotifications { get; set; }
        public bool HasInAppChat { get; set; }
        public bool HasMobileServices { get; set; }
        public bool HasAppointmentProduct { get; set; }
        public bool HasFormsDesigner { get; set; }
        public bool StickyBooking { get; set; }
        /// Whether the app asks for a rating once an appointment is paid (from its detail screen, from the list).
        public bool IsReviewInAppBookingDetailEnabled { get; set; }
        public bool IsReviewInAppBookingListEnabled { get; set; }

        public string TikTokProfileLink { get; set; }
        public string GoogleReviewLink { get; set; }
        public string FacebookPageLink { get; set; }
        public string InstagramLink { get; set; }
        public bool NoPrePay { get; set; }
        public bool NoBalancePay { get; set; }
        public bool IsAutomotive { get; set; }
        public bool RequireLocationOnBooking { get; set; }
        public bool NoClientOverlap { get; set; }
        public APPCompany()
        {
        }

        /// <summary>
        /// Most fields come from pRet.Company. The currency symbol, the provider flags, AnarchyMode
        /// and the booking and payment switches come from pRet itself. pRet.Company and its Address
        /// must be non-null, or the opening lines throw NullReferenceException.
        /// </summary>
        public APPCompany(BICompanyReturn pRet)
        {
            var pBICompany = pRet.Company;
            CompanyId = pBICompany.CompanyId;
            CompanyName = pBICompany.CompanyName;
            AddressId = pBICompany.Address.AddressId;
            Address = new APPAddress(pBICompany.Address);
            FirstName = pBICompany.FirstName;
            LastName = pBICompany.LastName;
            Phone = pBICompany.Phone;
            Email = pBICompany.Email;
            Currency = pBICompany.Currency;
            CurrencySymbol = pRet.CurrencySymbol;

            // Without payment details, both provider keys and the connect account stay null and
            // IsStripeConnect stays false.
            if (pRet.Company.Payment != null)
            {
                CloverPK = pRet.Company.Payment.CloverPk;
                StripePK = pRet.Company.Payment.StripePk;
                IsStripeConnect = pRet.Company.Payment.IsConnect;
                StripeClientConnectID = pRet.Company.Payment.StripeAcct;
            }

            if (!string.IsNullOrEmpty(pBICompany.LogoBase64))
            {
                // Convert.FromBase64String throws FormatException on text that is not valid
                // base64, which aborts the whole constructor.
                Logo = Convert.FromBase64String(pBICompany.LogoBase64);
            }

            // These flags come from methods on the server company object rather than stored
            // values, so the rules behind them live there.
            AllowClientBooking = pBICompany.AllowBooking();
            ShowPhotos = pBICompany.ShowPhotos();
            ShowVideos = pBICompany.ShowVideos();
            ShowLoyalty = pBICompany.ShowLoyalty();
            ShowShop = pBICompany.ShowShop();
            ShowBlog = pBICompany.ShowBlog();
            ShowPromo = pBICompany.ShowPromo();
            ShowClasses = pBICompany.ShowClasses();
            IsStripeEnabled = pRet.IsStripeEnabled;
            IsCloverEnabled = pRet.IsCloverEnabled;
            IsTDEnabled = pRet.IsTDEnabled;
            IsPayPalEnabled = pRet.IsPayPalEnabled;
            IsPaymentEnabled = pRet.IsPaymentEnabled;
            AnarchyMode = pRet.AnarchyMode;

            HasMultipleLocations = pBICompany.HasMultipleLocations;
            HasMultipleStaff = pBICompany.HasMultipleStaff;
            // Each product-code check turns one code into one flag. Only the forms designer check
            // passes true as the second argument.
            HasConsultationsEnabled = pRet.Company.HasProduct("CONSULT", false);
            HasPrivatePosts = pRet.Company.HasProduct("PAYPOST", false);
            HasPhotoUpload = pRet.Company.HasProduct("PHOTO", false);
            HasPromoUpload = pRet.Company.HasProduct("PROMO", false);
            HasVideoUpload = pRet.Company.HasProduct("VIDEO", false);
            HasBlogUpload = pRet.Company.HasProduct("BLOG", false);
            CanPushNotifications = pRet.Company.HasProduct("PUSH", false);
            HasInAppChat = pRet.Company.HasProduct("MSG", false);
            HasMobileServices = pRet.Company.HasProduct("MSERV", false);
            HasAppointmentProduct = pRet.Company.HasProduct("APPT", false);
            HasFormsDesigner = pRet.Company.HasProduct("DESFORM", true);

            MultiQuoteLimit = pBICompany.MultiQuoteLimit;

            // Both links stay null when the list is null or empty. Otherwise the first entry with
            // LinkTypeId 2 fills iOSAppLink and the first with LinkTypeId 1 fills AndroidAppLink,
            // and a type with no entry leaves its link null.
            if (pBICompany.AppLinks != null && pBICompany.AppLinks.Count > 0)
            {
                var iOSLink = pBICompany.AppLinks.Where(x => x.LinkTypeId == 2).FirstOrDefault();
                if (iOSLink != null)
                {
                    iOSAppLink = iOSLink.AppLink;
                }
                var andLink = pBICompany.AppLinks.Where(x => x.LinkTypeId == 1).FirstOrDefault();
                if (andLink != null)
                {
                    AndroidAppLink = andLink.AppLink;
                }
            }

            StickyBooking = pBICompany.StickyBooking;
            // Each link takes the value of the first entry with its key, found by Any and then
            // First, so the list is scanned twice per key. A key that is absent leaves its link
            // null, and entries with other keys are ignored.
            if (pBICompany.SocialMedia != null)
            {
                if (pBICompany.SocialMedia.Any(x => x.Key == SocialMediaTypes.GoogleReviewUs))
                {
                    GoogleReviewLink = pBICompany.SocialMedia.First(x => x.Key == SocialMediaTypes.GoogleReviewUs).Value;
                }
                if (pBICompany.SocialMedia.Any(x => x.Key == SocialMediaTypes.Instagram))
                {
                    InstagramLink = pBICompany.SocialMedia.First(x => x.Key == SocialMediaTypes.Instagram).Value;
                }
                if (pBICompany.SocialMedia.Any(x => x.Key == SocialMediaTypes.Facebook))
                {
                    FacebookPageLink = pBICompany.SocialMedia.First(x => x.Key == SocialMediaTypes.Facebook).Value;
                }
                if (pBICompany.SocialMedia.Any(x => x.Key == SocialMediaTypes.TikTokProfile))
                {
                    TikTokProfileLink = pBICompany.SocialMedia.First(x => x.Key == SocialMediaTypes.TikTokProfile).Value;
                }
            }

            TaxPercent = pBICompany.TaxPercent;
            NoPrePay = pRet.NoPrePay;
            NoBalancePay = pRet.NoBalancePay;
            NoClientOverlap = pRet.NoClientOverlap;
            IsAutomotive = pRet.IsAutomotive;
            RequireLocationOnBooking = pRet.RequireLocationOnBooking;

        }
        /// <summary>
        /// Hash code and Equals both use only CompanyId, so two snapshots of the same company with
        /// different settings count as equal and land in the same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.CompanyId.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            var appCompany = obj as APPCompany;
            // The static object.Equals boxes both long ids and compares their values. Null or any
            // object that is not an APPCompany gives false.
            return (appCompany != null) &&
                   Equals(this.CompanyId, appCompany.CompanyId);
        }
    }

}
