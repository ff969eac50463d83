/*
 * Describes a user with profile, contact and address data, loyalty and spending figures, payment
 * methods, notification settings, notes, allergies, preferences, forms, memberships and labels.
 * The constructor creates most collections and the address and most-booked service objects. The
 * count and flag fields are stored values and are not computed from the lists beside them.
 */
namespace TelleLio.Models.Models
{
using TelleLio.Models.Enums;
using System;
using System.Collections.Generic;

    public class BIUser
    {
        /// <summary>
        /// Creates most lists up front, but EmployeeLocations, Permissions and Forms are not
        /// created here and stay null until set.
        /// </summary>
        public BIUser()
        {
            this.Address = new BIAddress();
            // Created as an empty service, so a user with no bookings still has a non-null
            // MostBookedService.
            this.MostBookedService = new BIService();
            // Referrals holds further BIUser objects, each of which builds its own empty lists
            // when created.
            this.Referrals = new List<BIUser>();
            // Allergies holds plain strings, while UserAllergies holds BIAllergy objects; each
            // list is filled on its own.
            this.Allergies = new List<string>();
            this.PaymentMethods = new List<BIUserPayment>();
            this.NotificationSettings = new List<BIUserNotificationSetting>();
            this.Notes = new List<BICustomerNote>();
            this.Preferences = new List<BIUserPreference>();
            this.UserAllergies = new List<BIAllergy>();
            this.ActiveMemberships = new List<string>();
            this.Labels = new List<BICustomerLabel>();
        }

        public long UserId { get; set; }
        public long CompanyId { get; set; }
        public long RoleId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string ReferralCode { get; set; }
        public string FavoriteServiceName { get; set; }
        public string LoyaltyLevel { get; set; }
        public Int64 LoyaltyPoints { get; set; }
        public string Photo { get; set; }
        public string PaymentCustomerId { get; set; }
        public BIAddress Address { get; set; }
        public decimal TotalSpent { get; set; }
        public decimal AverageSpend { get; set; }
        public List<BIUser> Referrals { get; set; }
        public BIService MostBookedService { get; set; }
        public List<string> Allergies { get; set; }
        public List<BIUserPayment> PaymentMethods { get; set; }
        /// <summary>
        /// Set independently of PaymentMethods, so it can differ from PaymentMethods.Count.
        /// </summary>
        public Int64 NumberOfPaymentMethods { get; set; }
        /// <summary>
        /// Nullable, so an unset card limit is told apart from a limit of zero.
        /// </summary>
        public int? MaxNumberOfCards { get; set; }
        public List<BIUserNotificationSetting> NotificationSettings { get; set; }
        public Int64 NumTimesLate { get; set; }
        public Int64 NumTimesNoShow { get; set; }
        public UserPermissions Permissions { get; set; }
        public DateTime? Birthday { get; set; }
        public List<BICompanyLocation> EmployeeLocations { get; set; }
        public string InterfaceLink { get; set; }
        public Boolean Active { get; set; }
        public DateTime LastUpdate { get; set; }
        public BIFormHolder Forms { get; set; }
        public Boolean Accessibility { get; set; }
        public string Gender { get; set; }
        public string GenderText { get; set; }
        /// <summary>
        /// Stored separately from Notes, so a user may have NumberOfNotes above zero with an empty
        /// Notes list.
        /// </summary>
        public Int64 NumberOfNotes { get; set; }
        public List<BICustomerNote> Notes { get; set; }
        public List<BIAllergy> UserAllergies { get; set; }
        public List<BIUserPreference> Preferences { get; set; }
        public Int64 TotalBookings { get; set; }
        public Boolean MobileLogin { get; set; }
        public List<String> ActiveMemberships { get; set; }
        public Boolean HasPurchasedPackages { get; set; }
        public Boolean HasForms { get; set; }
        public Int64 NumberOfForms { get; set; }
        public Int64 NumberOfCompletedForms { get; set; }
        public Int64 TotalActivePackages { get; set; }
        public Boolean HasProfilePhoto { get; set; }
        public Boolean HasMembership { get; set; }
        public Boolean Deactivated { get; set; }
        public Int64 TotalRequiredPickups { get; set; }
        public List<BICustomerLabel> Labels { get; set; }
    }
}
