/*
 * Fills one appointment or class detail layout from an APPAppointmentItem: service name and spot
 * count, staff, location, time, price, description, special requests and package redemption. The
 * constructor finds the child views once. Each SetContent call stores the item in mItem and
 * rewrites every section, so the same view can be refilled for another item. Package redemption is
 * handed to an IRedeemableAppointmentDelegate, while this class keeps only the redeemed flag and
 * one click handler. The staff photo is drawn first from the in-memory staff list, then refreshed
 * from the web service on a background thread that also saves it to the local user store.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Helpers;
using Java.Lang;
using SharedCore.Domain;
using TelleLio.AndroidNS.Delegates;
using TelleLio.Models.Models;
using System.Linq;
using System.Threading;
using BookItCore.AppLocalization;
using TelleLio.Models.Enums;
using SharedCore.Helpers;

using SharedCore.DataServices.Implementation;
using SharedCore.WebServices;
using SharedCore;

namespace TelleLio.AndroidNS.Subclasses
{
    /// <summary>
    /// Plain Java object rather than a view: it wraps an already inflated layout and holds
    /// references to its children.
    /// </summary>
    public class ClassDetailView : Java.Lang.Object
    {
        ImageView ivStaffPhoto;

        ThemeTextView tvTitle;
        ThemeTextView tvStaffName;
        ThemeTextView tvLocationName;
        ThemeTextView tvDate;
        ThemeTextView tvStartTime;
        ThemeTextView tvEndTime;
        ThemeTextView tvLength;
        ThemeTextView tvPrice;
        ThemeTextView tvDescription;

        public LinearLayout llSpecialRequest;
        public ImageView ivSpecialRequest;
        public ThemeTextView tvSpecialRequest;

        public LinearLayout llRedeemFromPackage;
        public LoadingButton btnRedeemFromPackage;
        public Button btnSeePricing;

        public ThemeTextView tvPackageLabel;
        /// <summary>
        /// True when the item counts as redeemed; each redeem button tap flips it, which decides
        /// whether the next tap redeems or unredeems.
        /// </summary>
        public bool mRedeemedFromPackage;

        public IRedeemableAppointmentDelegate mRedeemablesDelegate;

        /// <summary>
        /// Kept so the previous redeem handler can be removed before a new one is added when
        /// SetContent runs again on this view.
        /// </summary>
        private System.EventHandler mRedeemClickHandler;

        /// <summary>
        /// Item last passed to SetContent; SetClassPhoto reads it, and the background photo refresh
        /// compares against it to skip results for an item no longer shown.
        /// </summary>
        public APPAppointmentItem mItem;
        Context mContext;

        /// <summary>
        /// Must run before SetContent, which uses every field found here directly; each of these
        /// ids must exist in the passed layout.
        /// </summary>
        public void InitViews(View pView)
        {

            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            ivStaffPhoto = pView.FindViewById<ImageView>(Resource.Id.ivStaffPhoto);
            tvTitle = pView.FindViewById<ThemeTextView>(Resource.Id.tvTitle);
            tvStaffName = pView.FindViewById<ThemeTextView>(Resource.Id.tvStaffName);
            tvLocationName = pView.FindViewById<ThemeTextView>(Resource.Id.tvLocationName);
            tvDate = pView.FindViewById<ThemeTextView>(Resource.Id.tvDate);
            tvStartTime = pView.FindViewById<ThemeTextView>(Resource.Id.tvStartTime);
            tvEndTime = pView.FindViewById<ThemeTextView>(Resource.Id.tvEndTime);
            tvLength = pView.FindViewById<ThemeTextView>(Resource.Id.tvLength);
            tvPrice = pView.FindViewById<ThemeTextView>(Resource.Id.tvPrice);
            tvDescription = pView.FindViewById<ThemeTextView>(Resource.Id.tvDescription);

            llSpecialRequest = pView.FindViewById<LinearLayout>(Resource.Id.llSpecialRequest);
            ivSpecialRequest = pView.FindViewById<ImageView>(Resource.Id.ivSpecialRequest);
            tvSpecialRequest = pView.FindViewById<ThemeTextView>(Resource.Id.tvSpecialRequest);

            llRedeemFromPackage = pView.FindViewById<LinearLayout>(Resource.Id.llRedeemFromPackage);
            btnRedeemFromPackage = pView.FindViewById<LoadingButton>(Resource.Id.btnRedeemFromPackage);
            btnSeePricing = pView.FindViewById<Button>(Resource.Id.btnSeePricing);

            tvPackageLabel = pView.FindViewById<ThemeTextView>(Resource.Id.tvPackageLabel);

            tvTitle.Type = LabelType.TitleText;
        }

        /// <summary>
        /// Takes the context from the view; SetContent and SetClassPhoto later cast it to Activity
        /// for RunOnUiThread, so the view must belong to an Activity.
        /// </summary>
        public ClassDetailView(View pView)
        {
            mContext = pView.Context;
            InitViews(pView);
        }

        /// <summary>
        /// Convenience overload that wraps a class and one of its schedules into an
        /// APPAppointmentItem and shows it like any appointment.
        /// </summary>
        public void SetContent(Context pContext, BIClass pItem, APPClassSchedule pSchedule, bool pShowDescription, IRedeemableAppointmentDelegate pRedeemablesDelegate)
        {
            APPAppointmentItem wItem = new APPAppointmentItem(pItem, pSchedule);
            SetContent(pContext, wItem, pShowDescription, pRedeemablesDelegate);
        }

        public void SetContent(Context pContext, APPAppointmentItem pItem, bool pShowDescription, IRedeemableAppointmentDelegate pRedeemablesDelegate)
        {
            // Set before SetClassPhoto runs, because that method reads mItem rather than pItem.
            mItem = pItem;
            mRedeemablesDelegate = pRedeemablesDelegate;

            //setup all the view objects according to passed item
            tvTitle.Text = pItem.ServiceName;

            // With a quantity, the title becomes the name, then " x ", then the formatted count.
            // For example, Qty 1 uses the singular spot format and Qty 3 the plural one. A null or
            // zero Qty keeps the plain name.
            if (pItem.Qty.GetValueOrDefault(0) > 0)
            {
                //some some details like the Qty if selected
                tvTitle.Text = string.Concat(pItem.ServiceName, " x ", string.Format(pItem.Qty.Value > 1 ? Labels.common_spots_fmt : Labels.common_spot_fmt, pItem.Qty.Value));
            }

            tvStaffName.Text = pItem.Staff.FirstName;
            tvLocationName.Text = pItem.StoreLocation.LocationName;
            SetClassPhoto();
            // Price is shown only when it is not hidden and is above zero, so a free item shows no
            // price at all.
            if (!pItem.PricingDetails.HidePrice && pItem.PricingDetails.Price > 0)
            {
                tvPrice.Visibility = Android.Views.ViewStates.Visible;
                tvPrice.Text = pItem.PricingDetails.Price.GetCurrency();
            }
            else
            {
                tvPrice.Visibility = Android.Views.ViewStates.Gone;
            }

            // Reset for every item, since a reused view may still show the button from a previous
            // item.
            btnSeePricing.Visibility = Android.Views.ViewStates.Gone;
            btnSeePricing.TextSize = 10;
            btnSeePricing.SetTypeface(BookItApp.Theme.SubtitleFont, Android.Graphics.TypefaceStyle.Normal);
            if (pItem.HasSpecialPrice)
            {
                btnSeePricing.Visibility = Android.Views.ViewStates.Visible;
                btnSeePricing.Click += (s, e) =>
                {
                    // Built at tap time from mItem, not pItem, so it uses whichever item the view
                    // shows at that moment.
                    string url = $"{SharedCore.SharedConfig.BookingEndpoint}Book/VariablePricing?pType=3&pId={mItem.ServiceId}";
                    WebViewerActivity.OpenActivity(mContext, url);
                };
            }

            // Short and full descriptions separated by a blank line, or empty when the caller
            // hides descriptions.
            tvDescription.Text = (pShowDescription) ? string.Format("{0}{1}{2}", pItem.ShortDescription, System.Environment.NewLine + System.Environment.NewLine, pItem.Description) : "";

            tvDate.Text = pItem.AppointmentDate.GetWeekdayMonthDayLong();
            tvStartTime.Text = pItem.TimeFrom.Get12HrTime();
            tvEndTime.Text = pItem.TimeTo.Get12HrTime();
            tvLength.Text = $"{pItem.LengthMin} MIN";

            //defaults
            bool hasRequests = false;

            //get special request details
            if (pItem.SpecialRequestPhotos != null)
            {
                // A null or empty photo list hides the photo; only a non-empty list counts as a
                // request by itself.
                if (pItem.SpecialRequestPhotos.Count == 0)
                {
                    ivSpecialRequest.Visibility = Android.Views.ViewStates.Gone;
                }
                else
                {
                    hasRequests = true;

                    ivSpecialRequest.Visibility = Android.Views.ViewStates.Visible;
                    if (pItem.SpecialRequestPhotos.Count > 0)
                    {
                        var firstPhoto = pItem.SpecialRequestPhotos.First();
                        // Only the first photo is shown; a null first entry leaves the image view
                        // as it was.
                        Android.Graphics.Bitmap specialRequestPhoto = firstPhoto == null ? null : Android.Graphics.BitmapFactory.DecodeByteArray(firstPhoto, 0, firstPhoto.Length);
                        ((Activity)mContext).RunOnUiThread(
                            () =>
                            {
                                if (specialRequestPhoto != null)
                                    ivSpecialRequest.SetImageBitmap(specialRequestPhoto);
                            });
                    }
                }
            }
            else
            {
                ivSpecialRequest.Visibility = Android.Views.ViewStates.Gone;
            }

            // Without a message the placeholder text is shown, and the section then stays visible
            // only if photos were found.
            if (string.IsNullOrEmpty(pItem.SpecialRequestMessage))
            {
                tvSpecialRequest.Text = Messages.appt_requests_noMessages;
            }
            else
            {
                hasRequests = true;
                tvSpecialRequest.Text = pItem.SpecialRequestMessage;
            }

            // The whole request section is hidden unless a photo list or a message set
            // hasRequests.
            if (!hasRequests)
            {
                llSpecialRequest.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                llSpecialRequest.Visibility = Android.Views.ViewStates.Visible;
                // Tapping opens the request screen only if at least one photo is non-null. Before
                // that, the photo list is cached under the currentApptPhotos key for the current
                // user. Any failure is only written to the console.
                llSpecialRequest.Click += delegate
                {
                    this.llSpecialRequest.ShowSelectedView();
                    try
                    {
                        if (pItem.SpecialRequestPhotos.Any(x => x != null))
                        {
                            DataHelper.SaveCachedListData<byte[]>(pItem.SpecialRequestPhotos, "currentApptPhotos", BookItApp.Auth.UserId);
                            SpecialRequestActivity.OpenActivity(pContext, pItem.SpecialAdminInstructions, pItem.SpecialRequestMessage);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        System.Console.WriteLine(ex);
                    }
                };
            }

            //reset package label
            tvPackageLabel.Text = "";
            // The label is cleared and restyled for each item before the delegate may fill it.
            tvPackageLabel.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(12, pContext));
            tvPackageLabel.SetTextColor(AndroidX.Core.Content.ContextCompat.GetColorStateList(pContext, Resource.Color.bookit_primary_color));

            bool canRedeem = pItem.IsPackagedServiceRedeemable();
            // Hidden first, and shown only when there is a delegate and the item either has a
            // redeemable package or already has a package purchase.
            llRedeemFromPackage.Visibility = Android.Views.ViewStates.Gone;
            if (mRedeemablesDelegate != null)
            {
                if (canRedeem || pItem.PackagePurchaseId.HasValue)
                {
                    llRedeemFromPackage.Visibility = Android.Views.ViewStates.Visible;

                    if (canRedeem)
                    {
                        // A redeemable item starts in its unredeemed look; the branches below may
                        // switch it to redeemed.
                        mRedeemablesDelegate.ShowUnredeemPackageChanges(btnRedeemFromPackage, tvPackageLabel, pItem, false);
                    }

                    btnRedeemFromPackage.Enabled = true;
                    // Detaching the old handler keeps a single tap from calling the delegate once
                    // for every earlier SetContent call.
                    if (mRedeemClickHandler != null)
                    {
                        btnRedeemFromPackage.Click -= mRedeemClickHandler;
                    }
                    // A tap toggles: when not yet redeemed the delegate redeems, otherwise it
                    // unredeems, and the flag flips after either call.
                    mRedeemClickHandler = delegate
                    {
                        if (!mRedeemedFromPackage)
                        {
                            mRedeemablesDelegate.RedeemFromPackage(pItem, btnRedeemFromPackage, tvPackageLabel, true);
                        }
                        else
                        {
                            mRedeemablesDelegate.UnRedeemFromPackage(pItem, btnRedeemFromPackage, tvPackageLabel);
                        }

                        mRedeemedFromPackage = !mRedeemedFromPackage;
                    };
                    btnRedeemFromPackage.Click += mRedeemClickHandler;

                    // Already bought with a package: the item is marked redeemed so the next tap
                    // unredeems, and the button is locked when Status is above zero.
                    if (pItem.PackagePurchaseId.HasValue)
                    {
                        mRedeemedFromPackage = true;
                        mRedeemablesDelegate.ShowRedeemPackageChanges(btnRedeemFromPackage, tvPackageLabel, pItem, false);
                        if (pItem.Status > 0)
                        {
                            btnRedeemFromPackage.Enabled = false;
                        }
                    }
                    else if (pItem.RedeemablePackage != null)
                    {
                        // A suggested package is redeemed at once while the button shows loading,
                        // and the flag is set so the next tap unredeems it.
                        mRedeemedFromPackage = true;
                        btnRedeemFromPackage.ShowLoading();
                        mRedeemablesDelegate.RedeemFromPackage(pItem, btnRedeemFromPackage, tvPackageLabel, false, pItem.RedeemablePackage);
                    }
                }
            }
        }

        /// <summary>
        /// Works in two steps. First it draws the staff photo at once from BookItApp.AllStaff when
        /// a matching user has one. Then it starts a background thread that asks the web service
        /// for a fresh photo and redraws.
        /// </summary>
        public void SetClassPhoto()
        {
            //first try getting staff from local memory (since staff tends change very rarely)
            if (BookItApp.AllStaff != null)
            {
                // Matches the cached user's UserId against the item's staff EmployeeId.
                APPUser staff = BookItApp.AllStaff.Where(x => x.UserId == mItem.Staff.EmployeeId).FirstOrDefault();
                if (staff != null && staff.Photo != null)
                {
                    Android.Graphics.Bitmap photo = Android.Graphics.BitmapFactory.DecodeByteArray(staff.Photo, 0, staff.Photo.Length);

                    ((Activity)mContext).RunOnUiThread(
                    () =>
                    {
                        if (photo != null)
                            ivStaffPhoto.SetImageBitmap(photo);
                    });
                }
            }

            // Captured so the thread keeps working on this item even if SetContent replaces mItem
            // in the meantime.
            APPAppointmentItem item = mItem;
            new System.Threading.Thread(new ThreadStart(async delegate
            {
                APPUserService svc = await APPUserService.NewService();

                var response = await WebHandler.Instance.GetProfilePhotoFor(BookItApp.Auth, item.Staff.EmployeeId);
                // Only a non-empty photo replaces the stored one. Otherwise the image is redrawn
                // from whatever the item's Staff.Photo already holds.
                if (response != null && response.Success && !string.IsNullOrEmpty(response.Users[0].Photo))
                {
                    // The photo arrives as Base64 text and is decoded to bytes.
                    byte[] photo = System.Convert.FromBase64String(response.Users[0].Photo);
                    // Updates the stored user, or builds one from the item's staff when the store
                    // has none, then saves it with the new photo.
                    APPUser staff = await svc.GetById(item.Staff.EmployeeId);
                    if (staff == null)
                    {
                        staff = new APPUser(item.Staff);
                    }

                    staff.Photo = photo;

                    // Also set on the item, so the redraw below and later uses of this item see
                    // the new photo.
                    item.Staff.Photo = photo;

                    await svc.InsertOrUpdateUserData(staff, false);
                }

                ((Activity)mContext).RunOnUiThread(
                () =>
                {
                    try
                    {
                        // Skips drawing when the view now shows another item, so a late response
                        // cannot show the wrong staff photo.
                        if (item == mItem && item.Staff.Photo != null)
                        {
                            using (Android.Graphics.Bitmap photo = Android.Graphics.BitmapFactory.DecodeByteArray(item.Staff.Photo, 0, item.Staff.Photo.Length))
                            {
                                ((Activity)mContext).RunOnUiThread(
                                () =>
                                {
                                    if (photo != null)
                                        ivStaffPhoto.SetImageBitmap(photo);
                                });
                            }
                        }
                    }
                    catch (System.Exception) { System.Console.WriteLine(); }
                });

                // Refreshes the in-memory staff list with every non-customer user, so the next
                // call can draw from memory first.
                BookItApp.AllStaff = await svc.GetAllWithChildren(x => x.RoleId != Roles.CustomerUser, true);
            })).Start();
        }
    }
}
