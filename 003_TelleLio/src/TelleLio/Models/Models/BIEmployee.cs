using TelleLio.Models.Enums;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Employee as seen from one company. Service-specific members such as ServicePrice,
    /// ServiceLength and AssignedToService sit alongside the general profile.
    /// </summary>
    public class BIEmployee : BaseModel
    {
        #region Properties

        public long EmployeeId { get; set; }
        public long CompanyId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public Boolean CanDoMobile { get; set; }
        public string Position { get; set; }
        public long RoleId { get; set; }
        public List<BIService> AssignedServices { get; set; }
        public BIAddress Address { get; set; }
        public List<BICompanyLocation> EmployeeLocations { get; set; }
        /// <summary>
        /// Not nullable, so an unset LastUpdate reads DateTime.MinValue rather than null.
        /// </summary>
        public DateTime LastUpdate { get; set; }
        public bool HasProfilePhoto { get; set; }
        /// <summary>
        /// Photo and Photo64 are independent members. Nothing here keeps them in step with each
        /// other or with HasProfilePhoto.
        /// </summary>
        public byte[] Photo { get; set; }
        public string Photo64 { get; set; }
        public UserPermissions Permissions { get; set; }
        public string InterfaceLink { get; set; }
        public string Gender { get; set; }
        public decimal ServicePrice { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyCode { get; set; }
        public bool HidePrice { get; set; }
        public long ServiceLength { get; set; }
        public string Bio { get; set; }


        /// <summary>
        /// Number of minutes set for this employee's custom processing start
        /// in case the service is setup to use custom processing
        /// </summary>
        public long? CustomProcessingStartTimeMins { get; set; }
        /// <summary>
        /// Number of minutes set for this employee's custom processing length
        /// in case the service is setup to use custom processing
        /// </summary>
        public long? CustomProcessingTimeMins { get; set; }
		
        /// <summary>
        /// Indicates whether employee is assigned to current service
        /// </summary>
        public Boolean AssignedToService { get; set; }
		
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Address and both lists are created here. Permissions, Photo and the string members stay
        /// null until set.
        /// </summary>
        public BIEmployee()
        {
            Address = new BIAddress();
            EmployeeLocations = new List<BICompanyLocation>();
            AssignedServices = new List<BIService>();
        }

        #endregion Constructors
    }
}
