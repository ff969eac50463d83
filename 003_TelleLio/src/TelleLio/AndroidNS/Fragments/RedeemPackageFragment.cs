/*
 * Builds a small screen in code that shows the chosen package's name with a redeem button and a
 * cancel button. Redeem takes the parent appointment page's first appointment and passes it, along
 * with the button, the name view and the package, to that page's RedeemFromPackage. The screen
 * leaves the back stack only when that call returns true. Cancel always leaves it.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using BookItCore.AppLocalization;
using SharedCore.Domain;

namespace TelleLio.AndroidNS.fragments
{
	/// <summary>
	/// Offers to pay the appointment being booked with a package the customer bought: redeem
	/// applies it through the appointment page, then the screen closes.
	/// </summary>
	public class RedeemPackageFragment : AndroidX.Fragment.App.Fragment
	{
		readonly AppointmentDetailFragment mParent;
		readonly APPUserPackages mPackage;

		/// <summary>
		/// With this constructor mParent and mPackage stay null, so no package name is shown and
		/// redeem does nothing, because appt resolves to null.
		/// </summary>
		public RedeemPackageFragment() { }

		public RedeemPackageFragment(AppointmentDetailFragment pParent, APPUserPackages pPackage)
		{
			mParent = pParent;
			mPackage = pPackage;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var llRoot = new LinearLayout(Activity) { Orientation = Orientation.Vertical, Clickable = true };
			llRoot.SetBackgroundColor(Android.Graphics.Color.White);
			var tvPackage = new ThemeTextView(Activity) { Text = mPackage?.PackageName };
			llRoot.AddView(tvPackage);
			var btnRedeem = new LoadingButton(Activity) { Text = Labels.pkg_redeem_from_package_membership, IsPrimary = true };
			btnRedeem.Click += (s, e) =>
			{
				// Only the first appointment is used. A null parent or a null or empty list gives
				// null, and the screen stays open.
				var appt = mParent?.mAppointments?.Count > 0 ? mParent.mAppointments[0] : null;
				if (appt != null && mParent.RedeemFromPackage(appt, btnRedeem, tvPackage, true, mPackage))
				{
					ParentFragmentManager.PopBackStack();
				}
			};
			llRoot.AddView(btnRedeem);
			var btnCancel = new LoadingButton(Activity) { Text = Labels.common_cancel, IsTextLink = true };
			btnCancel.Click += (s, e) => ParentFragmentManager.PopBackStack();
			llRoot.AddView(btnCancel);
			return llRoot;
		}
	}
}
