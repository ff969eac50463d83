/*
 * Builds the add-ons and forms part of an appointment detail screen, and handles removing add-ons
 * or services and applying coupons or packages. SetAddOnsStack and SetFormsList add views to the
 * shared service stack (mllServiceStack) or, for quote forms, to mllFormsContainer. The editing
 * methods first change the shared mAppointments list. They then call SelectScheduleItemForBook on
 * a thread-pool thread and post UpdateServices back to the UI thread. UpdateServices gets the
 * server's list on success and the locally edited list otherwise. Whether AWController is set
 * decides which fragment container is used, whether add-on rows have remove buttons and where
 * quote forms come from.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.MauiFragments;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.AndroidNS.domain;
using BookItCore;
using BookItCore.AppLocalization;
using Newtonsoft.Json;
using SharedCore;
using SharedCore.CustomControls;
using SharedCore.Domain;
using SharedCore.Helper;
using SharedCore.Helpers;
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TelleLio.AndroidNS.fragments
{
    public partial class AppointmentDetailFragment : AWFragment, IRedeemableAppointmentDelegate, IPayPalResultDelegate, SharedCore.WebServices.WebServiceUploadCallbacks, IAppointmentReselectDateTimeDelegate
    {
        #region Method


        /// <summary>Add 'Selected' add-ons to the Services Stack here.
        /// </summary>
        public void SetAddOnsStack(APPAppointmentItem pItem)
        {
            // The inflater and the 16dp padding are reused for every add-on row and for the
            // choose-add-ons link further down.
            LayoutInflater lInflater = LayoutInflater.From(mActivity);
            int padding16Dp = (int)StaticHelper.ConvertDpToPixels(16, mActivity);

            // This 16dp spacer goes into the existing stack before anything else. When
            // AWController is null and the stack is cleared below, the spacer is removed along
            // with the old rows.
            View padding = new View(mActivity);
            padding.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, padding16Dp);

            if (mllServiceStack != null)
                mllServiceStack.AddView(padding);
            if (pItem.SelectedAddOns != null)
            {
                // Without AWController the stack is a list-view header. It is created when missing
                // or when the list view has lost its headers, then emptied, so repeated calls
                // don't stack duplicate rows.
                if (AWController == null)
                {
                    if (mllServiceStack == null || mListView.HeaderViewsCount == 0)
                    {
                        mllServiceStack = new LinearLayout(mActivity);
                        mllServiceStack.SetPadding(0, 0, 0, 0);
                        mllServiceStack.Orientation = Orientation.Vertical;
                        mListView.AddHeaderView(mllServiceStack);
                    }

                    if (mllServiceStack.ChildCount > 0)
                        mllServiceStack.RemoveAllViews();
                }

                // xIndex counts the rows built so far. With AWController set, only the row at
                // index 0 keeps its divider.
                int xIndex = 0;
                foreach (BIAddOn item in pItem.SelectedAddOns)
                {
                    var view = (ViewGroup)lInflater.Inflate(Resource.Layout.WizSelectedServiceItem, null);




                    ImageView ivPhoto = view.FindViewById<ImageView>(Resource.Id.ivPhoto);
                    ThemeTextView tvName = view.FindViewById<ThemeTextView>(Resource.Id.tvName);
                    ThemeTextView tvPrice = view.FindViewById<ThemeTextView>(Resource.Id.tvPrice);
                    Android.Widget.Button btnClose = view.FindViewById<Android.Widget.Button>(Resource.Id.btnClose);
                    ThemeTextView tvQuantity = view.FindViewById<ThemeTextView>(Resource.Id.tvQuantity);

                    tvName.Type = LabelType.TitleText;
                    tvPrice.Type = LabelType.SubtitleText;

                    tvName.Text = item.Name;
                    tvPrice.Text = StringFormatHelper.GetCurrency(item.Price);


                    // The handler captures this row's add-on and its appointment, so each remove
                    // button removes exactly that pair through RemoveAddOnForItem.
                    btnClose.Click += delegate
                    {
                        RemoveAddOnForItem(item, pItem);
                    };

                    // Without AWController the rows are read-only, with no divider and no remove
                    // button. In the wizard every row gets a remove button, and only the first
                    // keeps its divider.
                    if (AWController == null)
                    {
                        view.FindViewById<View>(Resource.Id.divider).Visibility = ViewStates.Gone;
                        btnClose.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        if (xIndex != 0)
                            view.FindViewById<View>(Resource.Id.divider).Visibility = ViewStates.Gone;

                        btnClose.Visibility = ViewStates.Visible;
                    }

                    // Photo holds base64 text. It is decoded to bytes on the calling thread, so
                    // malformed text throws a FormatException here. The bitmap itself is decoded
                    // on a new thread and set through RunOnUiThread. A null bitmap leaves the
                    // image view visible but empty.
                    if (!string.IsNullOrEmpty(item.Photo))
                    {
                        ivPhoto.Visibility = ViewStates.Visible;
                        var imageBytes = Convert.FromBase64String(item.Photo);
                        var thread = new Thread(delegate ()
                        {
                            var bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                            mActivity.RunOnUiThread(delegate ()
                            {
                                if (bitmap != null)
                                    ivPhoto.SetImageBitmap(bitmap);
                            });

                        });
                        thread.Start();
                    }
                    else
                    {
                        ivPhoto.Visibility = ViewStates.Gone;
                    }

                    // The quantity badge is hidden unless QuantityPurchased is positive. When
                    // shown, it is an oval with black text. The text size is given in pixels from
                    // 12dp converted for the screen density.
                    tvQuantity.Visibility = ViewStates.Gone;
                    if (item.QuantityPurchased > 0)
                    {
                        tvQuantity.Visibility = ViewStates.Visible;
                        tvQuantity.Text = item.QuantityPurchased.ToString();

                        GradientDrawable drawable = new GradientDrawable();
                        drawable.SetColor(Color.ParseColor("#F1F1F1"));
                        drawable.SetShape(ShapeType.Oval);
                        tvQuantity.Background = drawable;

                        tvQuantity.SetTextColor(Color.Black);
                        tvQuantity.Type = LabelType.SubtitleText;
                        tvQuantity.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(12, mActivity));
                    }

                    mllServiceStack.AddView(view);
                    xIndex++;

                }
            }

            // Cancelled appointments (a rejected request ends cancelled too) show the selected
            // add-ons but no way to choose more.
            if (pItem.Status != TelleLio.Models.Enums.AppointmentStatus.Cancelled)
            {
                // The choose-add-ons link is only considered in the wizard when a service is
                // known, or when the appointment carries its own AvailableAddOns.
                if ((AWController != null && pItem.Service != null) ||
                    (pItem.AvailableAddOns != null))
                {
                    // The list starts empty, so if neither branch fills it, no link is added.
                    List<BIAddOn> availableAddOns = new List<BIAddOn>();

                    if (AWController != null && pItem.Service != null)
                    {
                        if (pItem.Service.AddOns != null)
                        {
                            // The location id comes from the store location if one is set. For a
                            // mobile booking with an address and a distance, it is the location
                            // the distance is measured from. Otherwise it stays 0.
                            long lId = 0;

                            if (AWController.mRequestItem.StoreLocation != null)
                                lId = AWController.mRequestItem.StoreLocation.LocationId;
                            else if (AWController.mRequestItem.IsMobile && AWController.mRequestItem.MobileAddress != null && AWController.mRequestItem.MobileLocationDistance != null)
                                lId = AWController.mRequestItem.MobileLocationDistance.FromLocationId;

                            // The presence check runs on AWController.mService's add-ons, but the
                            // filter runs on pItem.Service.AddOns. Only add-ons with TimeInMinutes
                            // 0 are offered, and only when the service allows add-ons. Example
                            // with lId 5: A (0 min, location 5) is offered; B (15 min, location 5)
                            // and C (0 min, location 7) are not.
                            if (AWController.mService.AddOns.Count(x => x.Locations.Select(l => l.LocationId).Contains(lId)) > 0)
                            {
                                if (AWController.mService.AddOnsAllowed)
                                    availableAddOns = pItem.Service.AddOns.Where(x => x.TimeInMinutes == 0 && x.Locations.Select(l => l.LocationId).Contains(lId)).ToList();
                            }
                        }
                    }
                    else
                    {
                        // For an existing appointment, only untimed available add-ons are offered.
                        // Any that are already selected take their name, price and quantity from
                        // the selection, so the picker opens showing the current values.
                        if (pItem.AvailableAddOns != null && pItem.AvailableAddOns.Count > 0)
                        {
                            availableAddOns = pItem.AvailableAddOns.Where(x => x.TimeInMinutes == 0).ToList();

                            if (pItem.SelectedAddOns != null)
                            {
                                foreach (BIAddOn availAddOn in availableAddOns)
                                {
                                    int foundIndex = pItem.SelectedAddOns.FindIndex(x => x.AddOnId == availAddOn.AddOnId);
                                    if (foundIndex >= 0)
                                    {
                                        availAddOn.Name = pItem.SelectedAddOns[foundIndex].Name;
                                        availAddOn.Price = pItem.SelectedAddOns[foundIndex].Price;
                                        availAddOn.QuantityPurchased = pItem.SelectedAddOns[foundIndex].QuantityPurchased;
                                    }
                                }
                            }
                        }
                    }




                    // Nothing more is added to the stack when no add-on can be offered.
                    if (availableAddOns.Count > 0)
                    {
                        LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                        layoutParams.SetMargins(0, 0, 0, (int)StaticHelper.ConvertDpToPixels(10, mActivity));

                        SpannableStringBuilder mSpannableText = new SpannableStringBuilder();


                        // How the label is chosen. With no selections it reads choose add-ons.
                        // With selections on a saved appointment (AppointmentId > 0) it reads
                        // reselect add-ons. With selections on an unsaved one it reads add more
                        // plus a literal English " / Change".
                        var mstrText = "+ " + BookItCore.AppLocalization.Labels.appt_ChooseAddOns;

                        if (pItem.SelectedAddOns != null)
                        {
                            if (pItem.SelectedAddOns.Count > 0)
                            {
                                if (pItem.AppointmentId > 0)
                                    mstrText = "+ " + Labels.appt_reselectAddOns;
                                else
                                    mstrText = "+ " + BookItCore.AppLocalization.Labels.common_addMore + " / Change";
                            }
                        }


                        // Both spans cover the whole text and set black colour and the theme's
                        // subtitle font.
                        SpannableString mSpanChoose = new SpannableString(mstrText);
                        mSpanChoose.SetSpan(new ForegroundColorSpan(Android.Graphics.Color.Black), 0, mSpanChoose.Length(), 0);
                        mSpanChoose.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, mSpanChoose.Length(), 0);
                        mSpannableText.Append(mSpanChoose);

                        TextView tvChooseAddOns = new TextView(mActivity);
                        tvChooseAddOns.LayoutParameters = layoutParams;
                        tvChooseAddOns.SetPadding(padding16Dp, padding16Dp, padding16Dp, padding16Dp);
                        tvChooseAddOns.TextFormatted = mSpannableText;
                        tvChooseAddOns.Clickable = true;
                        tvChooseAddOns.Enabled = true;
                        // A click opens AWAddOnsSelection with this fragment, the appointment and
                        // the add-ons computed above. It replaces wzContainer in the wizard and
                        // schedulerContainer otherwise. The transaction goes on the back stack, so
                        // Back returns to this screen.
                        tvChooseAddOns.SetOnClickListener(new LocalOnClickListener
                        {
                            HandleOnClick = () =>
                            {
                                AndroidX.Fragment.App.FragmentTransaction ft = ((FragmentActivity)mActivity).SupportFragmentManager.BeginTransaction();

                                var awFragment = new AWAddOnsSelection(this, pItem, availableAddOns);
                                if (AWController != null)                                    
                                    ft.Replace(Resource.Id.wzContainer, awFragment);
                                else                                    
                                    ft.Replace(Resource.Id.schedulerContainer, awFragment);

                                ft.AddToBackStack("addOnsFragment");
                                ft.Commit();
                            }
                        });
                        mllServiceStack.AddView(tvChooseAddOns);

                        //Add a grey Divider to separate Addons from Services
                        if (this.mAppointments.Count == 1)
                        {
                            // Only a booking with exactly one appointment gets this 1px
                            // half-transparent line under the link.
                            View divider = new View(mActivity);
                            divider.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 1);
                            divider.Alpha = 0.5f;
                            divider.SetBackgroundColor(Color.LightGray);
                            mllServiceStack.AddView(divider);
                        }



                    }
                }
            }
        }

        /// <summary>
        /// Two sources of forms are handled. The appointment's own Forms are shown as a list inside
        /// the service stack. Otherwise, in the wizard, each quote form is hosted as a page
        /// fragment in mllFormsContainer.
        /// </summary>
        public void SetFormsList(APPAppointmentItem pAppt)
        {
            if (pAppt.Forms != null && pAppt.Forms.Count > 0)
            {
                // The list view and adapter are created once and reused; later calls only swap the
                // adapter's source. Either way the list view is added to mllServiceStack again. It
                // must not still be a child of another layout at that point, because Android
                // rejects adding a view that already has a parent.
                if (mFormsListView == null || mFormsAdapter == null)
                {
                    mFormsListView = new WrappableListView(mActivity);
                    var formParams = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.WrapContent);
                    mFormsListView.LayoutParameters = formParams;

                    mFormsAdapter = new FormsAdapter(mActivity, pAppt.Forms, Labels.form_forms_required);
                    mFormsListView.Adapter = mFormsAdapter;
                    mllServiceStack.AddView(mFormsListView);
                }
                else
                {
                    mFormsAdapter.SetSource(pAppt.Forms, Labels.form_forms_required);
                    mFormsAdapter.NotifyDataSetChanged();
                    mllServiceStack.AddView(mFormsListView);
                }

                // The fragment's view is re-laid out and redrawn so the wrap-content list takes
                // its new height.
                this.View.RequestLayout();
                this.View.Invalidate();
                this.mllServiceStack.Invalidate();
                // Returning here means the quote forms below are never built when the appointment
                // has its own forms.
                return;
            }
            else
            {
                // Quote forms exist only in the wizard. When AWController or its mQuoteForms is
                // null, nothing is changed.
                if(AWController != null && AWController.mQuoteForms != null)
                {                    
                    if (AWController.mQuoteForms.Count > 0)
                    {
                        // The loader is made visible before the forms are built. Nothing in this
                        // method hides it again.
                        pbFormsLoader.Visibility = ViewStates.Visible;
                        mllFormsContainer.RemoveAllViews();
                        // The containers, page instances and form fragments are reset so callbacks
                        // and lookups from an earlier build cannot touch views that were removed.
                        AWController.mFormWebViewContainers = new Dictionary<long, FrameLayout>();
                        AWController.mFormPageInstances = new List<FormExtPageCS>();
                        mFragmentList = new List<MauiPageFragment>();

                        var fragmentManager = AWController.SupportFragmentManager;
                        var transaction = fragmentManager.BeginTransaction();
                        // prevId chains each container below the previous one in the relative
                        // layout, and the first one aligns to the parent top. formIndex is 1-based
                        // and is handed to both the page and its fragment.
                        var prevId = 0;
                        var formIndex = 0;
                        foreach (FormValidationItem item in AWController.mQuoteForms)
                        {
                            formIndex++;
                            item.PageInstance = new FormExtPageCS();
                            item.PageInstance.SetUri(item.FormUrl);
                            item.PageInstance.Index = formIndex;

                            var newFragment = new MauiPageFragment(item.PageInstance, formIndex);
                            mFragmentList.Add(newFragment);

                            var newWebView = new FrameLayout(mActivity);
                            // The container id comes from the form's Index, so each container gets
                            // its own id for the Below rule and for the fragment transaction. For
                            // example, Index 0 gives 101 and Index 1 gives 102.
                            newWebView.Id = 101 + (int)item.Index;

                            // Each container starts 10px tall. Its real height arrives later
                            // through the page's Resize callback, which calls OnFormHeightChanged.
                            var rlParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, 10);
                            if (prevId > 0)
                                rlParams.AddRule(LayoutRules.Below, prevId);
                            else
                                rlParams.AddRule(LayoutRules.AlignParentTop);


                            newWebView.LayoutParameters = rlParams;
                            newWebView.SetBackgroundColor(Color.White);
                            mllFormsContainer.AddView(newWebView);

                            // Each fragment is placed into its container by id and tagged with its
                            // FormUrl. All of them go into one transaction that is committed after
                            // the loop, once every container is attached.
                            transaction.Add(newWebView.Id, newFragment, item.FormUrl);

                            // Containers are keyed by the form's Index. Dictionary.Add throws if
                            // two forms share an Index.
                            AWController.mFormWebViewContainers.Add(item.Index, newWebView);
                            // Every callback captures its own item, so height, validation and
                            // submit events reach the right form. TouchStart and TouchEnd stop and
                            // resume mListView intercepting touches, so the user can scroll inside
                            // a form page.
                            item.PageInstance.Resize = (height) => OnFormHeightChanged(item, height);
                            item.PageInstance.Validation = (isValid) => OnFormValidated(item, isValid);
                            item.PageInstance.TouchStart = () => { Console.WriteLine("touch"); mListView.RequestDisallowInterceptTouchEvent(true); };
                            item.PageInstance.TouchEnd = () => { Console.WriteLine("touch"); mListView.RequestDisallowInterceptTouchEvent(false); };
                            item.PageInstance.Submitted = () => { OnFormSubmitted(item); };

                            mllFormsContainer.RequestDisallowInterceptTouchEvent(true);
                            newWebView.RequestDisallowInterceptTouchEvent(true);

                            prevId = newWebView.Id;

                            AWController.mFormPageInstances.Add(item.PageInstance);

                        }
                        transaction.Commit();
                    }
                    else
                    {
                        // With an empty quote-form list, old containers and page registries are
                        // cleared and nothing new is built.
                        mllFormsContainer.RemoveAllViews();
                        AWController.mFormWebViewContainers = new Dictionary<long, FrameLayout>();
                        AWController.mFormPageInstances = new List<FormExtPageCS>();
                    }
                }             
            }
        }

        /// <summary>
        /// The appointment is found by service id, start time and staff employee id, not by
        /// reference. Nothing happens if no appointment matches. An untimed add-on is removed at
        /// once through ConfirmRemoveAddOn, without a prompt. A timed one changes the appointment
        /// length, so an alert is shown first.
        /// </summary>
        public void RemoveAddOnForItem(BIAddOn pItem, APPAppointmentItem pRequestItem)
        {
            int pAddOnIndex = mAppointments.FindIndex(x => x.ServiceId == pRequestItem.ServiceId && x.TimeFrom == pRequestItem.TimeFrom && x.Staff.EmployeeId == pRequestItem.Staff.EmployeeId);
            if (pAddOnIndex >= 0)
            {
                if (pItem.TimeInMinutes == 0)
                {
                    ConfirmRemoveAddOn(pItem, pAddOnIndex, delegate
                    {
                        // ConfirmRemoveAddOn calls this handler from its worker thread, and only
                        // after a successful server response.
                        mActivity.ToastMessage(string.Format(Labels.appt_removedAddon, pItem.Name), ToastMessageStatus.Info);
                    });
                }
                else
                {
                    // Sticky booking has its own path. The callback given to the alert removes the
                    // add-on locally and records the appointment as the reselect target. It then
                    // opens AWDateTimeFragment in wzContainer so a new time can be picked for the
                    // shorter appointment. No server call is made here.
                    if (BookItApp.CurrentCompany.StickyBooking)
                    {
                        ActivityExtensions.Alert(mActivity, Labels.appt_requireReselectAvailability, string.Format(Messages.appt_removeTimedAddOn_reselectDateAndTime, pItem.Name), Labels.common_yes, Labels.common_no_keepWhatIHave, delegate
                        {
                            mAppointments[pAddOnIndex].SelectedAddOns = mAppointments[pAddOnIndex].SelectedAddOns.Where(x => x.AddOnId != pItem.AddOnId).ToList();

                            mAppointmentReselectDateTimeTarget = mAppointments[pAddOnIndex];

                            var fragment = new AWDateTimeFragment(this);
                            var transaction = ((FragmentActivity)mActivity).SupportFragmentManager.BeginTransaction();
                            transaction.Replace(Resource.Id.wzContainer, fragment, "ReselectAvailability");
                            transaction.AddToBackStack("reselectAvailabilityFragment");
                            transaction.Commit();
                        });
                    }
                    else
                    {
                        // Without sticky booking, the callback given to the alert removes the
                        // add-on through ConfirmRemoveAddOn and keeps the current time.
                        ActivityExtensions.Alert(mActivity, Labels.appt_removeAddOn, string.Format(Messages.appt_removeTimedAddOn_alert, pItem.Name), Labels.common_yes, Labels.common_no_keepWhatIHave, delegate
                        {
                            ConfirmRemoveAddOn(pItem, pAddOnIndex, delegate
                            {
                                mActivity.ToastMessage(string.Format(Labels.appt_removedAddon, pItem.Name), ToastMessageStatus.Info);
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Only mAppointments[0] is edited. Null lists count as empty, because a null Count in the
        /// ?. comparison is not greater than 0. When all three lists are empty, nothing happens.
        /// Otherwise the work runs on a pool thread in a fixed order: additions, then deletions,
        /// then changes.
        /// </summary>
        public void SelectAddOnsForExistingAppointment(List<BIAddOn> added, List<BIAddOn> deleted, List<BIAddOn> changed)
        {
            if (mAppointments[0].SelectedAddOns == null)
                mAppointments[0].SelectedAddOns = new List<BIAddOn>();

            // currentAddOns is a fresh copy, and each step below assigns a new list to
            // SelectedAddOns instead of editing the old one.
            List<BIAddOn> currentAddOns = mAppointments[0].SelectedAddOns.ToList<BIAddOn>();

            if (added?.Count > 0 || changed?.Count > 0 || deleted?.Count > 0)
            {
                string errorMessage = "";
                var progressDialog = new Android.App.ProgressDialog(mActivity);

                progressDialog = StaticHelper.GetLoadingDialog(mActivity);
                ThreadPool.QueueUserWorkItem((WaitCallback)delegate
                {
                    try
                    {
                        APPMessage<bool> addOnsResult = new APPMessage<bool>();

                        // Connectivity is read once for the whole batch. Offline, additions and
                        // changes are skipped with a message, but deletions still apply because
                        // they need no server check. No active network counts as offline.
                        bool netStatus = Android.Net.ConnectivityManager.FromContext(BookItApp.Current.ApplicationContext).ActiveNetworkInfo?.IsConnectedOrConnecting == true;
                        if (added != null && added.Count > 0)
                        {
                            if (netStatus)
                            {
                                // The ids of all additions are validated in one request. If
                                // validation fails, none of them is added and the server's message
                                // is appended to errorMessage.
                                var result = WebServiceAvailability.ValidateAddAddOnRequest(mActivity, added.Select(x => x.AddOnId).ToList<long>(), mAppointments[0]);
                                if (result.Status == APPConstant.StatusSuccess)
                                {

                                    foreach (BIAddOn item in added)
                                    {
                                        if (mAppointments[0].SelectedAddOns == null)
                                            mAppointments[0].SelectedAddOns = new List<BIAddOn>();

                                        // If an add-on carries a pricing-tier service, its length
                                        // replaces both the service length and the appointment
                                        // duration, and the tier is then cleared on the item. For
                                        // example, a 60-minute service with a 75-minute tier ends
                                        // up with LengthMins and Duration both 75.
                                        if (item.ServicesForPricingTier != null)
                                        {
                                            mAppointments[0].Service.LengthMins = item.ServicesForPricingTier.LengthMins;
                                            mAppointments[0].Duration = item.ServicesForPricingTier.LengthMins;
                                            item.ServicesForPricingTier = null;
                                        }

                                        // A matching selected add-on takes the new discount and
                                        // price. The incoming item is then appended to a copy of
                                        // the list in either case.
                                        BIAddOn existing = mAppointments[0].SelectedAddOns.FirstOrDefault(x => x.AddOnId == item.AddOnId);

                                        if (existing != null)
                                        {
                                            existing.Discount = item.Discount;
                                            existing.Price = item.Price;
                                        }

                                        currentAddOns = mAppointments[0].SelectedAddOns.ToList();
                                        currentAddOns.Add(item);
                                        mAppointments[0].SelectedAddOns = currentAddOns;
                                    }
                                }
                                else
                                {
                                    errorMessage += result.Message;
                                }
                            }
                            else
                            {
                                errorMessage += Labels.info_SelectiveOfflineText + "\n";
                            }
                        }
                        // Deletions need no validation, and each one keeps every selected add-on
                        // whose AddOnId differs from it.
                        if (deleted != null && deleted.Count > 0)
                        {
                            foreach (BIAddOn item in deleted)
                            {
                                if (mAppointments[0].SelectedAddOns == null)
                                    mAppointments[0].SelectedAddOns = new List<BIAddOn>();

                                if (item.ServicesForPricingTier != null)
                                {
                                    mAppointments[0].Service.LengthMins = item.ServicesForPricingTier.LengthMins;
                                    mAppointments[0].Duration = item.ServicesForPricingTier.LengthMins;
                                    item.ServicesForPricingTier = null;
                                }

                                currentAddOns = mAppointments[0].SelectedAddOns.Where(x => x.AddOnId != item.AddOnId).ToList();
                                mAppointments[0].SelectedAddOns = currentAddOns;
                            }
                        }

                        if (changed != null && changed.Count > 0)
                        {
                            if (netStatus)
                            {
                                // Changes are validated together in the same way. Matching
                                // selections take the new discount and price, and the list is then
                                // reassigned as a copy.
                                var result = WebServiceAvailability.ValidateChangeAddOnRequest(mActivity, changed.Select(x => x.AddOnId).ToList<long>(), mAppointments[0]);
                                if (result.Status == APPConstant.StatusSuccess)
                                {
                                    foreach (BIAddOn item in changed)
                                    {
                                        if (mAppointments[0].SelectedAddOns == null)
                                            mAppointments[0].SelectedAddOns = new List<BIAddOn>();

                                        if (item.ServicesForPricingTier != null)
                                        {
                                            mAppointments[0].Service.LengthMins = item.ServicesForPricingTier.LengthMins;
                                            mAppointments[0].Duration = item.ServicesForPricingTier.LengthMins;
                                            item.ServicesForPricingTier = null;
                                        }

                                        BIAddOn old = mAppointments[0].SelectedAddOns.FirstOrDefault(x => x.AddOnId == item.AddOnId);

                                        if (old != null)
                                        {
                                            old.Discount = item.Discount;
                                            old.Price = item.Price;
                                        }

                                        currentAddOns = mAppointments[0].SelectedAddOns.ToList<BIAddOn>();
                                        mAppointments[0].SelectedAddOns = currentAddOns;
                                    }
                                }
                                else
                                {
                                    errorMessage += result.Message;
                                }
                            }
                            else
                            {
                                errorMessage += Labels.info_SelectiveOfflineText + "\n";
                            }
                        }

                        // The checked changes are then sent to the server, which prices them;
                        // UpdateAppointment dismisses the dialog and refreshes the page.
                        UpdateAppointment(added, changed, deleted, progressDialog);
                    }
                    catch (Exception ex)
                    {
                        // Any exception in this worker is logged and the loading indicator is
                        // hidden on the UI thread.
                        AndroidLogHelper.LogError(GlobalLogTag, "SelectAddAddOnsForExistingAppointment(): ", ex);

                        mActivity.RunOnUiThread(delegate
                        {
                            HideLoading();
                        });
                    }
                });
            }
        }


        /// <summary>
        /// The add-on is removed locally before the server call, and that removal stays even if the
        /// call fails. The whole mAppointments list is sent for repricing. On success the
        /// completion handler runs on the worker thread and the server's list is shown. On failure
        /// the local list is shown.
        /// </summary>
        public void ConfirmRemoveAddOn(BIAddOn pItem, int pAddOnIndex, System.Action completionHandler)
        {
            this.mAppointments[pAddOnIndex].SelectedAddOns = this.mAppointments[pAddOnIndex].SelectedAddOns.Where(x => x.AddOnId != pItem.AddOnId).ToList();

            ShowLoading();

            ThreadPool.QueueUserWorkItem((WaitCallback)delegate
            {
                var temp = WebServiceAvailability.SelectScheduleItemForBook(mActivity, mAppointments);
                if (temp.Status == APPConstant.StatusSuccess)
                {
                    if (completionHandler != null)
                        completionHandler();

                    //reload the details to reflect changes (need to ensure all critical values have been reflected in mItem)
                    AndroidLogHelper.LogInfo("BookIt_vs_Scheduler_AppServices_api_Trace*ConfirmRemoveAddOn2 |response=" + TelleLio.AndroidNS.Helpers.WebServiceUtils.GetAmArrayJsonString(mAppointments));

                    mActivity.RunOnUiThread(delegate
                    {
                        // Every returned appointment is shown, as the booking may hold several.
                        UpdateServices(temp.Data);

                    });
                }
                else
                {
                    this.mActivity.RunOnUiThread(delegate
                    {
                        UpdateServices(mAppointments);
                    });
                }

                // HideLoading is posted after the UpdateServices post, so the UI thread runs the
                // refresh first.
                mActivity.RunOnUiThread(delegate
                {
                    HideLoading();
                });
            });
        }


        /// <summary>
        /// The prompt names the service at pIndex. After confirmation, that entry is removed on a
        /// worker thread and the rest is repriced. If the server returns no appointments, the
        /// screen is not refreshed, but the local list has already lost the entry.
        /// </summary>
        public void RemoveServiceFromAppointment(int pIndex)
        {
            string serviceName = mAppointments[pIndex].ServiceName;
            string bodyMsg = string.Format(Messages.appt_removeAddedSvc_prompt, serviceName);

            mActivity.AlertPrompt(Labels.appt_removeService, bodyMsg, delegate
            {
                ShowLoading();

                ThreadPool.QueueUserWorkItem((WaitCallback)delegate
                {
                    this.mAppointments.RemoveAt(pIndex);

                    APPMessage<List<APPAppointmentItem>> mTemp = WebServiceAvailability.SelectScheduleItemForBook(this.mActivity, this.mAppointments);

                    if (mTemp.Data != null && mTemp.Data.Count > 0)
                    {
                        if (mTemp.Status == APPConstant.StatusSuccess)
                        {
                            mActivity.RunOnUiThread(delegate
                            {
                                UpdateServices(mTemp.Data);
                            });
                        }
                        else
                        {
                            mActivity.RunOnUiThread(delegate
                            {
                                UpdateServices(this.mAppointments);
                            });
                        }
                    }

                    mActivity.RunOnUiThread(delegate
                    {
                        HideLoading();
                    });
                });
            });



        }



        /// <summary>
        /// An empty VirtualCode means a plain coupon: the coupon id is set and the package ids are
        /// cleared. Otherwise the discount is backed by a purchased package: the coupon id is
        /// cleared and the package ids are set. Only the first appointment changes, and the
        /// fragment's mApplied fields mirror it before repricing.
        /// </summary>
        public void RedeemCoupon(BIServiceDiscount pDiscount, LoadingButton pButton)
        {
            pButton.ShowLoading();

            ThreadPool.QueueUserWorkItem((WaitCallback)delegate
            {
                if (string.IsNullOrEmpty(pDiscount.VirtualCode))
                {
                    mAppliedCouponId = pDiscount.DiscountId;
                    mAppliedPackageId = null;
                    mAppliedPurchasedPackageId = null;

                    var app = this.mAppointments.FirstOrDefault();
                    if (app != null)
                    {
                        app.CouponId = pDiscount.DiscountId;
                        app.PackageId = null;
                        app.PackagePurchaseId = null;
                    }
                }
                else
                {
                    mAppliedCouponId = null;
                    mAppliedPackageId = pDiscount.PackageId;
                    mAppliedPurchasedPackageId = pDiscount.PackagePurchaseId;

                    var app = this.mAppointments.FirstOrDefault();
                    if (app != null)
                    {
                        app.CouponId = null;
                        app.PackageId = pDiscount.PackageId;
                        app.PackagePurchaseId = pDiscount.PackagePurchaseId;
                    }
                }


                var temp = WebServiceAvailability.SelectScheduleItemForBook(mActivity, mAppointments);

                mActivity.RunOnUiThread(delegate
                {
                    if (temp.Status == BookItCore.APPConstant.StatusSuccess)
                    {
                        UpdateServices(temp.Data);
                    }
                    else
                    {
                        UpdateServices(mAppointments);
                    }

                    pButton.HideLoading();
                });
            });
        }

        /// <summary>
        /// No coupon or package fields are changed here. mAppointments is sent for repricing as it
        /// stands, and the screen is refreshed with the result. The button's loading state is
        /// cleared either way.
        /// </summary>
        public void UnredeemCoupons(LoadingButton pButton)
        {
            pButton.ShowLoading();

            ThreadPool.QueueUserWorkItem((WaitCallback)delegate
            {

                var temp = WebServiceAvailability.SelectScheduleItemForBook(mActivity, mAppointments);

                mActivity.RunOnUiThread(delegate
                {
                    if (temp.Status == BookItCore.APPConstant.StatusSuccess)
                    {
                        UpdateServices(temp.Data);
                    }
                    else
                    {
                        UpdateServices(mAppointments);
                    }

                    pButton.HideLoading();
                });
            });
        }

        /// <summary>
        /// Returns false only when the chosen package is missing or not redeemable; both cases show
        /// a warning toast. Otherwise it returns true, including when a picker is opened and the
        /// result arrives later. pAnimate only controls whether loading is shown, and HideLoading
        /// is still called on every path that ends a request.
        /// </summary>
        public bool RedeemFromPackage(APPAppointmentItem pAppt, LoadingButton pButton, ThemeTextView pLabel, bool pAnimate, APPUserPackages pRedeemSpecificPackage)
        {
            if (pAppt.PackagesAvailableIn.Count > 1)
            {
                if (pRedeemSpecificPackage != null)
                {
                    if (pAnimate)
                        pButton.ShowLoading();
                    // With several packages and a specific one requested, the package is looked up
                    // by PackagePurchaseId among those the appointment can use.
                    var package = pAppt.PackagesAvailableIn.Where(x => x.PackagePurchaseId == pRedeemSpecificPackage.PackagePurchaseId).FirstOrDefault();


                    if (package == null)
                    {
                        mActivity.RunOnUiThread(delegate ()
                        {
                            mActivity.ToastMessage(BookItCore.AppLocalization.Labels.package_cannotRedeem, ToastMessageStatus.Warning, ToastLength.Short);
                            pButton.HideLoading();
                        });
                        return false;
                    }
                    if (!package.PackageOptions.IsRedeemable)
                    {
                        mActivity.RunOnUiThread(delegate ()
                        {
                            mActivity.ToastMessage(BookItCore.AppLocalization.Labels.package_cannotRedeem, ToastMessageStatus.Warning, ToastLength.Short);
                            pButton.HideLoading();
                        });
                        return false;
                    }

                    // The appointment is matched by start time, service id and staff employee id.
                    // The coupon id and AppliedDiscount are cleared so that only the package
                    // applies, the mirror image of RedeemCoupon.
                    var indexAppt = mAppointments.FindIndex(x => x.TimeFrom == pAppt.TimeFrom && x.Service.ServiceId == pAppt.ServiceId && x.Staff.EmployeeId == pAppt.Staff.EmployeeId);
                    mAppointments[indexAppt].PackageId = package.PackageId;
                    mAppointments[indexAppt].PackagePurchaseId = package.PackagePurchaseId;
                    mAppointments[indexAppt].RedeemablePackage = pRedeemSpecificPackage;

                    mAppointments[indexAppt].CouponId = null;
                    mAppointments[indexAppt].PricingDetails.AppliedDiscount = null;

                    mAppliedCouponId = null;
                    mAppliedPackageId = package.PackageId;
                    mAppliedPurchasedPackageId = package.PackagePurchaseId;

                    ThreadPool.QueueUserWorkItem((WaitCallback)delegate
                    {
                        var temp = WebServiceAvailability.SelectScheduleItemForBook(mActivity, mAppointments);

                        mActivity.RunOnUiThread(delegate ()
                        {
                            if (temp.Status == BookItCore.APPConstant.StatusSuccess)
                            {
                                UpdateServices(temp.Data);
                            }
                            else
                            {
                                UpdateServices(mAppointments);
                            }

                            pButton.HideLoading();
                        });
                    });
                }
                else
                {

                    // With several packages and none chosen, SelectListActivity lists them by
                    // PackagePurchaseId and PackageName. It is started with request code 0, so the
                    // choice comes back through the fragment's activity result.
                    Intent intent = new Intent(mActivity, typeof(SelectListActivity));
                    var selectListItems = pAppt.PackagesAvailableIn.Select(x => new SelectListItem(x.PackagePurchaseId, x.PackageName, "", null, "")).ToList();
                    intent.PutExtra("items", JsonConvert.SerializeObject(selectListItems));
                    intent.PutExtra("instructions", BookItCore.AppLocalization.Messages.package_redeem_choosePackage);
                    // The sender carries only the service id, start time and staff employee id,
                    // the same three fields used elsewhere to find the appointment in
                    // mAppointments.
                    APPAppointmentItem tempAppointmentItem = new APPAppointmentItem
                    {
                        ServiceId = pAppt.ServiceId,
                        TimeFrom = pAppt.TimeFrom = pAppt.TimeFrom,
                        Staff = new BIEmployee
                        {
                            EmployeeId = pAppt.Staff.EmployeeId,
                        },
                    };
                    intent.PutExtra("sender", JsonConvert.SerializeObject(tempAppointmentItem));

                    this.StartActivityForResult(intent, 0);
                }
            }
            else
            {
                if (pAnimate)
                    pButton.ShowLoading();
                // With one package, or none, the first is used. An empty PackagesAvailableIn gives
                // null and ends in the cannot-redeem toast with false.
                var package = pAppt.PackagesAvailableIn.FirstOrDefault();
                if (package == null)
                {
                    mActivity.RunOnUiThread(delegate ()
                    {
                        mActivity.ToastMessage(BookItCore.AppLocalization.Labels.package_cannotRedeem, ToastMessageStatus.Warning, ToastLength.Short);
                        pButton.HideLoading();
                    });
                    return false;
                }
                if (!package.PackageOptions.IsRedeemable)
                {
                    mActivity.RunOnUiThread(delegate ()
                    {
                        mActivity.ToastMessage(BookItCore.AppLocalization.Labels.package_cannotRedeem, ToastMessageStatus.Warning, ToastLength.Short);
                        pButton.HideLoading();
                    });
                    return false;
                }

                // Here RedeemablePackage takes pRedeemSpecificPackage as passed, while the package
                // ids come from the first available package. Repricing then follows as in the
                // branch above.
                var indexAppt = mAppointments.FindIndex(x => x.TimeFrom == pAppt.TimeFrom && x.Service.ServiceId == pAppt.ServiceId && x.Staff.EmployeeId == pAppt.Staff.EmployeeId);
                mAppointments[indexAppt].PackageId = package.PackageId;
                mAppointments[indexAppt].PackagePurchaseId = package.PackagePurchaseId;
                mAppointments[indexAppt].RedeemablePackage = pRedeemSpecificPackage;

                mAppointments[indexAppt].CouponId = null;
                mAppointments[indexAppt].PricingDetails.AppliedDiscount = null;

                mAppliedCouponId = null;
                mAppliedPackageId = package.PackageId;
                mAppliedPurchasedPackageId = package.PackagePurchaseId;

                ThreadPool.QueueUserWorkItem((WaitCallback)delegate
                {
                    var temp = WebServiceAvailability.SelectScheduleItemForBook(mActivity, mAppointments);

                    mActivity.RunOnUiThread(delegate ()
                    {
                        if (temp.Status == BookItCore.APPConstant.StatusSuccess)
                        {
                            UpdateServices(temp.Data);
                        }
                        else
                        {
                            UpdateServices(mAppointments);
                        }

                        pButton.HideLoading();
                    });
                });
            }
            return true;
        }

        #endregion

    }
}
