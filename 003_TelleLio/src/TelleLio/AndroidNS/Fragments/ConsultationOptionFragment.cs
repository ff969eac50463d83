/*
 * Dialog fragment that only inflates the consultation option layout, with no logic or state of its
 * own.
 */
using Android.App;
using Android.OS;
using Android.Views;

namespace TelleLio.AndroidNS.fragments
{
    public class ConsultationOptionFragment : DialogFragment
    {

        public ConsultationOptionFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.fragment_consultationoption, container, false);
            return view;
        }

        
    }
}
