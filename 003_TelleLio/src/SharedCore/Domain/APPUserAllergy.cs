/*
 * Holds one allergy of a user as a local SQLite row, built from a BIAllergy plus the owning user's
 * id, which is passed in separately. Identity rests on AllergyId alone, so equality and hashing
 * ignore the description and date.
 */
using TelleLio.Models.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace SharedCore.Domain
{
    public class APPUserAllergy
    {
        [PrimaryKey]
        public long AllergyId { get; set; }

        [ForeignKey(typeof(APPUser))]
        public long UserId { get; set; }

        public string AllergyDesc { get; set; }

        public DateTime AddedOn { get; set; }

        public APPUserAllergy()
        {
        }

        /// <summary>
        /// pUserId becomes the foreign key that links this row to APPUser.Allergies.
        /// </summary>
        public APPUserAllergy(BIAllergy pItem, long pUserId)
        {
            AllergyId = pItem.AllergyId;
            UserId = pUserId;
            AllergyDesc = pItem.AllergyDesc;
            AddedOn = pItem.AddedOn;
        }

        public override int GetHashCode() {
            return AllergyId.GetHashCode();
        }

        public override bool Equals(object obj) {
            var item = obj as APPUserAllergy;
            return item != null && object.Equals(AllergyId, item.AllergyId);
        }
    }
}
