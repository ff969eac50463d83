/*
 * Describes an uploaded file for a company, with its size, content, gallery, type, upload details
 * and pixel dimensions.
 */
namespace TelleLio.Models.Models
{
using System;

    public class BIResource : BaseModel
    {
        public BIResource()
        {
        }

        public long ResourceId { get; set; }
        public long CompanyId { get; set; }
        public string FileName { get; set; }
        public decimal FileSize { get; set; }
        /// <summary>
        /// Content can be held as raw bytes here or as a Base64 string in FileDataB64; nothing in
        /// this class keeps the two in step.
        /// </summary>
        public byte[] FileData { get; set; }
        public string FileDataB64 { get; set; }
        public long GalleryId { get; set; }
        public long ResourceTypeId { get; set; }
        public DateTime UploadedOn { get; set; }
        public string UploadedBy { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
