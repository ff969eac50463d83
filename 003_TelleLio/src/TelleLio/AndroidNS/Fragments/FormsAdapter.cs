/*
 * Builds the rows of an Android list of forms, grouping them by status under section header rows.
 * SetSource flattens the forms into mItems, a single list that mixes header strings and APPFormExt
 * objects in display order. GetView then checks the runtime type of each entry: a form becomes a
 * form_item row with a status icon, a description and an action button, and a string becomes a
 * form_section header. The action button opens the form's ViewerUrl through the activity passed to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using SharedCore;
using SharedCore.Domain;
using SharedCore.SharedExtensions;

using Android.Content.Res;
namespace TelleLio.AndroidNS.fragments
{
    public class FormsAdapter : BaseAdapter<Object>
    {
        /// <summary>
        /// Kept so that each row's button click can open the form viewer from this activity.
        /// </summary>
        Android.App.Activity mActivity;
        LayoutInflater mInflater;
        /// <summary>
        /// View type codes for form rows and section rows; ViewTypeCount reports two to match them.
        /// </summary>
        private static int TYPE_ITEM = 0;
        private static int TYPE_SECTION = 1;

        /// <summary>
        /// Holds strings (headers) and APPFormExt (forms) together, so any consumer must check each
        /// entry's type before casting it.
        /// </summary>
        public List<Object> mItems;

        /// <summary>
        /// Takes a null or empty list without error; SetSource then leaves the adapter with no
        /// rows.
        /// </summary>
        public FormsAdapter(Android.App.Activity pActivity, List<APPFormExt> pItems, string pSingleHeader = "")
        {
            mActivity = pActivity;
            mInflater = LayoutInflater.From(pActivity);
            SetSource(pItems, pSingleHeader);
        }

        /// <summary>
        /// Replaces mItems with a new list and does not itself call NotifyDataSetChanged. Groups
        /// come in a fixed order: in-progress, then expired, then submitted, and empty groups are
        /// skipped. Forms with any other Status are left out entirely. Example: two Started forms
        /// and one Submitted form with no single header give five rows: an incomplete header, the
        /// two forms, a completed header and the submitted form.
        /// </summary>
        public void SetSource(List<APPFormExt> pItems, string pSingleHeader = "")
        {
            mItems = new List<Object>();

            if (pItems != null && pItems.Count > 0)
            {
                // A single header replaces all per-group headers, so the same three forms with
                // header "X" give four rows: X, the two Started forms, and the Submitted form.
                if (!string.IsNullOrEmpty(pSingleHeader))
                {
                    String header = pSingleHeader;
                    mItems.Add(header);
                }

                // Created and Started forms share one group because both still need to be filled
                // in.
                var inStarted = pItems.Where(r => r.Status == "Started" || r.Status == "Created").ToList();
                if (inStarted.Count > 0)
                {
                    if (string.IsNullOrEmpty(pSingleHeader))
                    {
                        String header = AppLocalization.Labels.form_incomplete_forms;
                        mItems.Add(header);
                    }

                    mItems.AddRange(inStarted);
                }

                var expired = pItems.Where(r => r.Status == "Expired").ToList();
                if (expired.Count > 0)
                {
                    if (string.IsNullOrEmpty(pSingleHeader))
                    {
                        String header = AppLocalization.Labels.form_outdated_forms;
                        mItems.Add(header);
                    }

                    mItems.AddRange(expired);
                }

                var inCompleted = pItems.Where(r => r.Status == "Submitted").ToList();
                if (inCompleted.Count > 0)
                {
                    if (string.IsNullOrEmpty(pSingleHeader))
                    {
                        String header = AppLocalization.Labels.form_completed_forms;
                        mItems.Add(header);
                    }

                    mItems.AddRange(inCompleted);
                }
            }
        }

        public override int ViewTypeCount => 2;

        public override int GetItemViewType(int position)
        {
            if (mItems[position] is DateTime)
                return TYPE_SECTION;
            else
                return TYPE_ITEM;
        }

        public override Object this[int position] => mItems[position];

        public override int Count => mItems.Count;

        /// <summary>
        /// Header rows report id 0, and form rows report their TrackingId.
        /// </summary>
        public override long GetItemId(int position)
        {
            if(mItems[position] is string)
                return 0;
            else
                return (mItems[position] as APPFormExt).TrackingId;
        }

        /// <summary>
        /// Returns the same entry as the indexer.
        /// </summary>
        public Object GetItemFromPosition(int position)
        {
            return mItems[position];
        }

        /// <summary>
        /// Holds references to a section row's views; GetView stores it in the row's Tag.
        /// </summary>
        private class SectionViewHolder : Java.Lang.Object
        {
            public LinearLayout llSection;
            public ThemeTextView tvSection;
        }

        private class ViewHolder : Java.Lang.Object
        {
            public ImageView ivItemImage { get; set; }
            public ThemeTextView tvItemTitle { get; set; }
            public ThemeTextView tvItemDesc { get; set; }
            public ThemeTextView tvItemExtraDesc { get; set; }
            public Button btnAction { get; set; }
        }
        /// <summary>
        /// Inflates a new row on every call rather than reusing convertView. Which layout is used
        /// depends on whether the entry is an APPFormExt or a string.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = mItems[position];
            if (item is APPFormExt)
            {
                ViewHolder holder = new ViewHolder();
                convertView = mInflater.Inflate(Resource.Layout.form_item, parent, false);
                holder.tvItemTitle = convertView.FindViewById<ThemeTextView>(Resource.Id.tvFormTitle);
                holder.tvItemDesc = convertView.FindViewById<ThemeTextView>(Resource.Id.tvFormDesc);
                holder.tvItemExtraDesc = convertView.FindViewById<ThemeTextView>(Resource.Id.tvFormExtraDesc);
                holder.ivItemImage = convertView.FindViewById<ImageView>(Resource.Id.ivFormIcon);
                holder.btnAction = convertView.FindViewById<Button>(Resource.Id.btnFormAction);
                convertView.Tag = holder;


                //Fill in your items
                var form = item as APPFormExt;

                holder.tvItemTitle.Type = LabelType.SubtitleText;
                holder.tvItemTitle.Text = form.FormDescription;

                holder.tvItemDesc.SetTextSize(Android.Util.ComplexUnitType.Sp, 10f);
                holder.tvItemExtraDesc.SetTextSize(Android.Util.ComplexUnitType.Sp, 10f);

                // This default text can be replaced below: first by the appointment notice, then
                // by the completed or expired date, and the last one written wins.
                holder.tvItemDesc.Text = $"Form added on {form.InitiatedOn.ToString("MMMM d h:mm tt")}";
                // The highlighted notice appears only when the form is required before an
                // appointment and has a non-empty appointment description.
                if(form.RequiredBeforeAppointment && !string.IsNullOrEmpty(form.AppointmentDescription))
                {
                    var color = Android.Graphics.Color.ParseColor("#ff6624");

                    // Builds one formatted string from a colored, title-styled prompt, a
                    // separator, and the colored, text-styled appointment description.
                    var headerBuilder = new SpannableStringBuilder();
                    var mandatoryText = new SpannableString("Please submit this form before your appointment: ");
                    mandatoryText.SetSpan(new ForegroundColorSpan(color), 0, mandatoryText.Length(), 0);
                    mandatoryText.SetSpan(new StyleSpan(TelleLioApp.Theme.TitleFont.Style), 0, mandatoryText.Length(), 0);
                    headerBuilder.Append(mandatoryText);

                    headerBuilder.Append(new SpannableString(": "));
                    var apptDesc = new SpannableString(form.AppointmentDescription);
                    apptDesc.SetSpan(new ForegroundColorSpan(color), 0, apptDesc.Length(), 0);
                    apptDesc.SetSpan(new StyleSpan(TelleLioApp.Theme.TextFont.Style), 0, apptDesc.Length(), 0);
                    headerBuilder.Append(apptDesc);
                    
                    holder.tvItemDesc.TextFormatted = headerBuilder;
                }
                // The extra description is always hidden and cleared for form rows.
                holder.tvItemExtraDesc.Visibility = ViewStates.Gone;
                holder.tvItemExtraDesc.Text = "";

                // The incomplete icon is the fallback. A Submitted form with no CompletedOn, or an
                // Expired form with no ExpireOn, keeps this icon and the earlier description.
                var imgName = "form_incomplete.png";
                if (form.Status == "Submitted")
                {
                    if (form.CompletedOn != null)
                    {
                        holder.tvItemDesc.Text = string.Format(AppLocalization.Labels.form_completed_date, form.CompletedOn.Value.ToMonthDaySuffix(true));
                        imgName = "form_complete.png";
                    }
                }
                else if (form.Status == "Expired")
                {
                    if (form.ExpireOn != null)
                    {
                        holder.tvItemDesc.Visibility = ViewStates.Visible;
                        holder.tvItemDesc.Text = string.Format(AppLocalization.Labels.form_expired_date, form.ExpireOn.Value.ToString("MMMM d, yyyy"));
                        imgName = "form_expired.png";
                    }
                }

                // Reads the icon from embedded resources under the "Icons." prefix in the assembly
                // that defines ResourceLoader. If no bytes come back, the ImageView keeps whatever
                // the layout set.
                var imgBytes = ResourceLoader.GetEmbeddedResourceBytes(System.Reflection.Assembly.GetAssembly(typeof(ResourceLoader)), "Icons." + imgName);
                if (imgBytes != null)
                {
                    using (var imgStream = new MemoryStream(imgBytes))
                    {
                        var bitmap = BitmapFactory.DecodeStream(imgStream);
                        holder.ivItemImage.SetImageBitmap(bitmap);
                    }
                }

                holder.btnAction.SetTextSize(Android.Util.ComplexUnitType.Sp, 10f);

                // Mutate gives this button its own drawable state, so changing the color does not
                // recolor other views that share the same background. The cast needs the layout's
                // button background to be a GradientDrawable.
                var background = (Android.Graphics.Drawables. GradientDrawable)holder.btnAction.Background.Mutate();

                // Forms still in progress get a Begin button in the theme's primary colors.
                // Expired and submitted forms get a gray View Form button.
                if (form.Status == "Created" || form.Status == "Started")
                {
                    holder.btnAction.Text = AppLocalization.Labels.common_begin.ToUpper();
                    holder.btnAction.SetTextColor(TelleLioApp.Theme.PrimaryTextColor);
                    background.SetColor((int)TelleLioApp.Theme.PrimaryColor);
                }
                else
                {
                    holder.btnAction.Text = AppLocalization.Labels.form_view_form.ToUpper();
                    holder.btnAction.SetTextColor(Android.Graphics.Color.Black);
                    background.SetColor(Android.Graphics.Color.ParseColor("#eeeeee"));
                }

                holder.btnAction.Background = background;

                // Each call inflates a new view, so this handler is attached to a button that has
                // no earlier handlers.
                holder.btnAction.Click += delegate
                {
                    AuthWebviewActivity.OpenActivity(mActivity, AppLocalization.Labels.appt_form, form.ViewerUrl);
                };
            }
            else
            {
                SectionViewHolder holder = new SectionViewHolder();
                // Header rows take their title from the string entry and are styled as
                // left-aligned subtitles.
                convertView = mInflater.Inflate(Resource.Layout.form_section, null);
                holder.llSection = convertView.FindViewById<LinearLayout>(Resource.Id.llSection);
                holder.tvSection = convertView.FindViewById<ThemeTextView>(Resource.Id.tvSectionTitle);
                convertView.Tag = holder;
                holder.tvSection.Text = item as string;
                holder.tvSection.Type = LabelType.Subtitle;

                holder.tvSection.TextAlignment = TextAlignment.TextStart;
            }

            return convertView;
        }

    }
}
