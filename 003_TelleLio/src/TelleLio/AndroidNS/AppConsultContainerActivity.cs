/*
 * Hosts an AppConsultFragment for one consultation that is passed in as JSON. OpenActivity
 * serializes the BIServiceConsultation into the "consult" extra. OnCreate deserializes it, adds
 * the fragment only when a consultation was recovered, and sets up the themed toolbar, whose back
 * icon finishes the screen. OnResume forwards the resume to the fragment if one was created.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using BookItCore;
using Newtonsoft.Json;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Consultation Details", Theme = "@style/MyAppTheme", WindowSoftInputMode = SoftInput.AdjustPan, ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class AppConsultContainerActivity : BaseActivity
    {
        /// <summary>
        /// Stays null when no consultation could be read, and the content frame is then left empty.
        /// </summary>
        public AppConsultFragment mPage;
        public static void OpenActivity(Context pCtx, BIServiceConsultation pItem)
        {
            Intent intent = new Intent(pCtx, typeof(AppConsultContainerActivity));
            // JsonConvert turns a null item into the text "null", and OnCreate checks for that
            // text.
            intent.PutExtra("consult", JsonConvert.SerializeObject(pItem));
            pCtx.StartActivity(intent);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);

            SetContentView(Resource.Layout.activity_consult_container);

            string consultant = Intent.GetStringExtra("consult");

            BIServiceConsultation consult = null;
            // A missing extra and the literal "null" both leave consult null, so no fragment is
            // added.
            if (!string.IsNullOrEmpty(consultant) && consultant != "null")
            {
                consult = JsonConvert.DeserializeObject<BIServiceConsultation>(consultant);
            }

            if (consult != null)
            {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                mPage = new AppConsultFragment(consult);
                transaction.Replace(Resource.Id.contentFrame, mPage, "Consult");
                transaction.Commit();
            }


            //Set Theme
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.Title = "";

            ThemeTextView tvNavTitle = FindViewById<ThemeTextView>(Resource.Id.tvNavTitle);
            tvNavTitle.Type = LabelType.Subtitle;
            tvNavTitle.Text = AppLocalization.Labels.menu_consultation;
            
            var imgNavIcon = (View)FindViewById<ImageView>(Resource.Id.imgNavBack);
            imgNavIcon.Clickable = true;
            imgNavIcon.Enabled = true;
            imgNavIcon.Click += (s, e) =>
            {
                Finish();
            };

            ThemeHelper.SetViewColors(this, theme.NavBarColor, theme.NavBarTextColor, toolbar);
        }
        protected override void OnResume()
        {
            base.OnResume();
            // The null-conditional call is needed because mPage is set only when the extra held a
            // consultation.
            mPage?.OnResume();
        }
    }
}
