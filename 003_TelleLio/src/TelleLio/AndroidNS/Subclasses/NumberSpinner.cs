using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// A number picked between MinimumValue and MaximumValue from a drop-down. The change delegate
	/// gets the new number with the id of the object the spinner stands for.
	/// </summary>
	[Register("telleLio.androidNS.NumberSpinner")]
	public class NumberSpinner : Spinner
	{
		long mObjectId;
		INumberSpinnerChangeDelegate mChangeDelegate;

		public long MinimumValue { get; set; } = 0;
		public long MaximumValue { get; set; } = 10;
		public long CurrentValue { get; private set; }

		public NumberSpinner(Context context) : base(context) { Init(); }
		public NumberSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
		public NumberSpinner(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { Init(); }

		void Init()
		{
			ItemSelected += (s, e) =>
			{
				long value = MinimumValue + e.Position;
				if (value != CurrentValue)
				{
					CurrentValue = value;
					mChangeDelegate?.NumberChanged(mObjectId, value);
				}
			};
		}

		public void SetObjectId(long pObjectId)
		{
			mObjectId = pObjectId;
		}

		public void SetChangeDelegate(INumberSpinnerChangeDelegate pDelegate)
		{
			mChangeDelegate = pDelegate;
		}

		public void SetValue(long pValue)
		{
			CurrentValue = pValue;
			if (Adapter != null && pValue >= MinimumValue && pValue <= MaximumValue)
			{
				SetSelection((int)(pValue - MinimumValue));
			}
		}

		/// Fills the drop-down with MinimumValue .. MaximumValue and selects the current value.
		public void EnableDropDown(Context pContext = null)
		{
			if (CurrentValue < MinimumValue) { CurrentValue = MinimumValue; }
			if (MaximumValue < MinimumValue) { MaximumValue = MinimumValue; }
			var values = Enumerable.Range(0, (int)(MaximumValue - MinimumValue + 1)).Select(x => (MinimumValue + x).ToString()).ToList();
			Adapter = new ArrayAdapter<string>(pContext ?? Context, Android.Resource.Layout.SimpleSpinnerDropDownItem, values);
			SetValue(CurrentValue);
		}
	}
}
