/*
 * Stores one user's instance of a form as a SQLite row keyed by FormDataId. It combines the form
 * definition's name and permissions with the instance's status, dates and link. The raw Status
 * string is kept in the table, and the Ignore-marked properties turn it into a FormStatus value
 * and a localized label without adding columns. Equality and hashing use FormDataId only.
 */
using System;
using TelleLio.Models.Models;
using SQLite;
using SharedCore.Enums;
using BookItCore.AppLocalization;

namespace SharedCore.Domain
{
    public class APPForm
    {
        public APPForm()
        {

        }

        /// <summary>
        /// FormId, FormName and the three permission flags come from the form; every other value
        /// comes from the data item, with its UpdateDate stored as LastUpdateDate. LastLocalUpdate
        /// is not set here.
        /// </summary>
        public APPForm(BIForm pForm, BIFormData pItem)
        {
            FormId = pForm.FormId;
            FormName = pForm.FormName;
            FormDataId = pItem.Id;
            UserId = pItem.UserId;
            Status = pItem.Status;
            CreateDate = pItem.CreateDate;
            SubmitDate = pItem.SubmitDate;
            LastUpdateDate = pItem.UpdateDate;
            UpdateBy = pItem.UpdateBy;
            ExpiryDate = pItem.ExpiryDate;
            LinkObj = pItem.LinkObj;
            LinkId = pItem.LinkId;
            CanEditAfterSubmit = pForm.CanEditAfterSubmit;
            CanRead = pForm.CanRead;
            CanWrite = pForm.CanWrite;
        }
        #region DB Fields
        [PrimaryKey]
        public long FormDataId { get; set; }
        public long UserId { get; set; }
        public long FormId { get; set; }       
        public string FormName { get; set; }
        public string Status { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? SubmitDate { get; set; }
        public DateTime? LastUpdateDate { get; set; }
        public DateTime? LastLocalUpdate { get; set; }
        public string UpdateBy { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string LinkObj { get; set; }
        public long LinkId { get; set; }
        public bool CanEditAfterSubmit { get; set; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
        #endregion

        #region Local Fields

        [Ignore]
        public FormStatus StatusEnum
        {
            // Matching is exact and case-sensitive, so any other text, including null or
            // "inprocess" in lower case, is treated as Required.
            get
            {
                switch (Status)
                {
                    case "Required":
                        return FormStatus.Required;
                    case "Inprocess":
                        return FormStatus.Inprocess;
                    case "Complete":
                        return FormStatus.Complete;
                    case "Expired":
                        return FormStatus.Expired;
                    default:
                        return FormStatus.Required;
                }
            }
        }
        [Ignore]
        public string StatusText
        {
            // Uses the same mapping as StatusEnum, so an unrecognized status shows the Required
            // label.
            get
            {
                switch (Status)
                {
                    case "Required":
                        return Labels.common_required;
                    case "Inprocess":
                        return Labels.common_inProcess;
                    case "Complete":
                        return Labels.common_complete;
                    case "Expired":
                        return Labels.common_expired;
                    default:
                        return Labels.common_required;
                }
            }
        }
        #endregion

        public override int GetHashCode()
        {
            return FormDataId.GetHashCode();
        }
        /// <summary>
        /// A null or non-APPForm argument compares unequal; otherwise the two FormDataId values are
        /// compared by value.
        /// </summary>
        public override bool Equals(object obj)
        {
            APPForm pForm = obj as APPForm;
            return pForm != null && Equals(FormDataId, pForm.FormDataId);
        }
    }
}
