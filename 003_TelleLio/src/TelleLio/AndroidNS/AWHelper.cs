/*
 * Runs a multi-page booking wizard on Android and the checks that decide whether an item can be
 * booked. OpenWizard packs a WizardBundle into Intent extras and per-user cache entries, then
 * starts WizardActivity. GetInitPages picks the ordered fragment list for the activity's state,
 * and ProcessNext and ProcessBack move the pager through it, passing over pages whose
 * ShouldShowPage returns false. TryBookingService reads the item's CanBeBooked result and then
 * books, offers or requires a consultation, or sends the user into a new wizard for prerequisite
 * services. SelectInStoreConsultation and SelectInAppConsultation fetch a service on a worker
 * thread and then reopen the wizard on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.ViewPager.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.fragments;
using BookItCore;
using BookItCore.AppLocalization;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using Newtonsoft.Json;
using SharedCore.AuthServices;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS
{
    public class AWHelper
    {
        private LocalAuth mAuth;

        /// <summary>
        /// The activity, pager and adapter are the state shared by the instance methods: pages are
        /// built from the activity's mState, and navigation maps fragments to pager indexes through
        /// the adapter.
        /// </summary>
        private WizardActivity mInitActivity;
        private ViewPager mPager;
        private MainPagerAdapter mPageAdapter;

        public AWHelper(WizardActivity pInitController, ViewPager pPager, MainPagerAdapter pAdapter)
        {
            mInitActivity = pInitController;
            mPager = pPager;
            mPageAdapter = pAdapter;
        }

        /// <summary>
        /// With a null bundle the wizard starts with no extras. Otherwise small values go into
        /// Intent extras, while whole objects are written with DataHelper.SaveCachedData under
        /// fixed key strings scoped to the current user id. WizardActivity has to read them back
        /// with the same keys and user id.
        /// </summary>
        public static void OpenWizard(Context pContext, WizardBundle pBundle)
        {
            Intent newAppointment = new Intent(pContext, typeof(WizardActivity));

            if (pBundle != null)
            {
                newAppointment.PutExtra("state", (int)pBundle.State);
                newAppointment.PutExtra("categoryId", pBundle.CategoryId);

                // Newtonsoft serializes a null SkipPages list to the text "null", so this extra is
                // present whenever a bundle is given.
                newAppointment.PutExtra("skip", JsonConvert.SerializeObject(pBundle.SkipPages));

                if (pBundle.PreSelectedService != null)
                {
                    // Photos are replaced with empty lists before caching. This changes the
                    // caller's service object as well, not a copy.
                    pBundle.PreSelectedService.Photos = new();

                    if (pBundle.PreSelectedService.PreRequisiteServices != null)
                    {
                        for (int i = 0; i < pBundle.PreSelectedService.PreRequisiteServices.Count; i++)
                        {
                            pBundle.PreSelectedService.PreRequisiteServices[i].Photos = new();
                        }
                    }
                }
                // This save runs whether or not a service was preselected, and so do the other
                // cache writes below.
                DataHelper.SaveCachedData(pBundle.PreSelectedService, "wizardBundle_preSelectedService", BookItApp.Auth.UserId);

                if (pBundle.PreSelectedClass != null)
                {
                    // For a class the staff photo is cleared, and prerequisite photos are emptied
                    // the same way as for a service.
                    pBundle.PreSelectedClass.StaffPhoto = null;

                    if (pBundle.PreSelectedClass.PreRequisiteServices != null)
                    {
                        for (int i = 0; i < pBundle.PreSelectedClass.PreRequisiteServices.Count; i++)
                        {
                            pBundle.PreSelectedClass.PreRequisiteServices[i].Photos = new();
                        }
                    }
                }
                DataHelper.SaveCachedData(pBundle.PreSelectedClass, "wizardBundle_preSelectedClass", BookItApp.Auth.UserId);

                DataHelper.SaveCachedData(pBundle.RescheduleDelegate, "wizardBundle_rescheduleDelegate", BookItApp.Auth.UserId);
                newAppointment.PutExtra("classSchedule", JsonConvert.SerializeObject(pBundle.PreSelectedClassSchedule));

                DataHelper.SaveCachedData(pBundle.RedeemFromPackage, "wizardBundle_redeemFromPackage", BookItApp.Auth.UserId);
                DataHelper.SaveCachedData(pBundle.PreSelectedAppointment, "wizardBundle_appointment", BookItApp.Auth.UserId);

                DataHelper.SaveCachedData(pBundle.PreSelectedBookingLocation, "wizardBundle_location", BookItApp.Auth.UserId);

                DataHelper.SaveCachedData(pBundle.MultiServiceDelegate, "wizardBundle_multiServiceDelegate", BookItApp.Auth.UserId);

                DataHelper.SaveCachedData(pBundle.Services, "wizardBundle_servicesSelection", BookItApp.Auth.UserId);

                // BookFromConsultId is always written when a bundle exists; the coupon and date
                // below are written only when they have values.
                newAppointment.PutExtra("fromConsultId", pBundle.BookFromConsultId);

                if (pBundle.PreSelectedDiscountId.HasValue)
                {
                    newAppointment.PutExtra("preSelectedCouponId", pBundle.PreSelectedDiscountId.Value);
                }

                if (pBundle.PreSelectedBookingDate.HasValue)
                {
                    // The date is passed as a JSON string, so the reader has to deserialize it
                    // back to the same type.
                    newAppointment.PutExtra("preSelectedDate", JsonConvert.SerializeObject(pBundle.PreSelectedBookingDate.Value));
                }
            }

            // Android requires the NewTask flag to start an activity from a Context that is not an
            // Activity.
            newAppointment.SetFlags(ActivityFlags.NewTask);
            pContext.StartActivity(newAppointment);
        }

        #region Page list config

        /// <summary>
        /// Returns the wizard pages in display order for the activity's current state, each built
        /// with the same activity. A state that is not listed gives an empty list. Example:
        /// RescheduleServiceAppointment gives two pages, date/time and then appointment detail.
        /// Pages that ShouldShowPage rejects stay in the list and are passed over during
        /// navigation.
        /// </summary>
        public List<AWFragment> GetInitPages()
        {
            List<AWFragment> allPages = new();

            switch (mInitActivity.mState)
            {
                case AWStates.CreateServiceAppointment:
                    allPages.Add(new CategoriesFragment(mInitActivity));
                    allPages.Add(new ServicesFragment(mInitActivity));
                    allPages.Add(new AWQuantitySelection(mInitActivity));

                    allPages.Add(new AWLocationFragment(mInitActivity));
                    allPages.Add(new AWMobileFragment(mInitActivity));

                    allPages.Add(new AWStaffFragment(mInitActivity));

                    allPages.Add(new AWAddOnsSelection(mInitActivity));

                    allPages.Add(new AWDateTimeFragment(mInitActivity));
                    allPages.Add(new AWSpecialRequestsFragment(mInitActivity));

                    allPages.Add(new AppointmentDetailFragment(mInitActivity));

                    break;

                // Adding a service to an appointment uses the service-creation sequence without
                // the location, mobile and appointment-detail pages.
                case AWStates.CreateAddServiceAppointment:
                    allPages.Add(new CategoriesFragment(mInitActivity));
                    allPages.Add(new ServicesFragment(mInitActivity));
                    allPages.Add(new AWQuantitySelection(mInitActivity));

                    allPages.Add(new AWStaffFragment(mInitActivity));

                    allPages.Add(new AWAddOnsSelection(mInitActivity));

                    allPages.Add(new AWDateTimeFragment(mInitActivity));
                    allPages.Add(new AWSpecialRequestsFragment(mInitActivity));

                    break;

                case AWStates.CreateInStoreConsultationAppointment:
                    allPages.Add(new AWQuantitySelection(mInitActivity));

                    allPages.Add(new AWLocationFragment(mInitActivity));
                    allPages.Add(new AWMobileFragment(mInitActivity));

                    allPages.Add(new AWStaffFragment(mInitActivity));

                    allPages.Add(new AWDateTimeFragment(mInitActivity));
                    allPages.Add(new AWSpecialRequestsFragment(mInitActivity));

                    allPages.Add(new AppointmentDetailFragment(mInitActivity));

                    break;

                // The in-app consultation flow ends on AppConsultFragment instead of the
                // appointment-detail page.
                case AWStates.CreateInAppConsulation:
                    allPages.Add(new AWLocationFragment(mInitActivity));
                    allPages.Add(new AWMobileFragment(mInitActivity));

                    allPages.Add(new AWStaffFragment(mInitActivity));
                    allPages.Add(new AppConsultFragment(mInitActivity));
                    break;

                case AWStates.CreateClassApointment:
                    allPages.Add(new AWQuantitySelection(mInitActivity));
                    allPages.Add(new AWSpecialRequestsFragment(mInitActivity));

                    allPages.Add(new AWBookClass(mInitActivity));
                    break;

                case AWStates.RescheduleServiceAppointment:
                    allPages.Add(new AWDateTimeFragment(mInitActivity));

                    allPages.Add(new AppointmentDetailFragment(mInitActivity));
                    break;
            }

            return allPages;
        }

        #endregion

        #region Navigation Control

        /// <summary>
        /// Finds the current page's adapter index and awaits its GetNextData. If a next page exists
        /// and should be shown, its prerequisite data is loaded, then the pager moves to it. If it
        /// is hidden, its GetNextData runs as if the user had passed through it, the activity's
        /// delegates fire for that index, and the method recurses from it. On the last page nothing
        /// happens after GetNextData. Example: pages A, B, C with B hidden; Next on A runs
        /// B.GetNextData, TriggerDelegates(1), then shows C at index 2.
        /// </summary>
        public async Task ProcessNext(AWFragment current)
        {
            int currentIndex = mPageAdapter.GetPosition(current);

            await current.GetNextData();

            int nextIndex = currentIndex + 1;
            if (nextIndex < mPageAdapter.Count)
            {
                AWFragment nextPage = (AWFragment)mPageAdapter.GetItem(nextIndex);

                if (nextPage.ShouldShowPage())
                {
                    // Prerequisite data is awaited before the switch, so the page change begins
                    // only after loading finishes.
                    await nextPage.GetPrereqData();

                    // Pager and fragment lifecycle calls go to the UI thread, because nothing here
                    // guarantees which thread continues after the awaits. Pausing the current page
                    // comes before the move and resuming the next page comes after it.
                    mInitActivity.RunOnUiThread(() =>
                    {
                        current.OnPauseFragment();

                        mPager.SetCurrentItem(nextIndex, true);
                        nextPage.OnResumeFragment();
                    });
                }
                else
                {
                    await nextPage.GetNextData();

                    mInitActivity.RunOnUiThread(() =>
                    {
                        mInitActivity.TriggerDelegates(nextIndex);
                    });

                    // Recursion lets one call skip any run of consecutive hidden pages.
                    await this.ProcessNext(nextPage);
                }
            }
        }

        /// <summary>
        /// Walks backward, skipping hidden pages through recursion. Unlike ProcessNext, no data
        /// hook runs on the skipped pages and no pause or resume calls are made. When there is no
        /// earlier page (prevIndex is -1), the wizard closes. Example: pages A, B, C with B hidden;
        /// Back on C recurses into B, then A is shown at index 0 after its GetBackToPageData. If
        /// every earlier page is hidden, the recursion reaches index -1 and the activity finishes.
        /// </summary>
        public async Task ProcessBack(AWFragment current)
        {
            int currentIndex = mPageAdapter.GetPosition(current);
            int prevIndex = currentIndex - 1;

            if (prevIndex != -1)
            {
                AWFragment prevPage = (AWFragment)mPageAdapter.GetItem(prevIndex);

                if (prevPage.ShouldShowPage())
                {
                    // Only the page being returned to reloads its data, and this finishes before
                    // the pager moves.
                    await prevPage.GetBackToPageData();

                    mInitActivity.RunOnUiThread(() =>
                    {
                        mPager.SetCurrentItem(prevIndex, true);
                    });
                }
                else
                {
                    await this.ProcessBack(prevPage);
                }
            }
            else
            {
                mInitActivity.RunOnUiThread(() =>
                {
                    mInitActivity.Finish();

                    // The quote release is queued to the thread pool after Finish, so the UI
                    // callback does not wait on it.
                    ThreadPool.QueueUserWorkItem(async (state) =>
                    {
                        await mInitActivity.ReleaseQuote(true);
                    });
                });
            }
        }

        #region Book Class & Service

        /// <summary>
        /// Copies the class's booking check and consultation fields into a BIService so the same
        /// decision tree applies. The class id becomes the ServiceId that the in-app consultation
        /// path later fetches. The true flag switches the wording to the class label.
        /// </summary>
        public static void TryBookingClass(BIClass pClass, Activity pController, Action pBookAction)
        {
            TryBookingService(new BIService()
            {
                ServiceId = pClass.ClassId,
                CanBeBooked = pClass.CanBeBooked,
                PreRequisiteServices = pClass.PreRequisiteServices,
                ServicePreReqs = pClass.ServicePreReqs,

                InAppConsultationOption = pClass.InAppConsultationOption,
                InStoreConsultation = pClass.InStoreConsultation,
                InStoreConsultationId = pClass.InStoreConsultationId,
                InStoreConsultationOption = pClass.InStoreConsultationOption,
            }, pController, pBookAction, true);
        }

        /// <summary>
        /// Decides what happens when the user tries to book. A null CanBeBooked returns without any
        /// dialog or booking. On success, either a message is shown with an option to book, or
        /// consultation offers are made according to the two option values before pBookAction runs.
        /// On failure, the unfulfilled requirements choose between consultation-required,
        /// in-progress and prerequisite dialogs, and if there are no requirements the result's
        /// message is shown. pBookAction runs only from success paths.
        /// </summary>
        public static void TryBookingService(BIService service, Activity pController, Action pBookAction, bool isAClass = false)
        {
            if (service.CanBeBooked == null) return;

            // itemName fills the placeholder in the formatted prompts below, so the text refers to
            // either a service or a class.
            string itemName = Labels.svc_service;

            if (isAClass)
            {
                itemName = CustomResource.TryStringForLabel("class_class");
            }

            if (service.CanBeBooked.Success)
            {
                // Success that carries a message: the title falls back to the generic warning
                // label when the result's title is empty, and the second button books.
                if (service.CanBeBooked.IsMessage)
                {
                    var title = Labels.common_warning;

                    if (!string.IsNullOrEmpty(service.CanBeBooked.Title))
                    {
                        title = service.CanBeBooked.Title;
                    }

                    pController.Alert(title, service.CanBeBooked.Message, Labels.common_cancelBtn, Labels.appt_okBookAppointmentBtn,
                        pOpt1Callback: () => { },
                        pOpt2Callback: () =>
                        {
                            pBookAction.Invoke();
                        });
                }
                else
                {
                    // The decliner button skips the offered consultation and goes straight to
                    // booking.
                    var decliner = isAClass ? Labels.appt_noBookClassBtn : Labels.appt_noBookApptBtn;

                    // Both option values equal "O": the first button opens a second dialog
                    // choosing in-store or in-app, and the decliner books. The next two branches
                    // handle each option alone, and if neither matches, booking runs without a
                    // dialog.
                    if (service.InStoreConsultationOption == "O" &&
                        service.InAppConsultationOption.Option == "O")
                    {
                        var msg = string.Format(Messages.appt_consultOption_prompt, itemName);

                        pController.Alert(Labels.appt_consultOption, msg, Labels.appt_okConsultationBtn, decliner,
                            pOpt1Callback: () =>
                            {
                                pController.Alert(Labels.appt_chooseConsultType, Messages.appt_consultOption_chooseOptionPrompt, Labels.appt_inStoreBtn, Labels.appt_inAppBtn,
                                    pOpt1Callback: () =>
                                    {
                                        // In-store
                                        SelectInStoreConsultation(pController, service.InStoreConsultationId);
                                    },
                                    pOpt2Callback: () =>
                                    {
                                        // In-app
                                        SelectInAppConsultation(pController, service.ServiceId);
                                    });
                            },
                            pOpt2Callback: () =>
                            {
                                pBookAction.Invoke();
                            });
                    }
                    else if (service.InStoreConsultationOption == "O")
                    {
                        var msg = string.Format(Messages.appt_inStore_selectConsultPrompt, itemName);

                        pController.Alert(Labels.appt_consultOption, msg, Labels.appt_okConsultationBtn, decliner,
                            pOpt1Callback: () =>
                            {
                                // In-store
                                SelectInStoreConsultation(pController, service.InStoreConsultationId);
                            },
                            pOpt2Callback: () =>
                            {
                                pBookAction.Invoke();
                            });
                    }
                    else if (service.InAppConsultationOption.Option == "O")
                    {
                        var msg = string.Format(Messages.appt_inApp_selectConsultPrompt, itemName);

                        pController.Alert(Labels.appt_inAppConsultOption, msg, Labels.appt_okConsultationBtn, decliner,
                            pOpt1Callback: () =>
                            {
                                // In-app
                                SelectInAppConsultation(pController, service.ServiceId);
                            },
                            pOpt2Callback: () =>
                            {
                                pBookAction.Invoke();
                            });
                    }
                    else
                    {
                        pBookAction.Invoke();
                    }
                }
            }
            else
            {
                // Built here so the single-prerequisite callback below can fetch the prerequisite
                // service with it.
                LocalAuth auth = new(pController.PackageName);

                // Each flag looks only at unfulfilled requirements of one type code. The
                // in-progress flag is a narrower case of the in-app flag.
                var isInStoreConsultationRequired = service.CanBeBooked.Requirements.Any(x => x.RequirementType == "S" && !x.IsFulfilled);

                var isInAppConsultationRequired = service.CanBeBooked.Requirements.Any(x => x.RequirementType == "A" && !x.IsFulfilled);

                var isPreReqReqd = service.CanBeBooked.Requirements.Any(x => x.RequirementType == "P" && !x.IsFulfilled);

                var inConsultationInProgress = service.CanBeBooked.Requirements.Any(x => x.RequirementType == "A" && !x.IsFulfilled && x.IsInProgress);

                if (service.CanBeBooked.Requirements.Count > 0)
                {
                    // Checks run in this order: in-app consultation in progress, both consultation
                    // types, in-store only, in-app only, then prerequisites. If requirements exist
                    // but none match, for example all are fulfilled, no dialog is shown and
                    // nothing happens.
                    if (inConsultationInProgress)
                        pController.Alert(Labels.consult_consultationInProgress, service.CanBeBooked.Message);
                    else if (isInStoreConsultationRequired && isInAppConsultationRequired)
                    {
                        var msg = string.Format(Messages.appt_consultRequiredPrompt, itemName);

                        // The first button only dismisses. The second opens the same in-store or
                        // in-app chooser used in the success path.
                        pController.Alert(Labels.appt_consultRequired, msg, Labels.common_ok, Labels.appt_bookConsultation, 
                            pOpt1Callback: () =>
                            {
                                // Nothing.
                            },
                            pOpt2Callback: () =>
                            {
                                pController.Alert(Labels.appt_chooseConsultType, Messages.appt_consultOption_chooseOptionPrompt, Labels.appt_inStoreBtn, Labels.appt_inAppBtn,
                                    pOpt1Callback: () =>
                                    {
                                        // In-store
                                        SelectInStoreConsultation(pController, service.InStoreConsultationId);
                                    },
                                    pOpt2Callback: () =>
                                    {
                                        // In-app
                                        SelectInAppConsultation(pController, service.ServiceId);
                                    });
                            });
                    }
                    else if (isInStoreConsultationRequired)
                    {
                        // The in-store message comes from the service itself, not from a formatted
                        // resource string.
                        string msg = service.InStoreConsultationMessage;

                        pController.Alert(Labels.appt_consultRequired, msg, Labels.common_ok, Labels.appt_bookConsultation, 
                            pOpt1Callback: () => { }, // Nothing.
                            pOpt2Callback: () => SelectInStoreConsultation(pController, service.InStoreConsultationId));
                    }
                    else if (isInAppConsultationRequired)
                    {
                        var msg = string.Format(Messages.appt_inAppConsultRequiredPrompt, itemName);

                        pController.Alert(Labels.appt_consultRequired, msg, Labels.common_ok, Labels.appt_inAppBtn, 
                            pOpt1Callback: () => { }, // Nothing.
                            pOpt2Callback: () => SelectInAppConsultation(pController, service.ServiceId));
                    }
                    else if (isPreReqReqd)
                    {
                        BIService prereq;

                        // With exactly one prerequisite, the second button fetches that service
                        // fresh and runs this same check on it, so its own requirements apply
                        // first. Its booking action closes a wizard caller and opens a new service
                        // wizard with the prerequisite preselected and the categories and services
                        // pages skipped. The original pBookAction is not run on this path.
                        if (service.PreRequisiteServices.Count == 1)
                        {
                            prereq = service.PreRequisiteServices.First();

                            var msgTitle = string.Format(Labels.common_itemRequired, prereq.ServiceName);
                            var msg = service.ServicePreReqs.PenaltyMessage;
                            var bookItemTitle = string.Format(Labels.appt_bookItem.ToLower(), prereq.ServiceName);

                            pController.Alert(msgTitle, msg, Labels.common_ok, bookItemTitle, 
                                pOpt1Callback: () => { },
                                pOpt2Callback: async () =>
                                {
                                    // If the fetch returns null, the callback ends with no
                                    // message.
                                    BIService prereqSvc = await DataHelper.GetService(auth, prereq.ServiceId);

                                    if (prereqSvc != null)
                                    {
                                        TryBookingService(prereqSvc, pController, () =>
                                        {
                                            if (pController is WizardActivity)
                                            {
                                                pController.Finish();
                                            }

                                            // New appointment
                                            WizardBundle bundle = new();
                                            bundle.State = AWStates.CreateServiceAppointment;
                                            bundle.CategoryId = prereq.ServiceCategoryId;
                                            bundle.PreSelectedService = prereqSvc;
                                            bundle.SkipPages = new();

                                            bundle.SkipPages.Add(typeof(CategoriesFragment));
                                            bundle.SkipPages.Add(typeof(ServicesFragment));

                                            OpenWizard(pController, bundle);
                                        }, service.ServiceTypeId == ServiceTypes.Class);
                                    }
                                });
                        }
                        else
                        {
                            // With several prerequisites (or none), the names are joined with ", "
                            // into the prompt. For example, prerequisites named X and Y give "X,
                            // Y". Choosing opens a service wizard that offers all of them,
                            // skipping only the categories page, so the services page stays in the
                            // flow.
                            string tle = Labels.svc_preReqRequired;

                            if (isAClass)
                            {
                                tle = Labels.class_preReqRequired;
                            }

                            string msg = string.Format(Messages.svc_prereqReqd_oneOfFollowingReqd_prompt, itemName, string.Join(", ", service.PreRequisiteServices.Select(x => x.ServiceName).ToList()));

                            string act = Labels.svc_choosePrereq;

                            pController.Alert(tle, msg, Labels.common_ok, act, 
                                pOpt1Callback: () => { },
                                pOpt2Callback: () =>
                                {
                                    if (pController is WizardActivity)
                                    {
                                        pController.Finish();
                                    }

                                    // New appointment
                                    WizardBundle bun = new();
                                    bun.State = AWStates.CreateServiceAppointment;
                                    // The category comes from the service being booked, not from
                                    // its prerequisites.
                                    bun.CategoryId = service.ServiceCategoryId;

                                    bun.Services = new();
                                    service.PreRequisiteServices.ForEach(x =>
                                    {
                                        // Each prerequisite is wrapped in the Services list's
                                        // element type through its constructor.
                                        bun.Services.Add(new(x));
                                    });

                                    bun.SkipPages = new();
                                    bun.SkipPages.Add(typeof(CategoriesFragment));

                                    OpenWizard(pController, bun);
                                });
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(service.CanBeBooked.Title))
                {
                    pController.Alert(service.CanBeBooked.Title, service.CanBeBooked.Message);
                }
                else
                {
                    pController.Alert(Labels.appt_unableToBook, service.CanBeBooked.Message);
                }
            }
        }

        /// <summary>
        /// pServiceId is the consultation service's id, coming from InStoreConsultationId at the
        /// call sites. The fetch runs on a new thread and the result is handled on the UI thread. A
        /// found service goes through TryBookingService itself, so the consultation's own booking
        /// rules apply before the wizard opens. A null result shows a connection-error toast. The
        /// catch covers only the setup on the calling thread; anything thrown inside the thread
        /// body occurs after Start has returned and does not reach it.
        /// </summary>
        public static void SelectInStoreConsultation(Activity pController, long pServiceId)
        {
            try
            {
                LocalAuth auth = new(pController.ApplicationContext.PackageName);
                
                new Thread(async () =>
                {
                    var task = DataHelper.GetService(auth, pServiceId);
                    var service = await task;
                
                    pController.RunOnUiThread(() =>
                    {
                        if (service != null)
                        {
                            TryBookingService(service, pController, () =>
                            {
                                WizardBundle bnd = new();
                                // The in-store consultation state shows quantity, location,
                                // mobile, staff, date/time, special requests and detail pages;
                                // categories and services are skipped because the service is
                                // already chosen.
                                bnd.State = AWStates.CreateInStoreConsultationAppointment;
                                bnd.PreSelectedService = service;

                                bnd.SkipPages = new();
                                bnd.SkipPages.Add(typeof(CategoriesFragment));
                                bnd.SkipPages.Add(typeof(ServicesFragment));

                                if (pController is WizardActivity)
                                {
                                    pController.Finish();
                                }

                                OpenWizard(pController, bnd);
                            }, service.ServiceTypeId == ServiceTypes.Class);
                        }
                        else
                        {
                            pController.ToastMessage(Labels.common_connectionError, ToastMessageStatus.Error);
                        }
                    });
                }).Start();
            }
            catch (Exception)
            {
                pController.ToastMessage(Labels.common_connectionError, ToastMessageStatus.Error);
            }
        }

        /// <summary>
        /// pForServiceId is the service the consultation is for. The fetched service becomes the
        /// preselected service for an in-app consultation wizard. Unlike the in-store path, it does
        /// not go through TryBookingService and sets no pages to skip. Threading and error handling
        /// follow SelectInStoreConsultation.
        /// </summary>
        public static async void SelectInAppConsultation(Activity pController, long pForServiceId)
        {
            try
            {
                LocalAuth auth = new(pController.ApplicationContext.PackageName);

                new Thread(async () =>
                {
                    var task = DataHelper.GetService(auth, pForServiceId);
                    var service = await task;

                    pController.RunOnUiThread(() =>
                    {
                        if (service != null)
                        {
                            WizardBundle bnd = new();
                            bnd.State = AWStates.CreateInAppConsulation;
                            bnd.PreSelectedService = service;

                            // A caller that is itself the wizard is finished before the new wizard
                            // starts; other activities stay open beneath it.
                            if (pController is WizardActivity)
                            {
                                pController.Finish();
                            }

                            OpenWizard(pController, bnd);
                        }
                        else
                        {
                            pController.ToastMessage(Labels.common_connectionError, ToastMessageStatus.Error);
                        }
                    });
                }).Start();
            }
            catch (Exception)
            {
                pController.ToastMessage(Labels.common_connectionError, ToastMessageStatus.Error);
            }
        }

        #endregion

        #endregion
    }
}
