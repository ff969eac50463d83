/*
 * Displays an appointment's pricing rows in a list. The data arrives through the parameterized
 * constructor, OnCreate builds the adapter once the activity is available, and OnViewCreated hands
 * it to the list view.
 */
using Android.App;
using Android.OS;
using Android.Views;
using TelleLio.AndroidNS.Helpers;
using SharedCore.Domain;
using System.Collections.Generic;
using SharedCore.Enums;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Graphics.Drawables;
using TelleLio.AndroidNS.Adapters;
using Android.Widget;
using Android.Content.Res;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// Hosts the appointment pricing layout. Its items, payment flag, status and payment method go
    /// to a PricingAdapter that is built when the fragment is created.
    /// </summary>
    public class AppointmentPricingFragment : AndroidX.Fragment.App.Fragment
    {
        private PricingAdapter mAdapter = null;
        private Activity mActivity;
        private View layout;
        private ViewGroup mParentContainer = null;
        private bool mInitLoadDone = false;

        private ListView lvItems;

        private List<APPPricingDetails> mItems;
        private bool mPaymentIsReqd = true;
        private long mStatus = 0;
        private APPPaymentMethod mPaymentMethod = null;

        public AppointmentPricingFragment() : base()
        {
        }

        /// <summary>
        /// If the optional arguments are left out, payment is marked as required, status is 0 and
        /// there is no payment method.
        /// </summary>
        public AppointmentPricingFragment(List<APPPricingDetails> pItems, bool pPaymentIsReqd = true, long pStatus = 0, APPPaymentMethod pPaymentMethod = null) : base()
        {
            mItems = pItems;
            mPaymentIsReqd = pPaymentIsReqd;
            mStatus = pStatus;
            mPaymentMethod = pPaymentMethod;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
            // With the parameterless constructor mItems stays null, so no adapter is built and the
            // list later receives a null adapter and shows no rows.
            if (mItems != null)
                mAdapter = new PricingAdapter(Activity, mItems, mPaymentIsReqd, mStatus, mPaymentMethod);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // This inflation uses container for layout parameters without attaching to it,
            // and the same view is returned.
            layout = inflater.Inflate(Resource.Layout.item_appointments_pricing, container, false);
            mParentContainer = container;
            return layout;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            lvItems = view.FindViewById<ListView>(Resource.Id.lvItems);
            // OnCreate runs before OnViewCreated in the fragment lifecycle, so mAdapter is already
            // set when it is assigned here.
            lvItems.Adapter = mAdapter;
        }
    }
}
