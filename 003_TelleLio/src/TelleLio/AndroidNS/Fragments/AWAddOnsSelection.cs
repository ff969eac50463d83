/*
 * Shows the add-ons a customer can pick for an appointment and keeps the chosen set and quantities
 * up to date, in one of two modes. In wizard mode (built with a WizardActivity, so AWController is
 * set) ShouldShowPage decides whether the page appears, GetPrereqData loads the add-ons offered at
 * the request's location, and each pick is written straight into the controller's request item. In
 * review mode (built with the review fragment, a request item and the available add-ons) picks are
 * staged in mPreselectedItems and applied only when Done is pressed. OnViewCreated binds mItems to
 * the list through an adapter that is handed this fragment, and AddRemoveAddOn and ChangedQuantity
 * are the entry points that change the selection. DoneOrSkip finishes the page: in the wizard it
 * advances, and from a review screen it either compares the staged and original selections and
 * asks for confirmation, or reserves the quote again in the background.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using TelleLio.AndroidNS.Adapters;
using Android.Widget;

namespace TelleLio.AndroidNS.fragments
{
    public class AWAddOnsSelection : AWFragment, IQuantityChangedDelegate
    {
        private AWAddOnsSelectionAdapter mAdapter = null;
        private ListView lvAddOns;
        private LoadingButton btnDone;
        private Activity mActivity;
        private ViewGroup mParentContainer = null;
        private bool mInitLoadDone = false;

        //Review Quote flow
        public AppointmentDetailFragment mReviewFragment;
        /// <summary>
        /// Used only in review mode; its SelectedAddOns is the original selection that DoneOrSkip
        /// compares against.
        /// </summary>
        public APPAppointmentItem mRequestItem;
        /// <summary>
        /// In review mode, holds deep copies of the original selection plus any later picks. Edits
        /// here do not touch mRequestItem.SelectedAddOns.
        /// </summary>
        public List<BIAddOn> mPreselectedItems;
        /// <summary>
        /// Rows shown by the adapter. In the wizard these are the service's own add-on objects, so
        /// quantity writes in ChangedQuantity land on them.
        /// </summary>
        public List<BIAddOn> mItems;

        public AWAddOnsSelection() : base()
        {
        }

        public AWAddOnsSelection(WizardActivity pInstanceActivity) : base(pInstanceActivity)
        {
            AWController = pInstanceActivity;
            mActivity = pInstanceActivity;

            WizardTitle = BookItCore.AppLocalization.Labels.appt_ChooseAddOns;

        }

        /// <summary>
        /// Review-mode constructor. The copies matter because ChangedQuantity edits
        /// mPreselectedItems in place. If they shared objects with SelectedAddOns, DoneOrSkip could
        /// never see a quantity change. A null SelectedAddOns gives an empty staged list.
        /// </summary>
        public AWAddOnsSelection(AppointmentDetailFragment pReviewFragment, APPAppointmentItem pRequestItem, List<BIAddOn> pAvailableAddOns)
        {
            mActivity = Activity;
            mRequestItem = pRequestItem;
            mReviewFragment = pReviewFragment;

            mPreselectedItems = new List<BIAddOn>();
            if (mRequestItem.SelectedAddOns != null)
            {
                foreach (BIAddOn addOn in mRequestItem.SelectedAddOns)
                {
                    mPreselectedItems.Add(DeepCopyAddOn(addOn));
                }
            }

            // Stored by reference, not copied, so quantity changes made on this page are visible
            // to the caller's list.
            mItems = pAvailableAddOns;

        }

        /// <summary>
        /// Builds a new BIAddOn carrying only the properties listed below, so later quantity edits
        /// on the copy leave the source untouched. Passing null throws a NullReferenceException
        /// when the first property is read.
        /// </summary>
        public BIAddOn DeepCopyAddOn(BIAddOn item)
        {
            return new BIAddOn()
            {
                AppointmentAddOnId = item.AppointmentAddOnId,
                AddOnId = item.AddOnId,
                Name = item.Name,
                Price = item.Price,
                QuantityPurchased = item.QuantityPurchased,
                AllowMultipleQuantities = item.AllowMultipleQuantities,
                Description = item.Description,
                ShortDescription = item.ShortDescription,
                Active = item.Active,
                IsPurchased = item.IsPurchased,
                IsDelinquent = item.IsDelinquent,
                Points = item.Points
                ,
                Photo = item.Photo
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is inflated with attachToRoot false and returned, so the fragment manager
            // adds it to the container.
            base.OnCreateView(inflater, container, savedInstanceState);
            mParentContainer = container;
            return inflater.Inflate(Resource.Layout.screen_addons_selection, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var activity = (AppCompatActivity)Activity;
            var theme = BookItApp.Theme;

            var title = view.FindViewById<ThemeTextView>(Resource.Id.tvTitle);
            title.Type = LabelType.Subtitle;
            title.Text = BookItCore.AppLocalization.Messages.appt_addOns_title;

            lvAddOns = view.FindViewById<ListView>(Resource.Id.lvAddOns);

            btnDone = (LoadingButton)view.FindViewById(Resource.Id.btnDone);
            btnDone.Text = BookItCore.AppLocalization.Labels.common_doneBtn;
            btnDone.Click += DoneOrSkip;
            btnDone.IsPrimary = true;

            // Runs after lvAddOns is found, so SetAdapterData can bind the adapter straight away.
            // That holds when mItems was already filled by the review constructor or by
            // GetPrereqData.
            SetAdapterData();
        }

        /// <summary>
        /// Builds a fresh adapter over mItems each time it is called, and does nothing while mItems
        /// is null. Binding is posted to the UI thread and is skipped until the list view exists.
        /// </summary>
        public void SetAdapterData()
        {
            if (mItems != null)
            {
                mAdapter = new AWAddOnsSelectionAdapter(mActivity, this, mItems);

                if (lvAddOns != null)
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        lvAddOns.Adapter = mAdapter;
                        mAdapter.NotifyDataSetChanged();
                    });
                }
            }
        }

        /// <summary>
        /// The page shows only when all of these hold: a controller and service exist, the page is
        /// not in the skip list, the service has add-ons and allows them, and at least one add-on
        /// lists the request's location. The location is the store's id, else the mobile visit's
        /// FromLocationId, else 0. Example: store location 12 with add-ons at {5} and {12, 7} gives
        /// true.
        /// </summary>
        public override bool ShouldShowPage()
        {
            bool show = false;

            if (AWController != null && AWController.mService != null && AWController.mSkipPages.Contains(typeof(AWAddOnsSelection)) == false && AWController.mService.AddOns != null)
            {
                long locationId = 0;
                if (AWController.mRequestItem.StoreLocation != null)
                {
                    locationId = AWController.mRequestItem.StoreLocation.LocationId;
                }
                else if (AWController.mRequestItem.IsMobile == true && AWController.mRequestItem.MobileAddress != null && AWController.mRequestItem.MobileLocationDistance != null)
                {
                    locationId = AWController.mRequestItem.MobileLocationDistance.FromLocationId;
                }

                if (AWController.mService.AddOns.Where(x => x.Locations.Select(l => l.LocationId).Contains(locationId)).Count() > 0 && AWController.mService.AddOnsAllowed == true)
                {
                    show = true;
                }
            }

            return show;
        }

        /// <summary>
        /// Uses the same checks and location choice as ShouldShowPage, then keeps the matching
        /// add-ons as mItems. If the view already exists, it rebinds the list on the controller's
        /// UI thread.
        /// </summary>
        public override async Task GetPrereqData()
        {
            if (AWController != null && AWController.mService != null && AWController.mSkipPages.Contains(typeof(AWAddOnsSelection)) == false && AWController.mService.AddOns != null)
            {
                long locationId = 0;
                if (AWController.mRequestItem.StoreLocation != null)
                {
                    locationId = AWController.mRequestItem.StoreLocation.LocationId;
                }
                else if (AWController.mRequestItem.IsMobile == true && AWController.mRequestItem.MobileAddress != null && AWController.mRequestItem.MobileLocationDistance != null)
                {
                    locationId = AWController.mRequestItem.MobileLocationDistance.FromLocationId;
                }

                if (AWController.mService.AddOns.Where(x => x.Locations.Select(l => l.LocationId).Contains(locationId)).Count() > 0 && AWController.mService.AddOnsAllowed == true)
                {
                    // ToList makes a new list but keeps the service's BIAddOn objects, not copies.
                    mItems = AWController.mService.AddOns.Where(x => x.Locations.Select(l => l.LocationId).Contains(locationId)).ToList();

                    if (mItems != null)
                    {
                        mAdapter = new AWAddOnsSelectionAdapter(mActivity, this, mItems);

                        if (lvAddOns != null)
                        {
                            AWController.RunOnUiThread(() =>
                            {
                                lvAddOns.Adapter = mAdapter;
                                mAdapter.NotifyDataSetChanged();
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wizard mode just moves to the next page, because picks were already written to the
        /// request item. Review mode has two paths, depending on whether the review fragment has
        /// its own controller.
        /// </summary>
        void DoneOrSkip(object sender, EventArgs e)
        {
            if (AWController != null)
            {
                AWController.GoNext();
            }
            else if (mReviewFragment != null)
            {
                // Without a controller, the change is reported to the review fragment as three
                // lists of added, deleted and changed items, matched by AddOnId.
                if (mReviewFragment.AWController == null)
                {
                    if (mPreselectedItems == null)
                        mPreselectedItems = new List<BIAddOn>();

                    var currentSelected = mRequestItem.SelectedAddOns != null ? mRequestItem.SelectedAddOns : new List<BIAddOn>();

                    //Additions are in mPreselected but NOT current
                    var added = mPreselectedItems.Where(x => currentSelected.Any(y => y.AddOnId == x.AddOnId) == false).ToList();

                    //Deletions are in current but NOT in preselected
                    var deleted = currentSelected.Where(x => mPreselectedItems.Any(y => y.AddOnId == x.AddOnId) == false).ToList();

                    //Modifications are in both, but values are different
                    var changed = new List<BIAddOn>();
                    // Example: staged {A qty 2, C} against current {A qty 1, B} gives added [C],
                    // deleted [B] and changed [A], because only A is in both lists with a
                    // different value.
                    foreach (BIAddOn item in mPreselectedItems)
                    {
                        if (added.Any(x => x.AddOnId == item.AddOnId) == false && deleted.Any(x => x.AddOnId == item.AddOnId) == false)
                        {
                            var currentIndex = currentSelected.FindIndex(r => r.AddOnId == item.AddOnId);

                            if (currentIndex >= 0)
                            {
                                var current = currentSelected[currentIndex];
                                // Only Name, Price and QuantityPurchased count as a change. Other
                                // differing properties are ignored.
                                if (current.Name != item.Name || current.Price != item.Price || current.QuantityPurchased != item.QuantityPurchased)
                                {
                                    changed.Add(item);
                                }
                            }
                        }
                    }

                    // Prompts only when something differs; with no difference the page just
                    // closes. Cancel runs an empty callback, so the page stays open and nothing is
                    // applied.
                    if (added.Count > 0 || changed.Count > 0 || deleted.Count > 0)
                    {
                        mActivity.Alert(BookItCore.AppLocalization.Labels.appt_updateAppointment, BookItCore.AppLocalization.Messages.appt_reselectAddOns_prompt, BookItCore.AppLocalization.Labels.common_cancel, BookItCore.AppLocalization.Labels.common_confirmBtn, () => { }, () =>
                        {
                            // Applied only on confirm, and the page is then closed.
                            mReviewFragment.SelectAddOnsForExistingAppointment(added, deleted, changed);
                            mActivity.OnBackPressed();
                        });
                    }
                    else
                        mActivity.OnBackPressed();
                }
                else
                {
                    // With a controller present, the staged selection is applied to the matching
                    // appointment and the quote is reserved again on a thread-pool thread. The
                    // button shows loading meanwhile.
                    btnDone.ShowLoading();

                    System.Threading.ThreadPool.QueueUserWorkItem(async delegate
                    {
                        // The appointment is matched by service id, start time and staff employee
                        // id. With no match (index -1), nothing more runs in this callback.
                        var index = mReviewFragment.mAppointments.FindIndex(x => x.ServiceId == mRequestItem.ServiceId && x.TimeFrom == mRequestItem.TimeFrom && x.Staff.EmployeeId == mRequestItem.Staff.EmployeeId);

                        if (index >= 0)
                        {
                            if (mPreselectedItems == null)
                                mPreselectedItems = new List<BIAddOn>();

                            // Assigns the staged list itself to the appointment rather than a
                            // copy.
                            mReviewFragment.mAppointments[index].SelectedAddOns = mPreselectedItems;

                            //submit reserve quote request
                            await mReviewFragment.AWController.ReserveQuote(mReviewFragment.mAppointments[index], false, mReviewFragment.mAppliedCouponId, mReviewFragment.mAppliedPackageId, mReviewFragment.mAppliedPurchasedPackageId, null);

                            // UI work runs only after ReserveQuote completes. It hides loading,
                            // refreshes the details and pricing, and then closes the page through
                            // the review fragment's controller.
                            mActivity.RunOnUiThread(() =>
                            {                      //Hide progress
                                btnDone.HideLoading();
                                mReviewFragment.SetupServiceDetails();
                                mReviewFragment.ReloadPricingTable();

                                mReviewFragment.AWController.OnBackPressed();
                            });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// In the wizard, changes the controller's request selection, adding a deep copy. In review
        /// mode, changes mPreselectedItems, storing pItem itself. In both modes an add whose
        /// AddOnId is already present is ignored, and a remove deletes the first entry with that
        /// AddOnId. If the wizard's mRequestItem is null, nothing changes.
        /// </summary>
        public void AddRemoveAddOn(BIAddOn pItem, bool pAdd)
        {
            if (AWController != null)
            {
                if (AWController.mRequestItem != null)
                {
                    if (AWController.mRequestItem.SelectedAddOns == null)
                        AWController.mRequestItem.SelectedAddOns = new List<BIAddOn>();

                    if (pAdd == true)
                    {
                        if (AWController.mRequestItem.SelectedAddOns.Any(x => x.AddOnId == pItem.AddOnId) == false)
                        {
                            AWController.mRequestItem.SelectedAddOns.Add(DeepCopyAddOn(pItem));
                        }
                    }
                    else
                    {
                        var selectedIndex = AWController.mRequestItem.SelectedAddOns.FindIndex(x => x.AddOnId == pItem.AddOnId);
                        if (selectedIndex >= 0)
                        {
                            AWController.mRequestItem.SelectedAddOns.RemoveAt(selectedIndex);
                        }
                    }
                }
            }
            else //from Review Fragment
            {
                if (mPreselectedItems == null)
                    mPreselectedItems = new List<BIAddOn>();

                if (pAdd == true)
                {
                    if (mPreselectedItems.Any(x => x.AddOnId == pItem.AddOnId) == false)
                    {
                        mPreselectedItems.Add(pItem);
                    }
                }
                else
                {
                    var selectedIndex = mPreselectedItems.FindIndex(x => x.AddOnId == pItem.AddOnId);
                    if (selectedIndex >= 0)
                    {
                        mPreselectedItems.RemoveAt(selectedIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the new quantity, matched by AddOnId, into mItems and then into one selection
        /// list. That is the wizard's SelectedAddOns when it exists, otherwise mPreselectedItems. A
        /// list with no entry for that id is left alone.
        /// </summary>
        public void ChangedQuantity(BIAddOn pItem, long pQty)
        {
            //Update available add-ons list
            var optionsIndex = mItems.FindIndex(x => x.AddOnId == pItem.AddOnId);

            if (optionsIndex >= 0)
            {
                mItems[optionsIndex].QuantityPurchased = pQty;
            }

            if (AWController != null && AWController.mRequestItem != null && AWController.mRequestItem.SelectedAddOns != null)
            {
                //Update Wizard Selected Items List
                var selectedIndex = AWController.mRequestItem.SelectedAddOns.FindIndex(x => x.AddOnId == pItem.AddOnId);

                if (selectedIndex >= 0)
                {
                    AWController.mRequestItem.SelectedAddOns[selectedIndex].QuantityPurchased = pQty;
                }
            }
            else if (mPreselectedItems != null)
            {
                //Update preselected items list
                var selectedIndex = mPreselectedItems.FindIndex(x => x.AddOnId == pItem.AddOnId);

                if (selectedIndex >= 0)
                {
                    mPreselectedItems[selectedIndex].QuantityPurchased = pQty;
                }
            }

            // The adapter's own list is updated the same way, by AddOnId.
            if (mAdapter != null && mAdapter.mItems != null)
            {
                var adapterIndex = mAdapter.mItems.FindIndex(x => x.AddOnId == pItem.AddOnId);

                if (adapterIndex >= 0)
                {
                    mAdapter.mItems[adapterIndex].QuantityPurchased = pQty;
                }
            }
        }
    }
}
