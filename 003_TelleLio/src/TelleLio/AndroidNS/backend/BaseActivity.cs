using Android.App;
using Android.Content;
using Android.Webkit;
using AndroidX.AppCompat.App;
using TelleLio.AndroidNS.Helpers;

namespace TelleLio.AndroidNS.backend
{
	/// <summary>
	/// Base of the app's activities: keeps the application's current activity and delivers the
	/// file picked for a web page's file chooser.
	/// </summary>
	public class BaseActivity : AppCompatActivity
	{
		/// Pages that HomeActivity.SetCurrentPage opens.
		public static class Pages
		{
			public const int Services = NavigationHelper.PAGE_SERVICES;
			public const int Packages = NavigationHelper.PAGE_PACKAGES;
		}

		/// Home pages that the booking steps open.
		public enum AppointmentWizardView
		{
			Services = NavigationHelper.PAGE_SERVICE_DETAIL
		}

		public IValueCallback mUploadMessage;
		public readonly int WEBVIEW_FILECHOOSER_RESULTCODE = 1001;

		/// <summary>
		/// Called from each activity's OnCreate: makes it the activity that the application and the
		/// web views work with.
		/// </summary>
		public void RegisterSubclass(BaseActivity pActivity)
		{
			BookItApp.BaseActivity = pActivity;
			BookItApp.CurrentActivity = pActivity;
		}

		protected override void OnResume()
		{
			base.OnResume();
			RegisterSubclass(this);
		}

		/// <summary>
		/// The server asked for a valid email (RequireValidEmail): asks for it, saves it with
		/// UpdateMyEmail and hands pAction whether it was saved; with pCancelable, Cancel hands false.
		/// </summary>
		public void PromptEmailForAction(Action<bool> pAction, bool pCancelable)
		{
			RunOnUiThread(() =>
			{
				var alert = new AlertView(this);
				alert.SetTitle(AppLocalization.Messages.usr_toAddEmail);
				alert.SetMessage(AppLocalization.Messages.common_emailRequired);
				var etEmail = alert.AttachAlertTextView(alert, AppLocalization.Labels.common_email, this);
				var buttons = new List<AlertView.AlertButtonOption>();
				if (pCancelable)
				{
					buttons.Add(new AlertView.AlertButtonOption(AppLocalization.Labels.common_cancel, AlertView.AlertButtonType.Default, () => pAction(false)));
				}
				buttons.Add(new AlertView.AlertButtonOption(AppLocalization.Labels.common_ok, AlertView.AlertButtonType.Primary, () => SaveEmailForAction(etEmail.Text?.Trim(), pAction, pCancelable)));
				alert.SetButtons(buttons);
				alert.Show();
			});
		}

		async void SaveEmailForAction(string pEmail, Action<bool> pAction, bool pCancelable)
		{
			if (!SharedCore.Helpers.SharedStaticHelper.IsValidEmail(pEmail))
			{
				this.Alert(AppLocalization.Labels.common_email, AppLocalization.Messages.usr_email_invalid, () => PromptEmailForAction(pAction, pCancelable));
				return;
			}
			var ret = await SharedCore.WebServices.WebHandler.Instance.UpdateMyEmail(BookItApp.Auth, pEmail);
			bool saved = ret != null && ret.Success;
			RunOnUiThread(() =>
			{
				if (saved && BookItApp.CurrentUser != null)
				{
					BookItApp.CurrentUser.EmailAddress = pEmail;
				}
				else if (!saved)
				{
					this.Alert(AppLocalization.Labels.common_requestFailed, ret?.Message);
				}
				pAction(saved);
			});
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (requestCode == WEBVIEW_FILECHOOSER_RESULTCODE && mUploadMessage != null)
			{
				mUploadMessage.OnReceiveValue(resultCode == Result.Ok ? data?.Data : null);
				mUploadMessage = null;
			}
		}
	}
}

namespace TelleLio.AndroidNS
{
	/// Menu entries; each value is the NavigationHelper page it opens.
	public enum MobilePages
	{
		Feedback = NavigationHelper.PAGE_FEEDBACK,
		EditUserAccount = NavigationHelper.PAGE_PROFILE_EDIT,
		PayMethods = NavigationHelper.PAGE_PAYMENT_METHODS,
		MyPackages = NavigationHelper.PAGE_MY_PACKAGES,
		Notifications = NavigationHelper.PAGE_ACTIVITY_HISTORY,
		Forms = NavigationHelper.PAGE_FORMS,
		OrderHistory = NavigationHelper.PAGE_APPOINTMENT_HISTORY,
		Account = NavigationHelper.PAGE_ACCOUNT_SUBMENU
	}

	/// Payment method types as APPPaymentMethod.Type holds them (the PaymentType numbers).
	public enum AppPaymentMethodTypes : long
	{
		Card = TelleLio.Models.Enums.PaymentType.Stripe,
		Paypal = TelleLio.Models.Enums.PaymentType.PayPal,
		ApplePay = 5
	}

	public enum PymtMethodType : long
	{
		card = AppPaymentMethodTypes.Card,
		paypal = AppPaymentMethodTypes.Paypal
	}

	/// The app's own user name and password login (AccountTypes.RegisteredUser).
	public enum LoginAccountType
	{
		BI = 1
	}

	public enum AuthenticationMethods
	{
		Local = LoginAccountType.BI
	}

	public static class BaseActivityExtensions
	{
		/// The app's loading dialog, shown at once (StaticHelper.GetLoadingDialog).
		public static ProgressDialog GetLoadingDialog(this Context pContext)
		{
			return StaticHelper.GetLoadingDialog(pContext);
		}
	}
}
