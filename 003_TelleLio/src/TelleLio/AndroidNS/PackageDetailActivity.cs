/*
 * Hosts a package detail screen whose content is entirely a PackageDetailFragment. OpenActivity
 * stores the package and the optional user package in DataHelper's cache under the current user's
 * id. It sends only the purchased id, the showing flag, the forms list and the session id as
 * extras. OnCreate reads those extras back and passes them to the fragment, and Back closes the
 * whole activity.
 */
using System.Collections.Generic;
using AndroidX.Fragment.App;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Nfc;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Fragments;
using TelleLio.AndroidNS.Helpers;
using SharedCore.DataServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Package", Theme = "@style/MyAppTheme", Exported = false, WindowSoftInputMode = Android.Views.SoftInput.AdjustResize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PackageDetailActivity : WizardActivity
    {

        #region Private Variables
        private Button btnNavCount;
        private ListView lvPricing;
        private global::TelleLio.AndroidNS.LoadingButton btnPurchase;
        private global::TelleLio.AndroidNS.LoadingButton btnBookService;
        private global::TelleLio.AndroidNS.LoadingButton btnBookClass;
        private ThemeTextView tvPackageName;
        private ImageView ivPhoto;
        private Button btnIncludedItems;
        private ThemeTextView tvPrice;
        private ThemeTextView tvLabelLocation;
        private ThemeTextView tvLocationName;
        private ThemeTextView tvLabelExpires;
        private ThemeTextView tvExpiryDate;
        private ThemeTextView tvDescription;
        private ThemeTextView tvSubDescription;
        private ThemeTextView tvBillingInfo;
        private ThemeTextView tvCurrentCycle;
        public ThemeTextView mLastRedeemedLabel;
        public ThemeTextView mNextPaymentLabel;
        public ThemeTextView mLastPaymentLabel;
        public ThemeTextView mPaymentErrorLabel;
        public ThemeTextView mPurchaseDateLabel;
        private LinearLayout mPlanRenewalLayout;
        private Android.Widget.TextView mPlanRenewalLabel;
        private LinearLayout mPlanLengthLayout;
        private Android.Widget.TextView mPlanLengthLabel;
        private ImageView mPackageIcon;
        private LinearLayout mStatusView;
        private ThemeTextView mStatusLabel;
        private RelativeLayout mllFormsContainer;
        private ProgressDialog mProgressDialog;

        private APPUser mUser;
        public APPPackage mPackage;
        public APPUserPackages mUserPackage;
        private PricingAdapter mAdapter;
        private List<string> newItemSummary;
        private bool IsUserPackage;
        
        private APPPaymentMethod mSelectedPaymentMethod;
        public bool mShowingPurchasedPackage;
        private long mPurchasedLocationId;
        private List<string> FormsList;
        public string sessionId;
        #endregion

        #region Constants
        const int RESULT_SELECT_CLASS = 0;
        const int RESULT_SELECT_LOCATION = 1;
        const int RESULT_SELECT_PAYMENT = 2;
        #endregion

        #region Static Methods
        /// <summary>
        /// BookItApp.Auth must be set before this is called, because its UserId is saved with each
        /// cached object. A null pUserPackage means nothing is written under its key. pFormsList
        /// may be null and is put into the Intent as it is.
        /// </summary>
        public static void OpenActivity(Context pCtx, APPPackage pPackage, long pPurchasedPackageId, APPUserPackages pUserPackage = null, bool pShowingPurchasedPackage = false, List<string> pFormsList = null, string pSessionId = "")
        {
            Intent intent = new Intent(pCtx, typeof(PackageDetailActivity));

            DataHelper.SaveCachedData(pPackage, "bundle_viewPackage", BookItApp.Auth.UserId);
            if (pUserPackage != null)
            {
                DataHelper.SaveCachedData(pUserPackage, "bundle_viewUserPackage", BookItApp.Auth.UserId);
            }
            intent.PutStringArrayListExtra("formsList", pFormsList);
            intent.PutExtra("purchasedPackageId", pPurchasedPackageId);
            intent.PutExtra("showingPurchasedPackage", pShowingPurchasedPackage);
            intent.PutExtra("sessionId", pSessionId);

            pCtx.StartActivity(intent);
        }
        #endregion

        #region Public Methods
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);

            this.SetContentView(Resource.Layout.activity_package_detail);

            var listForms = this.Intent.GetStringArrayListExtra("formsList");            
            // When the extras are missing these default to 0 and false, and sessionId comes back
            // null.
            long purchasedPackageId = this.Intent.GetLongExtra("purchasedPackageId", 0);
            bool showingPurchasedPackage = this.Intent.GetBooleanExtra("showingPurchasedPackage", false);
            this.sessionId = this.Intent.GetStringExtra("sessionId");
            

            // The fragment receives every value through its constructor; apart from sessionId, the
            // activity keeps none of them.
            var packageDetailFragment = new fragments.PackageDetailFragment(purchasedPackageId, showingPurchasedPackage, listForms, sessionId);
            AndroidX.Fragment.App.FragmentTransaction tx = SupportFragmentManager.BeginTransaction();
            tx.Add(Resource.Id.main_fragment, packageDetailFragment, "packageDetailFragment");
            // The transaction goes on the back stack under "client", but the OnKeyDown override
            // below closes the activity on Back rather than popping it and leaving the container
            // empty.
            tx.AddToBackStack("client");
            tx.Commit();
        }        

        /// <summary>
        /// Back is handled at key-down by finishing the activity. Any other key returns false
        /// without calling the base method, so it counts as not handled here.
        /// </summary>
        public override bool OnKeyDown([Android.Runtime.GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            if (keyCode == Android.Views.Keycode.Back)
            {
                this.Finish();
                return true;
            }
            return false;
        }
        #endregion
    }
}
