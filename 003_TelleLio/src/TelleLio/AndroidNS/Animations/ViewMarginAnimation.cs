using Android.Views;
using Android.Views.Animations;

namespace TelleLio.AndroidNS.Animations
{
	/// <summary>
	/// Moves a view by animating its margins from their current values to the ones given to Set;
	/// a null margin is left as it is.
	/// </summary>
	public class ViewMarginAnimation : Animation
	{
		readonly View mView;
		int[] mFrom = new int[4];
		int?[] mTo = new int?[4];

		public ViewMarginAnimation(View pView)
		{
			mView = pView;
		}

		public void Set(int? pLeft, int? pTop, int? pRight, int? pBottom, long pDuration)
		{
			if (mView.LayoutParameters is ViewGroup.MarginLayoutParams lp)
			{
				mFrom = new[] { lp.LeftMargin, lp.TopMargin, lp.RightMargin, lp.BottomMargin };
			}
			mTo = new[] { pLeft, pTop, pRight, pBottom };
			Duration = pDuration;
		}

		protected override void ApplyTransformation(float interpolatedTime, Transformation t)
		{
			if (mView.LayoutParameters is ViewGroup.MarginLayoutParams lp)
			{
				int Step(int i) => mTo[i].HasValue ? mFrom[i] + (int)((mTo[i].Value - mFrom[i]) * interpolatedTime) : mFrom[i];
				lp.SetMargins(Step(0), Step(1), Step(2), Step(3));
				mView.LayoutParameters = lp;
			}
		}

		public override bool WillChangeBounds()
		{
			return true;
		}
	}
}
