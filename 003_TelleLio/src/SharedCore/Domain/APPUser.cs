/*
 * Holds the signed-in user, customer or employee as a row in local SQLite storage, using
 * sqlite-net with SQLiteNetExtensions attributes for the related service, location, address,
 * allergy and note records. Records are built from four kinds of service response: a SvcReturn, a
 * BIUser through FillData, a BIEmployee, or GenericSvcReturn metadata applied afterwards.
 * Permissions and preferences are stored as JSON strings in columns and exposed through [Ignore]
 * properties that parse the JSON again on every read. Equality and hashing use UserId only.
 * CreateUpdateRequest copies the editable fields back into an UpdateProfileRequest to send profile
 * edits.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelleLio.Models.Models;
using TelleLio.Models.Enums;
using TelleLio.Models.RequestModels.Impl;

namespace SharedCore.Domain
{
    public class APPUser
    {
        /// <summary>
        /// UserId is the primary key, and Equals and GetHashCode compare this value alone.
        /// </summary>
        [PrimaryKey]
        public long UserId { get; set; }

        public long CompanyId { get; set; }
        /// <summary>
        /// Comes from the service token; the BIUser-only constructor sets it to an empty string.
        /// </summary>
        public string AuthToken { get; set; }
        
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string PhoneCountryCode { get; set; }

        public string PhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public long RoleId { get; set; }

        public string Position { get; set; }

        public bool CanChat { get; set; }

        public string LoyaltyColor { get; set; }

        public string LoyaltyLevel { get; set; }

        public long LoyaltyPoints { get; set; }

        public long ReferralCount { get; set; }

        public string ReferralCode { get; set; }

        /// <summary>
        /// Raw image bytes, decoded from base64 by FillData and the BIEmployee constructor, or
        /// copied directly when the employee response already carries bytes.
        /// </summary>
        public byte[] Photo { get; set; }

        public bool HasProfilePhoto { get; set; }

        public DateTime LastUpdate { get; set; }

        public DateTime LastPhotoLocalUpdate { get; set; }

        /// <summary>
        /// True when the local photo timestamp is older than the server's LastUpdate, e.g.
        /// LastPhotoLocalUpdate 09:00 and LastUpdate 10:00 gives true, while equal times give
        /// false. This class never sets LastPhotoLocalUpdate, so its default DateTime.MinValue
        /// makes the result true for any later LastUpdate.
        /// </summary>
        [Ignore]
        public bool ShouldUpdatePhoto {
            get {
                return LastPhotoLocalUpdate < LastUpdate;
            }
        }

        public DateTime? Birthday { get; set; }

        public string Gender { get; set; }

        public string GenderText { get; set; }

        public bool RequiresAccessibilityAccess { get; set; }

        public bool IsZero { get; set; }

        public bool AppointmentEmail { get; set; }

        public bool AppointmentSMS { get; set; }

        public decimal TotalSpent { get; set; }

        public decimal AverageSpend { get; set; }

        public long LateCount { get; set; }

        public long NoShowCount { get; set; }

        public long? LastSelectedPreferredServiceLocation { get; set; }

        public long? LastSelectedPreferredClassLocation { get; set; }

        public long IncompleteFormsCount { get; set; }

        /// <summary>
        /// JSON backing column for UserPreferences; the setter writes it, and the getter reads it.
        /// </summary>
        public string UserPreferencesSerialized { get; set; }

        public bool MobileLogin { get; set; }
        
        public bool HasPurchasedPackages { get; set; }

        public bool HasForms { get; set; }

        /// <summary>
        /// Foreign key column for MostBookedService; FillData sets the key and the object together
        /// so they match.
        /// </summary>
        [ForeignKey(typeof(APPService))]
        public long MostBookedServiceId { get; set; }        
        [ManyToOne]
        public APPService MostBookedService { get; set; }      

        [ForeignKey(typeof(APPCompanyLocation))]
        public long HomeLocationId { get; set; }        
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeInsert)]
        public APPCompanyLocation HomeLocation { get; set; }

        /// <summary>
        /// Set together with Address in FillData from the same source address id.
        /// </summary>
        [ForeignKey(typeof(APPAddress))]
        public long AddressId { get; set; }            
        [OneToOne(CascadeOperations = CascadeOperation.CascadeInsert)]
        public APPAddress Address { get; set; }       

        [ManyToMany(typeof(ServiceUserFavorites))]
        public List<APPService> FavoriteServices { get; set; }      

        [ManyToMany(typeof(EmployeeLocations))]      
        public List<APPCompanyLocation> EmployedLocations { get; set; }

        /// <summary>
        /// Each allergy carries this user's id as its foreign key, assigned in the APPUserAllergy
        /// constructor.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert)]
        public List<APPUserAllergy> Allergies { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert)]
        public List<APPUserNote> Notes { get; set; }

        /// <summary>
        /// JSON of the permissions object, written by FillData and the BIEmployee constructor and
        /// read by Permissions.
        /// </summary>
        public string UserPermissionsSerialized { get; set; }

        public bool Deactivated { get; set; }

        public long NumberOfForms { get; set; }

        public long NumberOfCompletedForms { get; set; }

        public bool AssignedToService { get; set; }       

        /// <summary>
        /// Returns null when the column is null or empty; otherwise the JSON is parsed on each
        /// read, so changing the returned value does not change what is stored.
        /// </summary>
        [Ignore]
        public UserPermissions? Permissions {
            get {
                if (string.IsNullOrEmpty(UserPermissionsSerialized)) {
                    return null;
                } else {
                    return JsonConvert.DeserializeObject<UserPermissions>(UserPermissionsSerialized);
                }
            }
        }

        /// <summary>
        /// The getter returns an empty list for an empty column or for JSON that parses to null,
        /// such as the text "null". Otherwise it returns a new list on each read, so items added to
        /// that list are not saved. Assign a whole list through the setter, which reserializes the
        /// column.
        /// </summary>
        [Ignore]
        public List<APPUserPreference> UserPreferences { 
            get
            {
                if (string.IsNullOrEmpty(UserPreferencesSerialized))
                {
                    return new List<APPUserPreference>();
                }
                else
                {
                    var theObject = JsonConvert.DeserializeObject<List<APPUserPreference>>(UserPreferencesSerialized);

                    if (theObject != null) {
                        return theObject;
                    }

                    return new List<APPUserPreference>();
                }
            }
            set {
                UserPreferencesSerialized = JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// Depends only on LoyaltyLevel being non-empty; LoyaltyPoints and LoyaltyColor are not
        /// checked.
        /// </summary>
        public bool HasLoyalty {
            get {
                bool hasLoyalty = false;
                if (!string.IsNullOrEmpty(LoyaltyLevel) ) {
                    hasLoyalty = true;
                }
                return hasLoyalty;
            }
        }       

        /// <summary>
        /// sqlite-net needs a parameterless constructor to build objects from rows it reads back.
        /// </summary>
        public APPUser()
        {

        }

        /// <summary>
        /// Copies only token, identity, role, referral and loyalty fields; profile, address and
        /// relation fields keep their defaults.
        /// </summary>
        public APPUser(SvcReturn pRet) {
            AuthToken = pRet.Token;
            UserId = pRet.UserId;
            FirstName = pRet.FirstName;
            LastName = pRet.LastName;
            Position = pRet.Position;
            RoleId = pRet.RoleId;
            ReferralCount = pRet.NumberOfReferrals;
            LoyaltyColor = pRet.LoyaltyColor;
            LoyaltyLevel = pRet.LoyaltyLevel;
            LoyaltyPoints = pRet.LoyaltyPoints;
            IsZero = pRet.IsZero;
        }

        /// <summary>
        /// The record is built entirely by FillData, so UserId comes from pRet.
        /// </summary>
        public APPUser(BIUser pRet, string pToken, long pUserId) {         
            FillData(pRet,pToken);            
        }

        /// <summary>
        /// pRet.Referrals must be non-null, because its Count is read here and again in FillData.
        /// FillData then sets RoleId again from pRet.
        /// </summary>
        public APPUser(BIUser pRet) {
            RoleId = Roles.CustomerUser;
            ReferralCount = pRet.Referrals.Count;
            FillData(pRet, "") ;
        }

        /// <summary>
        /// Uses EmployeeId as UserId. pRet.EmployeeLocations must be non-null, because Select is
        /// called on it without a check, unlike FillData.
        /// </summary>
        public APPUser(BIEmployee pRet) {
            RoleId = pRet.RoleId;
            CompanyId = pRet.CompanyId;
            Position = pRet.Position;
            UserId = pRet.EmployeeId;
            FirstName = pRet.FirstName;
            LastName = pRet.LastName;
            EmailAddress = pRet.Email;            
            //Short circuits required service location flow
            EmployedLocations = pRet.EmployeeLocations.Select(x => new APPCompanyLocation(x)).ToList();
            HasProfilePhoto = pRet.HasProfilePhoto;
            LastUpdate = pRet.LastUpdate;
            AssignedToService = pRet.AssignedToService;
            // Uses raw bytes first and falls back to decoding Photo64. With neither present, Photo
            // stays null; malformed base64 makes Convert.FromBase64String throw a FormatException.
            if (pRet.Photo != null)
            {
                Photo = pRet.Photo;
            }
            else if (!string.IsNullOrEmpty(pRet.Photo64))
            {
                Photo = Convert.FromBase64String(pRet.Photo64);
            }
            UserPermissionsSerialized = JsonConvert.SerializeObject(pRet.Permissions);
        }

        /// <summary>
        /// Overwrites only token, identity, role, loyalty and referral fields from a response
        /// wrapper and leaves profile data in place, so it can refresh session data after FillData.
        /// </summary>
        public void FillMetaData<T>(GenericSvcReturn<T> pRet) {
            AuthToken = pRet.Token;
            UserId = pRet.UserId;
            RoleId = pRet.RoleId;
            LoyaltyColor = pRet.LoyaltyColor;
            LoyaltyLevel = pRet.LoyaltyLevel;
            LoyaltyPoints = pRet.LoyaltyPoints;
            ReferralCount = pRet.NumberOfReferrals;
            IsZero = pRet.IsZero;
        }

        /// <summary>
        /// Fills the data.
        /// </summary>
        /// <param name="pRet">P ret.</param>
        /// <param name="pToken">P token.</param>
        public void FillData(BIUser pRet, string pToken) {
            // Replaces the token even with an empty string, as the BIUser-only constructor passes.
            AuthToken = pToken;
            UserId = pRet.UserId;

            CompanyId = pRet.CompanyId;
            FirstName = pRet.FirstName;
            LastName = pRet.LastName;
            PhoneCountryCode = pRet.CountryCode;
            PhoneNumber = pRet.PhoneNumber;
            EmailAddress = pRet.Email;
            ReferralCode = pRet.ReferralCode;
            ReferralCount = pRet.Referrals.Count;
            // A null or empty photo string leaves any existing Photo unchanged rather than
            // clearing it.
            if (!string.IsNullOrEmpty(pRet.Photo))
            {
                Photo = Convert.FromBase64String(pRet.Photo);
            }


            //To short circuit required employee locations flow.
            if (pRet.EmployeeLocations != null) {
                EmployedLocations = new List<APPCompanyLocation>();
                foreach (var item in pRet.EmployeeLocations) {
                    EmployedLocations.Add(new APPCompanyLocation(item));
                }
            }

            Birthday = pRet.Birthday;
            // Starts from CustomerUser and takes the source role only when it is positive, e.g.
            // RoleId 0 gives CustomerUser and RoleId 3 gives 3.
            RoleId = Roles.CustomerUser;
            if (pRet.RoleId > 0){
                RoleId = pRet.RoleId;
            }            
            LoyaltyLevel = pRet.LoyaltyLevel;
            LoyaltyPoints = pRet.LoyaltyPoints;
            TotalSpent = pRet.TotalSpent;
            AverageSpend = pRet.AverageSpend;
            LateCount = pRet.NumTimesLate;
            NoShowCount = pRet.NumTimesNoShow;            

            //Referrals
            ReferralCount = pRet.Referrals.Count;

            //Most Booked Service Information
            if(pRet.MostBookedService != null)
            { 
                // Sets the related object and its key column together; a null source leaves both
                // at their previous values.
                MostBookedService = new APPService(pRet.MostBookedService);
                MostBookedServiceId = pRet.MostBookedService.ServiceId;
            }           

            if (pRet.Address != null)
            {
                AddressId = pRet.Address.AddressId;
                Address = new APPAddress(pRet.Address);                 
            }

            UserPermissionsSerialized = JsonConvert.SerializeObject(pRet.Permissions);
            Gender = pRet.Gender;
            GenderText = pRet.GenderText;
            RequiresAccessibilityAccess = pRet.Accessibility;            
            // Reset to an empty list first, so a null source list clears old allergies instead of
            // keeping them; each new allergy is tagged with pRet.UserId.
            Allergies = new List<APPUserAllergy>();
            if (pRet.UserAllergies != null)
            {
                Allergies = pRet.UserAllergies.Select(x => new APPUserAllergy(x, pRet.UserId)).ToList();
            }
            if (pRet.Preferences != null)
            {
                // Goes through the UserPreferences setter, which serializes into
                // UserPreferencesSerialized; a null source leaves the stored JSON as it was.
                UserPreferences = pRet.Preferences.Select(x => new APPUserPreference(x)).ToList();
            }

            if ( pRet.Notes != null ) {
                // Unlike Allergies, a null source leaves existing Notes unchanged.
                Notes = pRet.Notes.Select(x => new APPUserNote(x)).ToList();
            }

            // Each flag takes SendAdHoc from the first setting of type "Appt_Email" or "Appt_SMS";
            // a missing entry leaves that flag unchanged.
            if (pRet.NotificationSettings != null) {
                //Find Email and SMS Setting Flags
                var emailSetting = pRet.NotificationSettings.Where(x => x.NotificationType == "Appt_Email").FirstOrDefault();
                if (emailSetting != null) {
                    AppointmentEmail = emailSetting.SendAdHoc;
                }

                var smsSetting = pRet.NotificationSettings.Where(x => x.NotificationType == "Appt_SMS").FirstOrDefault();
                if (smsSetting != null)
                {
                    AppointmentSMS = smsSetting.SendAdHoc;
                }

            }

            MobileLogin = pRet.MobileLogin;
            HasPurchasedPackages = pRet.HasPurchasedPackages;
            HasForms = pRet.HasForms;
            HasProfilePhoto = pRet.HasProfilePhoto;
            LastUpdate = pRet.LastUpdate;

            Deactivated = pRet.Deactivated;

            NumberOfForms = pRet.NumberOfForms;
            NumberOfCompletedForms = pRet.NumberOfCompletedForms;
        }

        /// <summary>
        /// Joins with one space even when a part is null, e.g. "Ann" and null give "Ann ".
        /// </summary>
        public string GetFullName() {
            return string.Format("{0} {1}",FirstName, LastName);
        }

        public override int GetHashCode() {
            return UserId.GetHashCode();
        }

        /// <summary>
        /// Two records are equal when the other object is an APPUser with the same UserId, whatever
        /// their other fields hold.
        /// </summary>
        public override bool Equals(object obj) {
            var item = obj as APPUser;
            return item != null && object.Equals(UserId, item.UserId);
        }

        /// <summary>
        /// Address and Allergies must be non-null, or the Address field reads or the Allergies loop
        /// throw NullReferenceException. Field names are mapped on the way: CountryCode becomes
        /// Country, ProvinceCode becomes State and PostalCode becomes Zip.
        /// </summary>
        public UpdateProfileRequest CreateUpdateRequest() {
            var updateRequest = new UpdateProfileRequest();
            updateRequest.FirstName = FirstName;
            updateRequest.LastName = LastName;
            updateRequest.CountryCode = PhoneCountryCode;
            updateRequest.Phone = PhoneNumber;
            updateRequest.Email = EmailAddress;
            updateRequest.BirthDate = Birthday;
            updateRequest.Address1 = Address.Address1;
            updateRequest.Address2 = Address.Address2;
            updateRequest.Address3 = Address.Address3;
            updateRequest.City = Address.City;
            updateRequest.Country = Address.CountryCode;
            updateRequest.State = Address.ProvinceCode;
            updateRequest.Zip = Address.PostalCode;
            updateRequest.Gender = Gender;
            updateRequest.GenderText = GenderText;
            updateRequest.Accessibility = RequiresAccessibilityAccess;
            updateRequest.Allergies = new List<BIAllergy>();
            foreach (var item in Allergies)
            {
                updateRequest.Allergies.Add(new BIAllergy
                {
                    AllergyId = item.AllergyId,
                    AllergyDesc = item.AllergyDesc,
                    AddedOn = item.AddedOn
                });
            }
            // UserPreferences parses the JSON column once for this loop; only Name and Value are
            // sent, and DisplayValue is dropped.
            foreach (var item in UserPreferences)
            {
                updateRequest.Preferences.Add(new BIUserPreference
                {
                    Name = item.Name,
                    Value = item.Value
                });
            }
            return updateRequest;
        }

    }
}
