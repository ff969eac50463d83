using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// Themed button that can show that its action is running: while loading it is disabled and
	/// shows "..." in place of its text.
	/// </summary>
	[Register("telleLio.androidNS.LoadingButton")]
	public class LoadingButton : Button
	{
		string mText;
		bool mIsPrimary, mIsTextLink;

		public LoadingButton(Context context) : base(context) { }
		public LoadingButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public LoadingButton(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		/// The theme's primary colours; otherwise the button keeps its own.
		public bool IsPrimary
		{
			get { return mIsPrimary; }
			set
			{
				mIsPrimary = value;
				if (value && BookItApp.Theme != null)
				{
					SetBackgroundColor(BookItApp.Theme.PrimaryColor);
					SetTextColor(BookItApp.Theme.PrimaryTextColor);
				}
			}
		}

		/// Shown as a link: no background, the theme's link colour.
		public bool IsTextLink
		{
			get { return mIsTextLink; }
			set
			{
				mIsTextLink = value;
				if (value)
				{
					SetBackgroundColor(Color.Transparent);
					if (BookItApp.Theme != null) { SetTextColor(BookItApp.Theme.iOSLinkColor); }
				}
			}
		}

		public bool IsLoading => mText != null;

		public void ShowLoading()
		{
			if (mText == null)
			{
				mText = Text;
				Text = "...";
				Enabled = false;
			}
		}

		public void HideLoading()
		{
			if (mText != null)
			{
				Text = mText;
				mText = null;
				Enabled = true;
			}
		}
	}
}
