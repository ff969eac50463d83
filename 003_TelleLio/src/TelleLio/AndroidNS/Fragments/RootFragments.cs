using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace TelleLio.AndroidNS.fragments
{
	/// <summary>
	/// A tab of the home screen: a frame (its container id) that the tab's pages replace one
	/// another in, starting with the tab's first page.
	/// </summary>
	public abstract class RootTabFragment : Fragment
	{
		protected abstract int ContainerId { get; }
		protected abstract Fragment CreateFirstPage();

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return new FrameLayout(Activity) { Id = ContainerId };
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			if (savedInstanceState == null)
			{
				FragmentManager.BeginTransaction().Replace(ContainerId, CreateFirstPage()).Commit();
			}
		}
	}

	/// Home tab: the company's home page; NavigationHelper pages open in its fragment_container.
	public class RootFragment : RootTabFragment
	{
		protected override int ContainerId => Resource.Id.fragment_container;
		protected override Fragment CreateFirstPage() => new HomeFragment();
	}

	public class RootAppointmentsFragment : RootTabFragment
	{
		protected override int ContainerId => Resource.Id.content_container;
		protected override Fragment CreateFirstPage() => new AppointmentFragment();
	}

	/// Services tab: the categories; the services pages open in its fragment_container_services.
	public class RootServicesFragment : RootTabFragment
	{
		protected override int ContainerId => Resource.Id.fragment_container_services;
		protected override Fragment CreateFirstPage() => new CategoriesFragment();
	}

	/// Chat tab: the appointments, each opening its details with the chat.
	public class RootChatListFragment : RootTabFragment
	{
		protected override int ContainerId => Resource.Id.frag_container;
		protected override Fragment CreateFirstPage() => new AppointmentFragment();
	}

	public class RootClassesFragment : RootTabFragment
	{
		protected override int ContainerId => Resource.Id.flClassesContainer;
		protected override Fragment CreateFirstPage() => new ClassesFragment();
	}
}
