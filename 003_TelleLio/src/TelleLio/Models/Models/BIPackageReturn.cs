using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	/// <summary>
	/// Service result that carries packages and service categories, plus a list of form names.
	/// </summary>
	public class BIPackageReturn : GenericSvcReturn<BIPackageReturn>
	{
		public List<BIPackage> Packages { get; set; }
		public List<BIServiceCategory> Categories { get; set; }
        public List<string> FormList { get; set; }

		/// <summary>
		/// Packages and Categories start empty. FormList is not created here and stays null until
		/// assigned.
		/// </summary>
		public BIPackageReturn() : base()
		{
			Packages = new List<BIPackage>();
			Categories = new List<BIServiceCategory>();
		}

		public new static BIPackageReturn FromCoreReturn(CoreReturn pRet, string pLang)
		{
			return GenericSvcReturn<BIPackageReturn>.FromCoreReturn<BIPackageReturn>(pRet, pLang);
		}
	}
}
