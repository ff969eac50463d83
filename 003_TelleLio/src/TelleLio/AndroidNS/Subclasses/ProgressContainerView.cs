/*
 * Inflates a loading panel with a label and a progress bar, and shows or hides the whole panel by
 * setting Visibility together with Alpha. ShowProgress resets the bar to zero and makes the panel
 * fully visible. HideProgress and FinishProgress both hide it, but only HideProgress also clears
 * the label and the bar.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TelleLio.AndroidNS.Subclasses
{
    public class ProgressContainerView : LinearLayout
    {
        Context mContext;
        View mRootView;

        ThemeTextView tvLoadingLabel;
        public ProgressBar pbProgress;
        string originalBGColor, originalProgressTintColor;

        public ProgressContainerView(Context context) : base(context)
        {
            init(context);
        }

        public ProgressContainerView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            init(context);
        }

        void init(Context context)
        {
            mContext = context;
            mRootView = View.Inflate(context, Resource.Layout.progressview, this);

            tvLoadingLabel = mRootView.FindViewById<ThemeTextView>(Resource.Id.tvLoadingLabel);
            tvLoadingLabel.Type = LabelType.SubtitleText;

            pbProgress = mRootView.FindViewById<ProgressBar>(Resource.Id.pbProgress);
        }

        /// <summary>
        /// Hides the panel but keeps its label and bar value, so a later ShowProgress overwrites
        /// them anyway.
        /// </summary>
        public void FinishProgress()
        {
            this.Alpha = 0;
            this.Visibility = ViewStates.Gone;
        }

        public void SetProgress(int currentProgress, bool animated)
        {
            if (pbProgress != null)
                pbProgress.Progress = currentProgress;
        }

        public void HideProgress()
        {
            tvLoadingLabel.Text = "";
            if (pbProgress != null)
                pbProgress.Progress = 0;
            this.Alpha = 0;
            this.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Clears the label and the bar but leaves visibility unchanged, unlike HideProgress.
        /// </summary>
        public void ResetProgress()
        {
            tvLoadingLabel.Text = "";
            if (pbProgress != null)
                pbProgress.Progress = 0;
        }

        public void ChangeProgressText(string progressText)
        {
            tvLoadingLabel.Text = progressText;
        }

        /// <summary>
        /// Alpha is restored to 1 because both hide methods set it to 0, and Visibility alone would
        /// leave the panel transparent.
        /// </summary>
        public void ShowProgress(string progressText)
        {
            tvLoadingLabel.Text = progressText;
            if (pbProgress != null)
                pbProgress.Progress = 0;
            this.Visibility = ViewStates.Visible;
            this.Alpha = 1;
        }
    }
}
