/*
 * Defines four consultation types. The first is the consultation itself, with its service,
 * location, address, status, employees, photos, messages, suggested service and customer. The
 * others are a chat message between two users, an uploaded photo, and a consultation option with a
 * message and an optional photo count. The chat and photo types carry a ServiceConsultationId that
 * links them to a consultation.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIServiceConsultation : BaseModel
    {
        /// <summary>
        /// All object and list properties except CreatedBy are created here, so only CreatedBy
        /// starts null.
        /// </summary>
        public BIServiceConsultation()
        {
            Service = new BIService();
            Location = new BICompanyLocation();
            Address = new BIAddress();
            Photos = new List<BIServiceConsultationPhoto>();
            Messages = new List<BIChat>();
            Employees = new List<BIEmployee>();
            SelectedEmployee = new BIEmployee();
            SuggestedService = new BIService();
            Customer = new BIUser();
        }

        public long ServiceConsultationId { get; set; }
        public long CompanyId { get; set; }
        public BIService Service { get; set; }
        public BICompanyLocation Location { get; set; }
        public bool IsMobileService { get; set; }
        public BIAddress Address { get; set; }
        public long Status { get; set; }
        public List<BIEmployee> Employees { get; set; }
        public BIEmployee SelectedEmployee { get; set; }
        public List<BIServiceConsultationPhoto> Photos { get; set; }
        /// <summary>
        /// Messages holds BIChat items, not the BIServiceConsultationChat type defined in this
        /// file.
        /// </summary>
        public List<BIChat> Messages { get; set; }
        public BIService SuggestedService { get; set; }
        public DateTime? StatusDate { get; set; }
        public DateTime? ClientBookingCreateDate { get; set; }
        public DateTime? ClientBookingApptDate { get; set; }
        public DateTime CreatedOn { get; set; }
        public BIUser CreatedBy { get; set; }
        public BIUser Customer { get; set; }
        public long UnreadChatCount { get; set; }
    }

    public class BIServiceConsultationChat : BaseModel
    {
        public BIServiceConsultationChat()
        {
        }

        public long ChatId { get; set; }
        public long ServiceConsultationId { get; set; }
        public BIUser UserFrom { get; set; }
        public BIUser UserTo { get; set; }
        public string Message { get; set; }
        public DateTime? SentOn { get; set; }
    }

    public class BIServiceConsultationPhoto : BaseModel
    {
        public BIServiceConsultationPhoto()
        {
        }

        public long PhotoId { get; set; }
        public long ServiceConsultationId { get; set; }
        /// <summary>
        /// Photo is stored as a string here, not as a byte array.
        /// </summary>
        public string Photo { get; set; }
        public DateTime UploadedOn { get; set; }
        public BIUser UploadedBy { get; set; }
    }

    public class BIServiceConsultationOption : BaseModel
    {
        public BIServiceConsultationOption()
        {
        }

        public string Option { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// NumberOfPhotos is nullable, so an unset count differs from 0.
        /// </summary>
        public long? NumberOfPhotos { get; set; }
    }
}
