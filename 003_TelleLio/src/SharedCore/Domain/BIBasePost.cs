/*
 * Describes a post with its lock and purchase state, pricing and attached resources, plus the
 * resource type that carries file data as base64 text. BIPostResource copies a BIResource field by
 * field, and its static helper maps a whole list the same way. The bytes are decoded only when
 * FileData is read.
 */
using System;
using System.Collections.Generic;
using TelleLio.Models.Models;

namespace SharedCore.Domain
{
    public class BIBasePost
    {
        public long PostId { get; set; }
        public string Link { get; set; }
        public string Code { get; set; }
        public bool IsPurchased { get; set; }
        public bool IsLocked { get; set; }
        public decimal? LockPrice { get; set; }
        public string LockDescription { get; set; }
        public APPPricingDetails PricingDetails { get; set; }
        public List<BIPostResource> Resources { get; set; }
        public bool IsNewPost { get; set; }
        public DateTime PostDate { get; set; }
    }

    public class BIPostResource
    {
        public long ResourceId { get; set; }
        public long CompanyId { get; set; }
        public string FileName { get; set; }
        public decimal FileSize { get; set; }
        /// <summary>
        /// Decodes FileDataB64 on every read, so each access returns a new array. Null, empty or
        /// whitespace-only text gives null, and invalid base64 throws FormatException.
        /// </summary>
        public byte[] FileData
        {
            get
            {
                byte[] retVal = null;
                if (!string.IsNullOrEmpty(FileDataB64) && !string.IsNullOrWhiteSpace(FileDataB64))
                {
                    retVal = Convert.FromBase64String(FileDataB64);
                }
                return retVal;
            }
        }
        public string FileDataB64 { get; set; }
        public long GalleryId { get; set; }
        public long ResourceTypeId { get; set; }
        public DateTime UploadedOn { get; set; }
        public string UploadedBy { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public BIPostResource()
        {
        }
        public BIPostResource(BIResource pItem)
        {
            ResourceId = pItem.ResourceId;
            CompanyId = pItem.CompanyId;
            FileName = pItem.FileName;
            FileSize = pItem.FileSize;
            FileDataB64 = pItem.FileDataB64;
            GalleryId = pItem.GalleryId;
            ResourceTypeId = pItem.ResourceTypeId;
            UploadedOn = pItem.UploadedOn;
            UploadedBy = pItem.UploadedBy;
            Width = pItem.Width;
            Height = pItem.Height;
        }

        /// <summary>
        /// Returns a new list in the same order as pItems, one resource per item. An empty input
        /// gives an empty list, and a null input throws NullReferenceException at the foreach.
        /// </summary>
        public static List<BIPostResource> TranslateFromBIResource(List<BIResource> pItems)
        {
            var retVal = new List<BIPostResource>();
            foreach (var e in pItems)
            {
                retVal.Add(new BIPostResource(e));
            }
            return retVal;
        }
    }
}
