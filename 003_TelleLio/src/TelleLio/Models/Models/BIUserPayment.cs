/*
 * Describes a saved payment card and can print it as a fixed text block and hash that text.
 * GenerateHash feeds ToString output into SHA-256, so the hash changes exactly when a printed
 * field changes.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Security.Cryptography;
using System.Text;

	public class BIUserPayment
	{
		public BIUserPayment()
		{
		}

		public string CardId { get; set; }
		public string Brand { get; set; }
		public string Type { get; set; }
		public string Country { get; set; }
		public Int64 ExpiryMonth { get; set; }
		public Int64 ExpiryYear { get; set; }
		public string Last4 { get; set; }
		public string InnerId { get; set; }
		public Boolean IsDefault { get; set; }

		/// <summary>
		/// Hashes the UTF-8 bytes of ToString with SHA-256 and formats them as 64 lowercase hex
		/// characters with the dashes from BitConverter removed. InnerId and IsDefault are not
		/// printed, so two cards that differ only in those fields hash the same.
		/// </summary>
		public String GenerateHash()
		{
			SHA256 xSha = new SHA256Managed();
			return BitConverter.ToString(
	            xSha.ComputeHash(Encoding.UTF8.GetBytes(this.ToString()), 0, Encoding.UTF8.GetByteCount(this.ToString()))).Replace("-", "").ToLower();
		}

		/// <summary>
		/// Builds a framed block with one labelled line per field. AppendLine uses
		/// Environment.NewLine, so the text, and therefore GenerateHash, differs between platforms
		/// with different line endings.
		/// </summary>
		public override string ToString()
		{
			StringBuilder xString = new StringBuilder();
			xString.AppendLine("=============  User Payment  =============");
			xString.AppendLine(String.Format("Card ID         : {0}", this.CardId));
			xString.AppendLine(String.Format("Brand           : {0}", this.Brand));
			xString.AppendLine(String.Format("Type            : {0}", this.Type));
			xString.AppendLine(String.Format("Country         : {0}", this.Country));
			// The month is printed without padding, so month 3 and year 2030 appear as "3/2030".
			xString.AppendLine(String.Format("Expiry (mm/yyyy): {0}/{1}", this.ExpiryMonth, this.ExpiryYear));
			xString.AppendLine(String.Format("Last 4          : {0}", this.Last4));
			xString.AppendLine("============= /User Payment/ =============");
			return xString.ToString();
		}
	}
}
