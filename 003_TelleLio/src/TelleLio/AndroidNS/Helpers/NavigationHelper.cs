/*
 * Maps the integer page codes of HomeActivity's menu to screens. ChangePage switches on the code
 * and takes one of four actions. Most codes put a fragment into the passed AndroidX
 * FragmentTransaction and name a back stack entry. A few start an activity, open a company social
 * link, or run their own android.app fragment transaction. The code returns fragTx and never
 * commits it itself, so those fragment changes only take effect when the holder of fragTx commits
 * it.
 */
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.fragments;

namespace TelleLio.AndroidNS.Helpers
{
    public class NavigationHelper
    {
        /// <summary>
        /// Client pages use codes 1 to 21, staff pages use 100 to 152, logout uses 9000 and up, the
        /// inbox and test entries use 1000 and up, and external links use 2000 and up.
        /// </summary>
        public const int PAGE_HOME = 1;
        public const int PAGE_PHOTOS = 2;
        public const int PAGE_VIDEOS = 3;
        public const int PAGE_BLOG = 4;
        public const int PAGE_BLOG_INFO = 5;
        public const int PAGE_PROMOS = 6;
        public const int PAGE_APPOINTMENTS = 7;
        public const int PAGE_SERVICES = 8;
        public const int PAGE_PACKAGES = 9;
        public const int PAGE_SERVICE_DETAIL = 10;
        public const int PAGE_FEEDBACK = 11;
        public const int PAGE_PROFILE_EDIT = 12;
        public const int PAGE_PAYMENT_METHODS = 13;
        public const int PAGE_MY_PACKAGES = 14;
        public const int PAGE_ACTIVITY_HISTORY = 15;
        public const int PAGE_LOCATION_SELECTION_PROFILE = 16;
        public const int PAGE_CHANGE_PASSWORD = 17;
        public const int PAGE_FORMS = 18;
        public const int PAGE_PREFERENCES = 19;
        public const int PAGE_APPOINTMENT_HISTORY = 20;
        public const int PAGE_ACCOUNT_SUBMENU = 21;

        /// <summary>
        /// ChangePage has no case for this code, so passing it returns fragTx with nothing added.
        /// </summary>
        public const int PAGE_ADMIN_HOME = 100;

        public const int PAGE_ADMIN_UPLOAD = 150;
        public const int PAGE_ADMIN_POST = 151;
        public const int PAGE_ADMIN_POST_HISTORY = 152;

        /// <summary>
        /// Neither logout code has a case in ChangePage, so passing them changes nothing here.
        /// </summary>
        public const int PAGE_LOGOUT = 9000;
        public const int PAGE_LOGOUT_ALL = 9001;

        /// <summary>
        /// TEMP_TEST_PUSH and TEMP_TEXT_LOG have no case in ChangePage, so they also fall through
        /// and return fragTx unchanged.
        /// </summary>
        public const int TEMP_TEST_PUSH = 1000;
        public const int PAGE_INBOX = 1001;
        public const int TEMP_TEXT_LOG = 1002;

        public const int LINK_COMPANY_INSTAGRAM = 2001;
        public const int LINK_COMPANY_FACEBOOK = 2002;
        public const int LINK_COMPANY_TIKTOK = 2003;

