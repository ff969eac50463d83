using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using BookItCore.AppLocalization;
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS.fragments
{
	/// <summary>
	/// Wizard step where the customer picks the store location of the service, or a visit at their
	/// own address when the service is offered mobile. A single choice is taken without showing.
	/// </summary>
	public class AWLocationFragment : AWFragment
	{
		ListView lvLocations;
		List<BICompanyLocation> mLocations = new List<BICompanyLocation>();
		bool mCanBeMobile;

		public AWLocationFragment() : base() { }

		public AWLocationFragment(WizardActivity pInstanceActivity) : base(pInstanceActivity)
		{
			WizardTitle = Labels.appt_wizard_chooseLocation;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_location_select, container, false);
			lvLocations = view.FindViewById<ListView>(Resource.Id.lvLocations);
			lvLocations.ItemClick += (s, e) =>
			{
				SelectChoice(e.Position);
				AWController.GoNext();
			};
			SetupPage();
			return view;
		}

		/// Position 0 .. locations-1 are the stores; the one after them is the mobile visit.
		void SelectChoice(int pPosition)
		{
			if (pPosition < mLocations.Count)
			{
				AWRequestItem.IsMobile = false;
				AWRequestItem.StoreLocation = mLocations[pPosition];
			}
			else
			{
				AWRequestItem.IsMobile = true;
				AWRequestItem.StoreLocation = null;
			}
		}

		void SetupPage()
		{
			var service = AWController?.mService;
			mLocations = service?.Locations ?? new List<BICompanyLocation>();
			mCanBeMobile = service?.MobileOptions != null && service.MobileOptions.MobileAvailable;
			if (lvLocations != null && Activity != null)
			{
				var rows = mLocations.Select(x => x.Address != null ? $"{x.LocationName}\n{x.Address.Address1}, {x.Address.City}" : x.LocationName).ToList();
				if (mCanBeMobile)
				{
					rows.Add(Labels.appt_mobileService);
				}
				lvLocations.Adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleListItem1, rows);
			}
		}

		public override Task GetPrereqData()
		{
			AWController?.RunOnUiThread(SetupPage);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Shown only when there is a real choice: a mobile-only service goes to the customer's
		/// address, a preset location or a single store is taken as it is.
		/// </summary>
		public override bool ShouldShowPage()
		{
			if (AWController == null || AWController.mService == null || AWController.mSkipPages.Contains(typeof(AWLocationFragment)))
			{
				return false;
			}
			var service = AWController.mService;
			if (service.MobileOnly)
			{
				AWRequestItem.IsMobile = true;
				AWRequestItem.StoreLocation = null;
				return false;
			}
			if (AWRequestItem.StoreLocation != null)
			{
				return false;
			}
			int choices = (service.Locations?.Count ?? 0) + (service.MobileOptions != null && service.MobileOptions.MobileAvailable ? 1 : 0);
			if (choices == 1)
			{
				mLocations = service.Locations ?? new List<BICompanyLocation>();
				SelectChoice(0);
				return false;
			}
			return choices > 1;
		}
	}
}
