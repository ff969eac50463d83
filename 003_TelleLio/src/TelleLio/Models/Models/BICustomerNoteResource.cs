/*
 * Attachment on a customer note, carrying the file data and a thumbnail as Base64 text along with
 * name, size and MIME type.
 */
using System;

namespace TelleLio.Models.Models
{
	public class BICustomerNoteResource : BaseModel
	{
		public BICustomerNoteResource()
		{
		}

		public Int64 NoteId { get; set; }
		public String ThumbnailBase64 { get; set; }
		public String DataBase64 { get; set; }
		public String FileName { get; set; }
		public Decimal FileSize { get; set; }
		public String MimeType { get; set; }
		public Guid ResourceGuid { get; set; }
		public Int64 ResourceId { get; set; }

		public bool IsPhoto
		{
			get
			{
				// This is a case-sensitive substring test: "image/png" counts and "IMAGE/PNG" does
				// not. A null MimeType throws.
				return MimeType.Contains("image");
			}
		}
	}
}