        /**
         * Changing fragment
         */
        public static FragmentTransaction ChangePage(int page, Android.OS.Bundle bundle, FragmentTransaction fragTx, HomeActivity homeActivity)
        {
            // Any code without a case falls through and returns fragTx untouched.
            switch (page)
            {
                case PAGE_HOME:
                    {
                        HomeFragment fragment = new HomeFragment();
                        // A null name with the inclusive flag pops every entry. Doing this on both
                        // fragment managers clears the old android.app stack and the AndroidX
                        // stack right away, before fragTx is committed.
                        homeActivity.FragmentManager.PopBackStackImmediate(null, Android.App.PopBackStackFlags.Inclusive);
                        homeActivity.SupportFragmentManager.PopBackStackImmediate(null, AndroidX.Fragment.App.FragmentManager.PopBackStackInclusive);
                        // Home is not added to the back stack, so after the pops it is the root
                        // screen and Back leaves it.
                        fragTx.Replace(Resource.Id.fragment_container, fragment);
                        break;
                    }
                case PAGE_PHOTOS:
                    {
                        PhotosFragment fragment = new PhotosFragment();
                        // Every fragment page except appointments gets the caller's bundle as its
                        // Arguments. It then replaces fragment_container and adds a named back
                        // stack entry, so Back returns to the previous page.
                        fragment.Arguments = bundle;
                        fragTx.Replace(Resource.Id.fragment_container, fragment);
                        fragTx.AddToBackStack("photos");
                        break;
                    }
                case PAGE_VIDEOS:
                    {
                        VideosFragment fragment = new VideosFragment();
                        fragment.Arguments = bundle;
                        fragTx.Replace(Resource.Id.fragment_container, fragment);
                        fragTx.AddToBackStack("videos");
                        break;
                    }
                case PAGE_BLOG:
                    {
                        BlogFragment fragment = new BlogFragment();
                        fragment.Arguments = bundle;
                        fragTx.Replace(Resource.Id.fragment_container, fragment);
                        fragTx.AddToBackStack("blogs");
                        break;
                    }
                case PAGE_BLOG_INFO:
                    {
                        BlogInfoFragment fragment = new BlogInfoFragment();
                        fragment.Arguments = bundle;
                        fragTx.Replace(Resource.Id.fragment_container, fragment);
                        fragTx.AddToBackStack("blogInfo");
                        break;
                    }
                case PAGE_PROMOS:
                    {
                        PromosFragment fragment = new PromosFragment();
                        fragment.Arguments = bundle;
                        fragTx.Replace(Resource.Id.fragment_container, fragment);
                        fragTx.AddToBackStack("promos");
                        break;
                    }
                case PAGE_APPOINTMENTS:
                    {
                        // This page ignores the bundle passed in.
                        AppointmentFragment fragment = new AppointmentFragment();
                        fragTx.Replace(Resource.Id.fragment_container, fragment);
                        fragTx.AddToBackStack("appointments");
                        break;
                    }
                case PAGE_SERVICES:
                    {
                        ServicesFragment fragment = new ServicesFragment();
                        fragment.Arguments = bundle;
                        // The services, packages and service detail pages use
                        // fragment_container_services rather than fragment_container, so that
                        // container must exist in the current layout.
                        fragTx.Replace(Resource.Id.fragment_container_services, fragment);
                        fragTx.AddToBackStack("services");
                        break;
                    }
                case PAGE_PACKAGES:
                    {
                        PackagesFragment fragment = new PackagesFragment();
                        fragment.Arguments = bundle;
                        fragTx.Replace(Resource.Id.fragment_container_services, fragment);
                        fragTx.AddToBackStack("packages");
                        break;
                    }
                case PAGE_SERVICE_DETAIL:
                    {
                        ServiceDetailFragment fragment = new ServiceDetailFragment();
                        fragment.Arguments = bundle;
                        fragTx.Replace(Resource.Id.fragment_container_services, fragment);
                        fragTx.AddToBackStack("serviceDetail");
                        break;
                    }
                case PAGE_PROFILE_EDIT:
                    {
                        ProfileFragment fragment = new ProfileFragment();
                        fragment.Arguments = bundle;
                        fragTx.Replace(Resource.Id.fragment_container, fragment);
                        fragTx.AddToBackStack("profileedit");
                        break;
                    }
                case PAGE_PAYMENT_METHODS:
	                {
                        //NOTE: this used to be fragmenet, but now just gotta fire up a new activity
                        Android.Content.Intent newActivity = new Android.Content.Intent(homeActivity, typeof(PaymentMethodsActivity));
                        // Opening payment methods starts a separate activity and adds nothing to
                        // fragTx.
                        homeActivity.StartActivity(newActivity);
                        break;
                    }
                case PAGE_LOCATION_SELECTION_PROFILE:
                {
                    LocationSelectionFragment fragment = new LocationSelectionFragment();
                    fragment.Arguments = bundle;
                    fragTx.Replace(Resource.Id.fragment_container, fragment);
                    fragTx.AddToBackStack("locationselect");
                    break;
                }
                case PAGE_MY_PACKAGES:
                {
                    MyPackagesFragment fragment = new MyPackagesFragment();
                    fragment.Arguments = bundle;
                    fragTx.Replace(Resource.Id.fragment_container, fragment);
                    fragTx.AddToBackStack("mypackages");
                    break;
                }
                case PAGE_CHANGE_PASSWORD:
                {
                    ChangePasswordFragment fragment = new ChangePasswordFragment();
                    fragment.Arguments = bundle;
                    fragTx.Replace(Resource.Id.fragment_container, fragment);
                    fragTx.AddToBackStack("changePassword");
                    break;
                }
                case PAGE_FORMS:
                {
                    FormsFragment fragment = new FormsFragment();
                    fragment.Arguments = bundle;
                    fragTx.Replace(Resource.Id.fragment_container, fragment);
                    fragTx.AddToBackStack("forms");
                    break;
                }
                case PAGE_PREFERENCES:
                {
                    PreferencesFragment fragment = new PreferencesFragment();
                    fragment.Arguments = bundle;
                    fragTx.Replace(Resource.Id.fragment_container, fragment);
                    fragTx.AddToBackStack("preferences");
                    break;
                }
                case PAGE_ACTIVITY_HISTORY:
                {
                    ActivityHistoryFragment fragment = new ActivityHistoryFragment();
                    fragment.Arguments = bundle;
                    fragTx.Replace(Resource.Id.fragment_container, fragment);
                    fragTx.AddToBackStack("history");
                    break;
                }
                case PAGE_APPOINTMENT_HISTORY:
                {
                    AppointmentHistoryFragment fragment = new AppointmentHistoryFragment();
                    fragment.Arguments = bundle;
                    fragTx.Replace(Resource.Id.fragment_container, fragment);
                    fragTx.AddToBackStack("apptHistory");
                    break;
                }
                case PAGE_FEEDBACK:
                {
                    FeedbackFragment fragment = new FeedbackFragment();
                    fragment.Arguments = bundle;
                    fragTx.Replace(Resource.Id.fragment_container, fragment);
                    fragTx.AddToBackStack("feedback");
                    break;
                }
                case PAGE_ACCOUNT_SUBMENU:
                {
                    AccountSubmenuFragment fragment = new AccountSubmenuFragment();
                    fragment.Arguments = bundle;
                    fragTx.Replace(Resource.Id.fragment_container, fragment);
                    fragTx.AddToBackStack("acctSubmenu");
                    break;
                }
                      
                case PAGE_ADMIN_UPLOAD:
                case PAGE_ADMIN_POST:
                case PAGE_ADMIN_POST_HISTORY:
                case PAGE_INBOX:
                {
                    // The staff pages are android.app fragments on the activity's own manager, whose back
                    // stack HomeActivity.IvMenuLogo_Click and PAGE_HOME pop.
                    Android.App.Fragment fragment = page == PAGE_ADMIN_UPLOAD ? new AdminUploadPopup() : page == PAGE_ADMIN_POST ? new AdminPostFragment()
                        : page == PAGE_ADMIN_POST_HISTORY ? new AdminPostHistoryFragment() : new InboxFragment();
                    fragment.Arguments = bundle;
                    // This transaction is committed at once and is separate from fragTx, which is
                    // returned unchanged for these pages.
                    homeActivity.FragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, fragment).AddToBackStack(null).Commit();
                    break;
                }
                case LINK_COMPANY_INSTAGRAM:
                    {
                        // Each link case opens the matching company URL through
                        // StaticHelper.GoToLink and leaves fragTx unchanged.
                        StaticHelper.GoToLink(homeActivity, BookItApp.CurrentCompany.InstagramLink);
                        break;
                    }
                case LINK_COMPANY_FACEBOOK:
                    {
                        StaticHelper.GoToLink(homeActivity, BookItApp.CurrentCompany.FacebookPageLink);
                        break;
                    }
                case LINK_COMPANY_TIKTOK:
                    {
                        StaticHelper.GoToLink(homeActivity, BookItApp.CurrentCompany.TikTokProfileLink);
                        break;
                    }
            }

            // The returned transaction may hold no operations, as it does for activity, link,
            // staff and unknown codes.
            return fragTx;
        }
    }
}
