/*
 * Binds one appointment item to an already inflated detail layout. InitViews finds the child views
 * and applies shared labels, fonts and colours. The constructor then fills the what, where, who
 * and when rows, the form and aftercare buttons, the package-redemption controls, the
 * special-request row, and the old/new change rows. Redeem and unredeem work is handed to an
 * IRedeemableAppointmentDelegate, and mRedeemedFromPackage tracks which of the two the next button
 * press runs. InitViews must run before any field is used. The PreviousSettings block runs last so
 * that its "Old" text replaces the detail text set earlier.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Enums;
using TelleLio.Models.Helpers;
using System;
using System.Linq;

namespace TelleLio.AndroidNS.Subclasses
{
    public class ServiceDetailView : Java.Lang.Object
    {
        public LinearLayout llForm, llAftercare, llDivider;
        public Button btnForm, btnAftercare, btnRemoveDetail;
        public ThemeTextView llDividerTitle;

        public LinearLayout llWhat, llNewWhat;
        public ThemeTextView tvWhatTitle, tvWhatDetail, tvNewWhatDetail;
        public LinearLayout llWhere, llNewWhere;
        public ThemeTextView tvWhereTitle, tvWhereDetail, tvNewWhereDetail;
        public LinearLayout llWho, llNewWho;
        public ThemeTextView tvWhoTitle, tvWhoDetail, tvNewWhoDetail;
        public LinearLayout llWhen, llNewWhen;
        public ThemeTextView tvWhenTitle, tvWhenDetail, tvNewWhenDetail;

        public LinearLayout llSpecialRequest;
        public ImageView ivSpecialRequest;
        public ThemeTextView tvSpecialRequest;

        public LinearLayout llRedeemFromPackage;
        public LoadingButton btnRedeemFromPackage;
        public ThemeTextView tvPackageLabel;

        /// <summary>
        /// When this is null, the package-redemption row stays hidden and no redeem handler is
        /// attached.
        /// </summary>
        public IRedeemableAppointmentDelegate mRedeemablesDelegate;

        public SharedCore.Domain.APPAppointmentItem mAppointment;
        /// <summary>
        /// The click handler reads this flag to choose between redeem and unredeem, then flips it.
        /// It starts true when the item is already linked to a package purchase or is auto-redeemed
        /// during binding.
        /// </summary>
        public bool mRedeemedFromPackage;
        /// <summary>
        /// This is set only when the constructor receives an index; otherwise it keeps its default
        /// of 0.
        /// </summary>
        public int StackIndex;

        private Context mContext;

        /// <summary>
        /// Every lookup expects its id in the given view, because FindViewById returns null for an
        /// id that is missing and the styling calls below would then throw.
        /// </summary>
        public void InitViews(View pView)
        {
            var theme = BookItApp.Theme;

            llForm = pView.FindViewById<LinearLayout>(Resource.Id.llForm);
            btnForm = pView.FindViewById<Button>(Resource.Id.btnForm);

            llAftercare = pView.FindViewById<LinearLayout>(Resource.Id.llAftercare);
            btnAftercare = pView.FindViewById<Button>(Resource.Id.btnAftercare);

            llDivider = pView.FindViewById<LinearLayout>(Resource.Id.llDivider);
            llDividerTitle = pView.FindViewById<ThemeTextView>(Resource.Id.llDividerTitle);

            btnRemoveDetail = pView.FindViewById<Button>(Resource.Id.btnRemoveDetail);

            llWhat = pView.FindViewById<LinearLayout>(Resource.Id.llWhat);
            tvWhatTitle = pView.FindViewById<ThemeTextView>(Resource.Id.tvWhatTitle);
            tvWhatDetail = pView.FindViewById<ThemeTextView>(Resource.Id.tvWhatDetail);

            llNewWhat = pView.FindViewById<LinearLayout>(Resource.Id.llNewWhat);
            tvNewWhatDetail = pView.FindViewById<ThemeTextView>(Resource.Id.tvNewWhatDetail);

            llWhere = pView.FindViewById<LinearLayout>(Resource.Id.llWhere);
            tvWhereTitle = pView.FindViewById<ThemeTextView>(Resource.Id.tvWhereTitle);
            tvWhereDetail = pView.FindViewById<ThemeTextView>(Resource.Id.tvWhereDetail);

            llNewWhere = pView.FindViewById<LinearLayout>(Resource.Id.llNewWhere);
            tvNewWhereDetail = pView.FindViewById<ThemeTextView>(Resource.Id.tvNewWhereDetail);

            llWho = pView.FindViewById<LinearLayout>(Resource.Id.llWho);
            tvWhoTitle = pView.FindViewById<ThemeTextView>(Resource.Id.tvWhoTitle);
            tvWhoDetail = pView.FindViewById<ThemeTextView>(Resource.Id.tvWhoDetail);

            llNewWho = pView.FindViewById<LinearLayout>(Resource.Id.llNewWho);
            tvNewWhoDetail = pView.FindViewById<ThemeTextView>(Resource.Id.tvNewWhoDetail);

            llWhen = pView.FindViewById<LinearLayout>(Resource.Id.llWhen);
            tvWhenTitle = pView.FindViewById<ThemeTextView>(Resource.Id.tvWhenTitle);
            tvWhenDetail = pView.FindViewById<ThemeTextView>(Resource.Id.tvWhenDetail);

            llNewWhen = pView.FindViewById<LinearLayout>(Resource.Id.llNewWhen);
            tvNewWhenDetail = pView.FindViewById<ThemeTextView>(Resource.Id.tvNewWhenDetail);

            llSpecialRequest = pView.FindViewById<LinearLayout>(Resource.Id.llSpecialRequest);
            ivSpecialRequest = pView.FindViewById<ImageView>(Resource.Id.ivSpecialRequest);
            tvSpecialRequest = pView.FindViewById<ThemeTextView>(Resource.Id.tvSpecialRequest);

            llRedeemFromPackage = pView.FindViewById<LinearLayout>(Resource.Id.llRedeemFromPackage);
            btnRedeemFromPackage = pView.FindViewById<LoadingButton>(Resource.Id.btnRedeemFromPackage);
            tvPackageLabel = pView.FindViewById<ThemeTextView>(Resource.Id.tvPackageLabel);

            btnAftercare.Text = BookItCore.AppLocalization.Labels.appt_aftercare;
            btnAftercare.SetTypeface(theme.SubtitleFont, Android.Graphics.TypefaceStyle.Bold);
            btnForm.Text = BookItCore.AppLocalization.Labels.appt_form;
            btnForm.SetTypeface(theme.SubtitleFont, Android.Graphics.TypefaceStyle.Bold);

            tvWhoTitle.Type = LabelType.TitleText;
            tvWhenTitle.Type = LabelType.TitleText;
            tvWhatTitle.Type = LabelType.TitleText;
            tvWhereTitle.Type = LabelType.TitleText;

            tvWhoTitle.Text = BookItCore.AppLocalization.Labels.appt_who;
            tvWhenTitle.Text = BookItCore.AppLocalization.Labels.appt_when;
            tvWhatTitle.Text = BookItCore.AppLocalization.Labels.appt_what;
            tvWhereTitle.Text = BookItCore.AppLocalization.Labels.appt_where;

            // The "new" rows start hidden, and only the PreviousSettings block in the constructor
            // shows them again.
            llNewWho.Visibility = ViewStates.Gone;
            llNewWhen.Visibility = ViewStates.Gone;
            llNewWhat.Visibility = ViewStates.Gone;
            llNewWhere.Visibility = ViewStates.Gone;

            tvNewWhoDetail.Type = LabelType.TitleText;
            tvNewWhenDetail.Type = LabelType.TitleText;
            tvNewWhatDetail.Type = LabelType.TitleText;
            tvNewWhereDetail.Type = LabelType.TitleText;

            // New values use the theme's success colour, so they stand apart from the old values
            // in the rows above.
            tvNewWhoDetail.SetTextColor(theme.BGSuccess);
            tvNewWhenDetail.SetTextColor(theme.BGSuccess);
            tvNewWhatDetail.SetTextColor(theme.BGSuccess);
            tvNewWhereDetail.SetTextColor(theme.BGSuccess);
        }
        /// <summary>
        /// The steps run in order: views, divider, form and aftercare, detail text, redemption,
        /// special request, change highlights. Later steps may overwrite text set by earlier ones,
        /// such as the quantity suffix on the what row.
        /// </summary>
        public ServiceDetailView(Context pContext, View pView, SharedCore.Domain.APPAppointmentItem pItem, IRedeemableAppointmentDelegate pRedeemablesDelegate, int? pIndex = null)
        {
            // This auth supplies the UserId that scopes the cached special-request photos in the
            // click handler further down.
            var auth = new SharedCore.AuthServices.LocalAuth(pView.Context.PackageName);

            //Set shared/standard colors & styles

            InitViews(pView);
            mContext = pContext;
            mRedeemablesDelegate = pRedeemablesDelegate;
            mAppointment = pItem;

            // The divider title is always hidden. The divider line itself shows only when an index
            // is passed.
            llDividerTitle.Visibility = ViewStates.Gone;
            if (pIndex != null)
            {
                StackIndex = pIndex ?? 0;
                llDivider.Visibility = ViewStates.Visible;
            }
            else
            {
                llDivider.Visibility = ViewStates.Gone;
            }

            // A status of 0 hides both the form and aftercare rows. For any other status, each row
            // depends on its own data, and the aftercare row otherwise keeps its layout
            // visibility.
            if (pItem.Status == 0)
            {
                llForm.Visibility = ViewStates.Gone;
                llAftercare.Visibility = ViewStates.Gone;
            }
            else
            {
                if (string.IsNullOrEmpty(pItem.AftercareMessage))
                {
                    llAftercare.Visibility = ViewStates.Gone;
                }
                else
                {
                    btnAftercare.Click += (s, e) =>
                    {
                        AftercareActivity.OpenActivity(mContext, pItem.AftercareTitle, pItem.AftercareMessage);
                    };
                }
                // A FormDataId of 0 means the item has no form.
                if (pItem.FormDataId == 0)
                {
                    llForm.Visibility = ViewStates.Gone;
                }
                else
                {
                    llForm.Visibility = ViewStates.Visible;
                    btnForm.Click += (s, e) =>
                    {
                        // The form button navigates only when the context is an Activity;
                        // otherwise a click does nothing.
                        if (mContext is Android.App.Activity)
                        {
                            Helpers.Data.GoToFormSummary(mContext as Android.App.Activity, pItem.FormDataId, false);
                        }
                    };
                }
            }

            tvWhatDetail.Text = pItem.ServiceName;

            // A null or zero quantity leaves the plain service name. For example, Qty 2 gives
            // "Name x " plus common_spots_fmt formatted with 2, while Qty 1 uses the singular
            // common_spot_fmt.
            if (pItem.Qty.GetValueOrDefault(0) > 0)
            {
                tvWhatDetail.Text = $"{pItem.ServiceName} x {string.Format((pItem.Qty.Value > 1) ? BookItCore.AppLocalization.Labels.common_spots_fmt : BookItCore.AppLocalization.Labels.common_spot_fmt, pItem.Qty.Value)}";
            }

            // A missing staff member hides the who row. When staff is present, only the first name
            // is shown.
            if (pItem.Staff == null)
            {
                llWho.Visibility = ViewStates.Gone;
            }
            else
            {
                tvWhoDetail.Text = pItem.Staff.FirstName;
            }
            
            tvWhenDetail.Text = SharedCore.Helpers.StringFormatHelper.GetFullDateAndTimeLine(pItem.AppointmentDate, pItem.TimeFrom, pItem.TimeTo);

            // A mobile item with an address shows the address; otherwise the store location name
            // is shown. When neither is available, the where text keeps its layout value.
            if (pItem.IsMobile && pItem.MobileAddress != null)
            {
                tvWhereDetail.Text = pItem.MobileAddress.ToString();
            }
            else if (pItem.StoreLocation != null)
            {
                tvWhereDetail.Text = pItem.StoreLocation.LocationName.ToString();
            }

            tvPackageLabel.Text = "";
            // SetTextSize is given pixels, so 12 dp is converted to pixels for this context first.
            tvPackageLabel.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(12, pContext));
            tvPackageLabel.SetTextColor(ContextCompat.GetColorStateList(pView.Context, Resource.Color.bgDanger));
            bool isRedeemable = pItem.IsPackagedServiceRedeemable();
            // The row is hidden first. It is shown again only when a delegate exists and the item
            // is either redeemable or already carries a package purchase id.
            llRedeemFromPackage.Visibility = ViewStates.Gone;
            if (mRedeemablesDelegate != null)
            {
                if (isRedeemable || pItem.PackagePurchaseId.HasValue)
                {
                    //this item is redeemable, show option in GUI
                    llRedeemFromPackage.Visibility = ViewStates.Visible;
                    if (isRedeemable)
                    {
                        // Redeemable items first get the unredeemed look, which the purchase-id or
                        // RedeemablePackage branches below may replace.
                        mRedeemablesDelegate.ShowUnredeemPackageChanges(btnRedeemFromPackage, tvPackageLabel, pItem, false);
                    }
                    btnRedeemFromPackage.Enabled = true;
                    // Each press runs redeem when the flag is false, passing true and no package,
                    // or unredeem when it is true. The flag flips right after the call without any
                    // check of the delegate's result.
                    btnRedeemFromPackage.Click += (sender, e) =>
                    {
                        if (mRedeemedFromPackage == false)
                        {
                            mRedeemablesDelegate.RedeemFromPackage(pItem, btnRedeemFromPackage, tvPackageLabel, true, null);
                        }
                        else
                        {
                            mRedeemablesDelegate.UnRedeemFromPackage(pItem, btnRedeemFromPackage, tvPackageLabel);
                        }
                        mRedeemedFromPackage = !mRedeemedFromPackage;
                    };
                    // An existing package purchase id marks the item as already redeemed and shows
                    // the redeemed look.
                    if (pItem.PackagePurchaseId != null)
                    {
                        //this item has already been redeemed
                        mRedeemedFromPackage = true;
                        mRedeemablesDelegate.ShowRedeemPackageChanges(btnRedeemFromPackage, tvPackageLabel, pItem, false);

                        // Once the status is above 0, the button is disabled, so a redeemed item
                        // can no longer be toggled.
                        if (pItem.Status > 0)
                        {
                            btnRedeemFromPackage.Enabled = false;
                        }
                    }
                    else if (pItem.RedeemablePackage != null)
                    {
                        // An item with a RedeemablePackage but no purchase id is redeemed
                        // automatically during binding. The loading indicator shows, and the call
                        // passes false and the package instead of true and null. The flag is set
                        // before the call, so the next press unredeems.
                        mRedeemedFromPackage = true;
                        btnRedeemFromPackage.ShowLoading();
                        mRedeemablesDelegate.RedeemFromPackage(pItem, btnRedeemFromPackage, tvPackageLabel, false, pItem.RedeemablePackage);
                    }
                }
            }

            // This becomes true when the photo list has at least one entry or the message is
            // non-empty. Only then is the row shown and its click handler attached.
            bool ShowSpecialRequest = false;
            if (pItem.SpecialRequestPhotos != null)
            {
                if (pItem.SpecialRequestPhotos.Count == 0)
                {
                    ivSpecialRequest.Visibility = ViewStates.Gone;
                }
                else
                {
                    ShowSpecialRequest = true;

                    ivSpecialRequest.Visibility = ViewStates.Visible;
                    if (pItem.SpecialRequestPhotos.Count > 0)
                    {
                        //get the first photo and display it
                        var imgBytes = pItem.SpecialRequestPhotos.First();
                        // Only the first entry is decoded. A null entry, or bytes that
                        // BitmapFactory cannot decode, leaves the image view visible but empty.
                        // The cast on the next line requires mContext to be an Activity.
                        Bitmap bitmap = imgBytes == null ? null : BitmapFactory.DecodeByteArray(imgBytes, 0, imgBytes.Length);
                        ((Android.App.Activity)mContext).RunOnUiThread(() => {
                            if (bitmap != null)
                            {

                                ivSpecialRequest.SetImageBitmap(bitmap);
                            }
                        });
                    }
                }
            }
            else
            {
                ivSpecialRequest.Visibility = ViewStates.Gone;
            }
            // An empty message shows the localized "no messages" text, but that alone does not
            // make the row visible.
            if (string.IsNullOrEmpty(pItem.SpecialRequestMessage))
            {
                tvSpecialRequest.Text = BookItCore.AppLocalization.Messages.appt_requests_noMessages;
            }
            else
            {
                ShowSpecialRequest = true;
                tvSpecialRequest.Text = pItem.SpecialRequestMessage;
            }

            if (!ShowSpecialRequest)
            {
                llSpecialRequest.Visibility = ViewStates.Gone;
            }
            else
            {
                // A click highlights the row. Only when at least one photo is non-null does it
                // open SpecialRequestActivity. Exceptions from the handler are written to the
                // console.
                llSpecialRequest.Click += (s, e) =>
                {
                    ViewExtensions.ShowSelectedView(llSpecialRequest, false);
                    try
                    {
                        if (pItem.SpecialRequestPhotos.Any(x => x != null))
                        {
                            // The photos are saved under "currentApptPhotos" for the current user
                            // before the activity opens.
                            SharedCore.Helpers.DataHelper.SaveCachedListData(pItem.SpecialRequestPhotos, "currentApptPhotos", auth.UserId);

                            SpecialRequestActivity.OpenActivity(pContext, pItem.SpecialAdminInstructions, pItem.SpecialRequestMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                };
            }

            // Each change kind is read from the WhatChangedInt flags. For each flagged kind, the
            // original row is prefixed "Old:" and the matching "new" row is shown with "New:" and
            // the current value. Each prefix is its label plus a colon and two spaces.
            if (pItem.PreviousSettings != null)
            {
                var changes = pItem.PreviousSettings.WhatChangedInt;
                bool changedService = AppointmentChangeHelper.IsChanged(changes, AppointmentChanges.Service);
                bool changedEmployee = AppointmentChangeHelper.IsChanged(changes, AppointmentChanges.Employee);
                bool changedLocation = AppointmentChangeHelper.IsChanged(changes, AppointmentChanges.Location);
                bool changedDate = AppointmentChangeHelper.IsChanged(changes, AppointmentChanges.AppointmentDate);
                bool changedStart = AppointmentChangeHelper.IsChanged(changes, AppointmentChanges.StartTime);
                bool changedEnd = AppointmentChangeHelper.IsChanged(changes, AppointmentChanges.EndTime);

                string prefixOldDetail = BookItCore.AppLocalization.Labels.common_old + ":  ";
                string prefixNewDetail = BookItCore.AppLocalization.Labels.common_new + ":  ";

                if (changedService)
                {
                    llNewWhat.Visibility = ViewStates.Visible;
                    // This replaces the quantity-suffixed text set earlier with the previous
                    // service name.
                    tvWhatDetail.Text = prefixOldDetail + pItem.PreviousSettings.ServiceName;
                    tvNewWhatDetail.Text = prefixNewDetail + pItem.ServiceName;
                }
                if (changedEmployee)
                {
                    llNewWho.Visibility = ViewStates.Visible;
                    // The old row shows the stored employee name, while the new row joins the
                    // staff member's first and last names.
                    tvWhoDetail.Text = prefixOldDetail + pItem.PreviousSettings.EmployeeName;
                    // An employee change on an item with no staff shows an empty new name.
                    tvNewWhoDetail.Text = prefixNewDetail + pItem.Staff?.FirstName + " " + pItem.Staff?.LastName;
                }
                if (changedLocation)
                {
                    llNewWhere.Visibility = ViewStates.Visible;
                    // The old location is the stored location when that setting was not mobile,
                    // and otherwise the previous mobile address. When neither is present, the
                    // current where text stays. The new location uses the same rule on the current
                    // item.
                    if (pItem.PreviousSettings.Location != null && pItem.PreviousSettings.IsMobile == false)
                    {
                        tvWhereDetail.Text = prefixOldDetail + pItem.PreviousSettings.Location?.ToString();
                    }
                    else if (pItem.PreviousSettings.MobileAddress != null)
                    {
                        tvWhereDetail.Text = prefixOldDetail + pItem.PreviousSettings.MobileAddress.ToString();
                    }

                    if (pItem.StoreLocation != null && pItem.IsMobile == false)
                    {
                        tvNewWhereDetail.Text = prefixNewDetail + pItem.StoreLocation.LocationName;
                    }
                    else if (pItem.MobileAddress != null)
                    {
                        tvNewWhereDetail.Text = prefixNewDetail + pItem.MobileAddress.ToString();
                    }
                }
                // A change to the date, start time or end time shows both full date-and-time
                // lines: the previous settings and the current item.
                if (changedDate || changedStart || changedEnd)
                {
                    llNewWhen.Visibility = ViewStates.Visible;
                    tvWhenDetail.Text = prefixOldDetail + SharedCore.Helpers.StringFormatHelper.GetFullDateAndTimeLine(pItem.PreviousSettings.AppointmentDate, pItem.PreviousSettings.StartTime, pItem.PreviousSettings.EndTime);
                    tvNewWhenDetail.Text = prefixNewDetail + SharedCore.Helpers.StringFormatHelper.GetFullDateAndTimeLine(pItem.AppointmentDate, pItem.TimeFrom, pItem.TimeTo);
                }
            }
        }
    }
}
