using System.Threading.Tasks;
using SharedCore.Domain;

namespace TelleLio.AndroidNS.fragments
{
	/// <summary>
	/// A page of the booking wizard. AWHelper asks each page whether it shows, loads its data before
	/// it appears, and lets it commit its choice to the wizard's request item before moving on.
	/// </summary>
	public class AWFragment : AndroidX.Fragment.App.Fragment
	{
		public WizardActivity AWController;
		public string WizardTitle;

		public AWFragment() : base() { }

		public AWFragment(WizardActivity pInstanceActivity) : base()
		{
			AWController = pInstanceActivity;
		}

		/// The appointment item that the wizard is building.
		public APPAppointmentItem AWRequestItem => AWController?.mRequestItem;

		/// The name the wizard finds a page by: "AWDateTime" for the date and time page, "AWReview"
		/// for the review page.
		public string Identifier { get; set; }

		public virtual bool ShouldShowPage()
		{
			return true;
		}

		/// Loads what the page needs before it is shown.
		public virtual Task GetPrereqData()
		{
			return Task.CompletedTask;
		}

		/// Commits the page's choices before the wizard moves on.
		public virtual Task GetNextData()
		{
			return Task.CompletedTask;
		}

		/// Runs when the wizard returns to this page from the next one.
		public virtual Task GetBackToPageData()
		{
			return Task.CompletedTask;
		}

		public virtual void OnResumeFragment() { }

		public virtual void OnPauseFragment() { }
	}
}
