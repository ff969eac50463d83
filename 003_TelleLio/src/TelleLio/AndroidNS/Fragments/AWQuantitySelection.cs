/*
 * Lets the user pick a quantity for a multi-quantity service or class, as one page of a
 * step-by-step booking flow driven by AWController. SetupPage fills the prompt texts and the
 * spinner range from the controller's service, or else from its preselected class and schedule. It
 * can be reached from GetPrereqData or from OnViewCreated, and it does nothing until the views
 * exist. Pressing done copies the spinner value into AWController.mRequestItem.Qty and moves the
 * flow forward. ShouldShowPage decides from the same service-or-class data whether this page
 * appears at all.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Content.Res;
using Android.Util;
using Android.Provider;
using Java.IO;
using Android.Net;
using TelleLio.AndroidNS.Helpers;
using AndroidX.AppCompat.App;
using BookItCore.AppLocalization;
using TelleLio.Models.Models;
using SharedCore.Interfaces;

namespace TelleLio.AndroidNS.fragments
{
    public class AWQuantitySelection : AWFragment, IQuantityChangedDelegate
    {
        LoadingButton btnDone;
        ThemeTextView tvTitle;
        ThemeTextView tvDescription;
        NumberSpinner nsQty;
        Activity mActivity;

        /// <summary>
        /// Set only at the end of OnViewCreated; it lets SetupPage run safely when GetPrereqData
        /// arrives before the views have been looked up.
        /// </summary>
        bool mViewsInitialized;

        /// <summary>
        /// DO NOT DELETE
        /// </summary>
        public AWQuantitySelection() : base() { }

        /// <summary>
        /// Binds the page to its flow controller and keeps the activity for UI-thread posting until
        /// OnCreate replaces it with the attached Activity.
        /// </summary>
        public AWQuantitySelection(WizardActivity pInstanceActivity) : base(pInstanceActivity)
        {
            AWController = pInstanceActivity;
            this.mActivity = pInstanceActivity;
            WizardTitle = Labels.appt_ChooseAddOns;
        }

        public void ChangedQuantity(BIAddOn pItem, long pQty)
        {
           
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Re-reads the host activity, so instances built with the parameterless constructor
            // also have one for RunOnUiThread.
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return inflater.Inflate(Resource.Layout.fragment_aw_multie_pick, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var activity = (AppCompatActivity)Activity;
            var theme = BookItApp.Theme;


            tvTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvTitle);
            tvTitle.Type = LabelType.Subtitle;

            tvDescription = view.FindViewById<ThemeTextView>(Resource.Id.tvInstruction);
            nsQty = view.FindViewById<NumberSpinner>(Resource.Id.nsQty);


            btnDone = view.FindViewById<LoadingButton>(Resource.Id.btnDone);
            btnDone.Text = Labels.common_doneBtn;
            btnDone.IsPrimary = true;
            // The chosen quantity is written to the shared request item before GoNext, so the
            // following pages already see it.
            btnDone.Click += (s, e) =>
            {
                AWController.mRequestItem.Qty = (int)nsQty.CurrentValue;
                AWController.GoNext();
            };

            mViewsInitialized = true;
            // Called here as well as from GetPrereqData, so the page fills in whichever of the two
            // happens last.
            SetupPage();
        }

        /// <summary>
        /// Setup here is synchronous; the returned task is already complete.
        /// </summary>
        public override Task GetPrereqData()
        {
            SetupPage();
            return Task.CompletedTask;
        }

        void SetupPage()
        {
            if (mViewsInitialized == true)
            {
                // Posted to the UI thread because GetPrereqData may be called off it.
                mActivity.RunOnUiThread(delegate ()
                {
                    // A service takes precedence: the class branch is used only when there is no
                    // service and both the class and its schedule are set; otherwise the page is
                    // left unfilled.
                    if (AWController.mService != null)
                    {
                        tvDescription.Text = AWController.mService.QtyPromptMessage;
                        tvTitle.Text = AWController.mService.QtyPromptLabel;
                        // Missing limits default to 1; for example MinQty null and MaxQty 5 gives
                        // a spinner at 1 with range 1 to 5, and MaxQty null fixes the range at 1
                        // to 1.
                        nsQty.SetValue(AWController.mService.MinQty ?? 1);
                        nsQty.MinimumValue = AWController.mService.MinQty ?? 1;
                        nsQty.MaximumValue = AWController.mService.MaxQty ?? 1;
                        nsQty.EnableDropDown();
                    }
                    else if (AWController.mPreSelectedClass != null && AWController.mPreSelectedClassSchedule != null)
                    {
                        tvDescription.Text = AWController.mPreSelectedClass.QtyPromptMessage;
                        tvTitle.Text = AWController.mPreSelectedClass.QtyPromptLabel;
                        nsQty.SetValue(AWController.mPreSelectedClass.MinQty ?? 1);
                        nsQty.MinimumValue = AWController.mPreSelectedClass.MinQty ?? 1;
                        // For classes the upper bound is the schedule's free spots, not a
                        // configured maximum.
                        nsQty.MaximumValue = AWController.mPreSelectedClassSchedule.SpotsAvailable;
                        nsQty.EnableDropDown();
                    }
                });
            }
        }

        public override bool ShouldShowPage()
        {
            bool ret = false;
            if (AWController != null)
            {
                // Pages listed in the controller's skip set are hidden no matter what the data
                // says.
                if (!AWController.mSkipPages.Contains(typeof(AWQuantitySelection)))
                {
                    if (AWController.mService != null)
                    {
                        ret = AWController.mService.IsMultiQtyService;
                    }
                    else if (AWController.mPreSelectedClass != null && AWController.mPreSelectedClassSchedule != null)
                    {
                        // A class with only one free spot skips this page, since the only possible
                        // quantity is 1.
                        ret = (AWController.mPreSelectedClass.IsMultiQtyService && AWController.mPreSelectedClassSchedule.SpotsAvailable > 1);
                    }
                }
            }
            return ret;
        }
    }
}
