/*
 * Gives fragments a common base: the activity-result and permission-result overrides only pass
 * through to the AndroidX Fragment, and OnPauseFragment and OnResumeFragment are empty virtual
 * hooks for subclasses to fill.
 */
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;

namespace TelleLio.AndroidNS.fragments
{
    public class BaseFragment : Fragment
    {
        #region Public Constructors

        public BaseFragment()
        {
        }

        #endregion

        #region Public Methods

        public override void OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Not part of the Android lifecycle, so it runs only when some caller invokes it; the same
        /// holds for OnResumeFragment.
        /// </summary>
        public virtual void OnPauseFragment()
        {
        }

        #endregion

        public virtual void OnResumeFragment()
        {
        }

    }
}
