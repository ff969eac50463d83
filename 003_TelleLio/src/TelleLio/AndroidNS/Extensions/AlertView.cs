/*
 * Builds a non-cancelable alert dialog from a vertical layout of title, message and a row of
 * buttons, with fonts and colours from BookItApp.Theme when it is set. Callers set the texts, type
 * and buttons, then call Show, which creates a new dialog around the same content view each time.
 * A button press dismisses the current dialog first and then runs that button's action.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace TelleLio.AndroidNS.Extensions
{
	/// <summary>
	/// The app's themed alert: a title, a message, an optional text field and a row of buttons.
	/// A button closes the alert, then runs its action.
	/// </summary>
	public class AlertView
	{
		public enum AlertType
		{
			Default, Info, Warning, Error, Success
		}

		public enum AlertButtonType
		{
			Default, Primary, Destructive
		}

		public class AlertButtonOption
		{
			public string Text;
			public AlertButtonType Type;
			public Action Action;
			/// <summary>
			/// Filled in by SetButtons with the Button it creates for this option.
			/// </summary>
			public Button Button;

			public AlertButtonOption(string pText, AlertButtonType pType, Action pAction)
			{
				Text = pText;
				Type = pType;
				Action = pAction;
			}
		}

		readonly Context mContext;
		readonly LinearLayout mContent, mButtons;
		readonly TextView tvTitle, tvMessage;
		AlertDialog mDialog;

		public bool IsOpened { get; set; }

		public AlertView(Context pContext)
		{
			mContext = pContext;
			mContent = new LinearLayout(pContext) { Orientation = Orientation.Vertical };
			tvTitle = new TextView(pContext);
			tvMessage = new TextView(pContext);
			mButtons = new LinearLayout(pContext) { Orientation = Orientation.Horizontal };
			mContent.AddView(tvTitle);
			mContent.AddView(tvMessage);
			mContent.AddView(mButtons);
			if (BookItApp.Theme != null)
			{
				tvTitle.Typeface = BookItApp.Theme.SubtitleFont;
				tvMessage.Typeface = BookItApp.Theme.TextFont;
			}
		}

		public void SetTitle(string pTitle) { tvTitle.Text = pTitle; }
		public void SetFormattedTitle(SpannableStringBuilder pTitle) { tvTitle.TextFormatted = pTitle; }
		public void SetMessage(string pMessage) { tvMessage.Text = pMessage; }
		public void SetFormattedMessage(SpannableStringBuilder pMessage) { tvMessage.TextFormatted = pMessage; }

		public void SetAlertType(AlertType pType)
		{
			var theme = BookItApp.Theme;
			// Without a theme, the title keeps whatever background it had.
			if (theme == null) { return; }
			Color color = pType switch
			{
				AlertType.Info => theme.BGInfo,
				AlertType.Warning => theme.BGWarning,
				AlertType.Error => theme.BGError,
				AlertType.Success => theme.BGSuccess,
				_ => theme.BGDefault
			};
			tvTitle.SetBackgroundColor(color);
		}

		/// Adds a text field under the message and returns it.
		public EditText AttachAlertTextView(AlertView pAlert, string pHint, Context pContext)
		{
			var et = new EditText(pContext ?? mContext) { Hint = pHint };
			// Inserts the field at the button row's index in pAlert, which pushes the buttons down
			// so the field sits under the message; a null pContext falls back to this alert's
			// context.
			pAlert.mContent.AddView(et, pAlert.mContent.IndexOfChild(pAlert.mButtons));
			return et;
		}

		public void SetButtons(List<AlertButtonOption> pButtons)
		{
			// Earlier buttons are removed, so each call replaces the whole row rather than adding
			// to it.
			mButtons.RemoveAllViews();
			foreach (var option in pButtons)
			{
				// Ids as an AlertDialog's own buttons: the first is button1, then button2, button3.
				var btn = new Button(mContext) { Text = option.Text, Id = Android.Resource.Id.Button1 + Math.Min(mButtons.ChildCount, 2) };
				if (option.Type == AlertButtonType.Primary && BookItApp.Theme != null)
				{
					btn.SetBackgroundColor(BookItApp.Theme.PrimaryColor);
					btn.SetTextColor(BookItApp.Theme.PrimaryTextColor);
				}
				else if (option.Type == AlertButtonType.Destructive)
				{
					btn.SetTextColor(Color.Red);
				}
				btn.Click += (s, e) =>
				{
					// The dialog is dismissed before the action runs; before Show, mDialog is null
					// and a press only runs the action.
					mDialog?.Dismiss();
					option.Action?.Invoke();
				};
				option.Button = btn;
				mButtons.AddView(btn);
			}
		}

		public void Show()
		{
			// With SetCancelable(false), neither the back key nor a tap outside closes the dialog;
			// only a button does.
			mDialog = new AlertDialog.Builder(mContext).SetView(mContent).SetCancelable(false).Create();
			mDialog.Show();
		}
	}
}
