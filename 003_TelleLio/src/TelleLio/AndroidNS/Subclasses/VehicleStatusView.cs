/*
 * Fills a vehicle repair status card from a VehicleStatusReturn. The constructor keeps the view's
 * context and looks up the child views once. SetContent then sets the status image, title,
 * delivery date, repair location, RO number, detail navigation and progress bar. In compressed
 * mode the status image stays hidden, and navigation moves from the detail button to a click
 * anywhere on the status area. Only the first job admin entry is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS.Subclasses
{
    public class VehicleStatusView : Java.Lang.Object
    {
        private Context mContext;

        //Top Area
        private LinearLayout llStatus;
        private ImageView ivStatus;
        private ThemeTextView tvStatusDescription;

        private ThemeTextView tvDeliveryDateLabel;
        private ThemeTextView tvDeliveryDate;
        private ProgressBar pbProgress;

        private Button btnViewDetail;

        private ThemeTextView tvRepairLocation;
        private ThemeTextView tvRONumber;

        public VehicleStatusView(View pView)
        {
            mContext = pView.Context;
            InitViews(pView);
        }
        private void InitViews(View pView)
        {
            var theme = BookItApp.Theme;

            llStatus = pView.FindViewById<LinearLayout>(Resource.Id.llStatus);
            ivStatus = pView.FindViewById<ImageView>(Resource.Id.ivStatus);
            tvStatusDescription = pView.FindViewById<ThemeTextView>(Resource.Id.tvStatusDescription);
            tvDeliveryDateLabel = pView.FindViewById<ThemeTextView>(Resource.Id.tvDeliveryDateLabel);
            tvDeliveryDate = pView.FindViewById<ThemeTextView>(Resource.Id.tvDeliveryDate);
            pbProgress = pView.FindViewById<ProgressBar>(Resource.Id.pbProgress);

            btnViewDetail = pView.FindViewById<Button>(Resource.Id.btnViewDetail);

            tvRepairLocation = pView.FindViewById<ThemeTextView>(Resource.Id.tvRepairLocation);
            tvRONumber = pView.FindViewById<ThemeTextView>(Resource.Id.tvRONumber);

            tvStatusDescription.Type = LabelType.TitleText;
            tvDeliveryDateLabel.Type = LabelType.SubtitleText;
            tvDeliveryDate.Type = LabelType.SubtitleText;
        }

        public void SetContent(BaseActivity pActivity, VehicleStatusReturn pRet, bool showCompressed = false)
        {
            ivStatus.Visibility = Android.Views.ViewStates.Gone;
            if (showCompressed == false && !string.IsNullOrEmpty(pRet.CurrentStatusCode))
            {
                // The resource name comes from the trimmed status code: a code of " AB " becomes
                // "Images.VehicleStatus.Simplicity_VehicleStatus_AB.png" in the SharedCore
                // assembly. When no bytes are returned, the image stays hidden.
                string embeddedImage = "Simplicity_VehicleStatus_" + pRet.CurrentStatusCode.Trim() + ".png";
                var imageBytes = SharedCore.ResourceLoader.GetEmbeddedResourceBytes(Assembly.GetAssembly(typeof(SharedCore.ResourceLoader)), "Images.VehicleStatus." + embeddedImage);
                if (imageBytes != null)
                {
                    using (var memStream = new MemoryStream(imageBytes))
                    {
                        var bmpImage = BitmapFactory.DecodeStream(memStream);
                        ivStatus.SetImageBitmap(bmpImage);
                        ivStatus.Visibility = Android.Views.ViewStates.Visible;
                    }
                }
            }

            tvStatusDescription.Text = pRet.CurrentStatusTitle;
            // Each call replaces the TitleText type set in InitViews with Title at a text size of
            // 18.
            tvStatusDescription.Type = LabelType.Title;
            tvStatusDescription.TextSize = 18;

            tvDeliveryDateLabel.Text = BookItCore.AppLocalization.Labels.Simplicity_Estimated_DeliveryDate;
            tvDeliveryDateLabel.SetTextColor(ContextCompat.GetColorStateList(mContext, Resource.Color.bgRepairStatusBtn));
            tvDeliveryDateLabel.Type = LabelType.SubtitleText;
            tvDeliveryDate.Text = pRet.EstDeliveryDate;
            tvDeliveryDate.Type = LabelType.SubtitleText;

            // A guaranteed date switches the label from the estimated wording to the plain
            // delivery-date label and gives the date its own colour.
            if (pRet.IsDeliveryDateGuaranteed)
            {
                tvDeliveryDateLabel.Text = BookItCore.AppLocalization.Labels.Simplicity_DeliveryDate;
                tvDeliveryDate.SetTextColor(Android.Graphics.Color.ParseColor("#4cae4c"));
            }

            tvRepairLocation.Visibility = Android.Views.ViewStates.Gone;
            tvRONumber.Visibility = Android.Views.ViewStates.Gone;
            // With no job admins, the location and RO lines stay hidden and the detail button
            // keeps its layout visibility.
            if (pRet.JobAdmins.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(pRet.JobAdmins.First().RepairLocationName))
                {
                    // The "Repair Location: " prefix gets a black span and the subtitle font
                    // across its full length. The location name is appended without styling.
                    SpannableStringBuilder ssb = new SpannableStringBuilder();
                    SpannableString truncated = new SpannableString("Repair Location: ");
                    truncated.SetSpan(new ForegroundColorSpan(Android.Graphics.Color.Black), 0, truncated.Length(), Android.Text.SpanTypes.ExclusiveExclusive);
                    truncated.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, truncated.Length(), Android.Text.SpanTypes.ExclusiveExclusive);

                    ssb.Append(truncated);

                    SpannableString redString = new SpannableString(pRet.JobAdmins.First().RepairLocationName);
                    ssb.Append(redString);

                    tvRepairLocation.TextFormatted = ssb;
                    tvRepairLocation.Visibility = Android.Views.ViewStates.Visible;
                }

                tvRONumber.Type = LabelType.SubtitleText;
                // The Ro value is truncated before display, so 12345.0 becomes "RO # 12345".
                tvRONumber.Text = "RO # " + Math.Truncate(pRet.JobAdmins.First().Ro.Value).ToString();
                tvRONumber.Visibility = Android.Views.ViewStates.Visible;

                btnViewDetail.Visibility = Android.Views.ViewStates.Gone;
                if (showCompressed == false)
                {
                    btnViewDetail.Visibility = Android.Views.ViewStates.Visible;
                    btnViewDetail.Click += (s, e) =>
                    {
                        // The detail screen opens with the first job admin's RO and location id,
                        // both read through .Value.
                        VehicleStatusActivity.OpenActivity(pActivity, pRet.JobAdmins.First().Ro.Value, pRet.JobAdmins.First().LocationId.Value);
                    };
                }
                else
                {
                    llStatus.Clickable = true;
                    llStatus.Click += (s, e) =>
                    {
                        VehicleStatusActivity.OpenActivity(pActivity, pRet.JobAdmins.First().Ro.Value, pRet.JobAdmins.First().LocationId.Value);
                    };
                }
            }

            pbProgress.ProgressTintList = Android.Content.Res.ColorStateList.ValueOf(Color.ParseColor("#f06d27"));
            // The bar is tinted first and then set from the integer completion percentage.
            pbProgress.Progress = pRet.ProgressCompletionPercentageInt;
        }
    }
}
