/*
 * Reads the service id from the JSON argument and loads the service list on a thread-pool thread.
 * It then updates the views on the UI thread with the entry that matches the id. The book button
 * stays hidden until a match is found. Tapping it fetches the service again by id and opens the
 * appointment wizard with that service preselected.
 */
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using BookItCore.AppLocalization;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.fragments
{
	/// <summary>
	/// One service (Arguments "service", as JSON): its name, description, length and price, and the
	/// button that starts booking it.
	/// </summary>
	public class ServiceDetailFragment : AndroidX.Fragment.App.Fragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var llRoot = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
			var tvDetail = new ThemeTextView(Activity);
			llRoot.AddView(tvDetail);
			var btnBook = new LoadingButton(Activity) { Text = Labels.appt_bookApptBtn, IsPrimary = true, Visibility = ViewStates.Gone };
			llRoot.AddView(btnBook);

			// Only the id is kept from the argument; everything shown is fetched fresh below. A
			// missing argument parses "{}" instead.
			long serviceId = Newtonsoft.Json.JsonConvert.DeserializeObject<SharedCore.Domain.APPService>(Arguments?.GetString("service") ?? "{}")?.ServiceId ?? 0;
			System.Threading.ThreadPool.QueueUserWorkItem(async state =>
			{
				var service = (await DataHelper.GetServices(BookItApp.Auth)).FirstOrDefault(x => x.ServiceId == serviceId);
				// If the fragment has no Activity by then, the update is skipped.
				Activity?.RunOnUiThread(() =>
				{
					// With no match, the text stays empty and the book button stays gone.
					if (service == null) { return; }
					tvDetail.Text = $"{service.Name}\n{service.Description}\n{StringFormatHelper.GetTimeLength(service.LengthMins)}  {StringFormatHelper.GetCurrency(service.Price)}";
					btnBook.Visibility = ViewStates.Visible;
					btnBook.Click += async (s, e) =>
					{
						btnBook.ShowLoading();
						// The wizard gets the service from this single-item fetch, while the
						// category id comes from the list entry.
						var biService = await DataHelper.GetService(BookItApp.Auth, serviceId);
						btnBook.HideLoading();
						AWHelper.OpenWizard(Activity, new WizardBundle { State = SharedCore.Enums.AWStates.CreateServiceAppointment, PreSelectedService = biService, CategoryId = service.ServiceCategoryId });
					};
				});
			});
			return llRoot;
		}
	}
}
