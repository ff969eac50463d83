/*
 * Country reference data: a code, a name, calling codes, a phone mask and provinces or states.
 * BICountryReturn wraps a list of countries as a service result. BICountrySpec holds a default
 * currency and the supported currencies, and formats them as text.
 */
using System.Collections.Generic;
using System.Text;

namespace TelleLio.Models.Models
{
	public class BICountry
	{
		public string Code { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// CallingCodes and Provinces are not created by the constructor and stay null until
		/// assigned.
		/// </summary>
		public List<string> CallingCodes { get; set; }
		public List<BIProvinceState> Provinces { get; set; }
		public string PhoneMask { get; set; }

		public BICountry() { }
	}

	public class BIProvinceState
	{
		public string Code { get; set; }
		public string Name { get; set; }

		public BIProvinceState() { }
	}

	public class BICountryReturn : GenericSvcReturn<BICountryReturn>
	{
		public List<BICountry> Countries { get; set; }

		/// <summary>
		/// Countries starts empty, so a result with no countries still serializes as an empty
		/// array.
		/// </summary>
		public BICountryReturn()
			: base()
		{
			Countries = new List<BICountry>();
		}

		public new static BICountryReturn FromCoreReturn(CoreReturn pRet, string pLang)
		{
			return GenericSvcReturn<BICountryReturn>.FromCoreReturn<BICountryReturn>(pRet, pLang);
		}
	}

	public class BICountrySpec : BaseModel
	{
		public string DefaultCurrency { get; set; }
		public List<string> SupportedCurrencies { get; set; }

		/// <summary>
		/// SupportedCurrencies starts empty. DefaultCurrency stays null until set.
		/// </summary>
		public BICountrySpec() : base()
		{
			SupportedCurrencies = new List<string>();
		}

		/// <summary>
		/// Writes a framing line of equals signs, the default currency, a "Supported Currencies:"
		/// label, then each currency on its own tab-indented line, and a closing frame. For
		/// example, "USD" with ["USD","CAD"] gives seven lines. An empty list still gives the
		/// header, label and frame.
		/// </summary>
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();

			str.AppendLine("===========================");
			str.AppendLine(string.Format("Default Currency: {0}", DefaultCurrency));
			str.AppendLine("Supported Currencies:");
			foreach (string each in SupportedCurrencies)
			{
				str.AppendLine(string.Format("\t{0}", each));
			}
			str.AppendLine("===========================");

			return str.ToString();
		}
	}
}
