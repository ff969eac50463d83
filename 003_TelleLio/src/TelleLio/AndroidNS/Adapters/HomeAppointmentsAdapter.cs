/*
 * Turns a flat list of schedule items into the rows of the home screen's Android list and draws
 * each row. SetData regroups the input into reminders, consultations, waiting-list entries,
 * confirmed upcoming appointments and pending ones, and adds synthetic heading and empty-state
 * rows. GetItemViewType sorts every row into one of four view types, so the list only recycles a
 * view into a row of the same type. GetView then binds each row through a holder kept in the
 * view's Tag. UpdateUnreadCountForItem raises a chat counter in place and asks the list to redraw.
 * The empty row shows either a call-us link that dials the home location or a book button,
 * depending on the company setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Enums;
using BookItCore;
using BookItCore.AppLocalization;
using SharedCore;
using SharedCore.Domain;
using SharedCore.Enums;

namespace TelleLio.AndroidNS.Adapters
{
    /// <summary>
    /// Every field of the rows comes from the appointments list that SetData builds, and Count, the
    /// indexer and GetView all read that list.
    /// </summary>
    public class HomeAppointmentsAdapter : BaseAdapter<APPScheduleListItem>
    {
        /// <summary>
        /// The hosting activity, used to inflate layouts, check and request the call permission,
        /// resolve colours and start the dialer or booking wizard.
        /// </summary>
        Activity context;
        /// <summary>
        /// Holds the regrouped display order, synthetic rows included, not the list passed to the
        /// constructor.
        /// </summary>
        public List<APPScheduleListItem> appointments;


        /// <summary>
        /// The four view-type values must be distinct and run from 0 to ViewTypeCount - 1, because
        /// Android indexes its recycling pools by them.
        /// </summary>
        private static int TYPE_REMINDER = 0;
        private static int TYPE_APPT = 1;
        private static int TYPE_SECTION = 2;
        private static int TYPE_EMPTY = 3;

        /// <summary>
        /// Request code passed to RequestPermissions when the call permission is missing; the
        /// activity's permission callback receives it back.
        /// </summary>
        const int REQUEST_PERMISSION_CALL = 101;

        /// <summary>
        /// SetData does not touch context, so running it before context is assigned works.
        /// </summary>
        public HomeAppointmentsAdapter(Activity c, List<APPScheduleListItem> appts)
            : base()
        {
            SetData(appts);
            context = c;
        }

        /// <summary>
        /// Items that match none of the five filters are dropped, such as completed appointments or
        /// items whose type is none of those tested. The order is reminders, consultations, waiting
        /// lists, then the upcoming block, then pending.
        /// </summary>
        void SetData(List<APPScheduleListItem> appts)
        {
            List<APPScheduleListItem> rems = appts.Where(x => x.Type == ScheduleItemType.Reminder)
                                              .ToList();
            // Confirmed and not completed appointments count as upcoming.
            List<APPScheduleListItem> upcoming = appts.Where(x => x.Type == ScheduleItemType.Appointment
                                                             && x.IsConfirmed && !x.IsCompleted).ToList();

            // Pending means an appointment that is neither confirmed nor completed.
            List<APPScheduleListItem> pending = appts.Where(x => x.Type == ScheduleItemType.Appointment
                                                            && !x.IsConfirmed && !x.IsCompleted).ToList();

            List<APPScheduleListItem> consults = appts.Where(x => x.Type == ScheduleItemType.AppConsultation).ToList();
            List<APPScheduleListItem> waitlists = appts.Where(x => x.Type == ScheduleItemType.WaitingList).ToList();

            // Three shapes result. With no upcoming and no pending the block is a heading (status
            // 2) plus an empty-state row. With no upcoming but 3 pending it is a heading (status
            // 1) followed by the 3 pending. With 2 upcoming and 1 pending it is a heading (status
            // 2), the 2 upcoming, then the 1 pending.
            if (upcoming.Count == 0)
            {
                if (pending.Count == 0)
                {
                    // A row of type Other is drawn as a section heading. AppointmentStatus is the
                    // only other field set on it, and GetView picks the heading text from
                    // IsPending.
                    upcoming = new List<APPScheduleListItem> {
                        new APPScheduleListItem {
                            Type = ScheduleItemType.Other,
                            AppointmentStatus = 2L
                        }
                    };

                    // The EmptyItem row draws the no-upcoming message and the booking or call-us
                    // action.
                    upcoming.Add(new APPScheduleListItem
                    {
                        Type = ScheduleItemType.EmptyItem,
                        AppointmentStatus = 2L
                    });
                }
                else
                {
                    upcoming = new List<APPScheduleListItem> {
                        new APPScheduleListItem {
                            Type = ScheduleItemType.Other,
                            AppointmentStatus = 1L
                        }
                    };
                }
            }
            else
            {
                // if there is at least one upcoming
                upcoming.Insert(0, new APPScheduleListItem
                {
                    Type = ScheduleItemType.Other,
                    AppointmentStatus = 2L
                });
            }

            // A new list replaces the old one. SetData is private and only runs from the
            // constructor, so the grouping is fixed once the adapter is built.
            appointments = new List<APPScheduleListItem>();
            appointments.AddRange(rems);
            appointments.AddRange(consults);
            appointments.AddRange(waitlists);
            appointments.AddRange(upcoming);
            appointments.AddRange(pending);
        }

        /// <summary>
        /// Both id and type must match, so an item whose id shows up under another type is not
        /// counted. An id that is not found gives -1 from FindIndex, and nothing changes.
        /// </summary>
        public void UpdateUnreadCountForItem (long pId, ScheduleItemType pType)
        {
            // find position
            int pos = appointments.FindIndex(x => x.AppointmentId == pId && x.Type == pType);
            // Only a matched row is changed, and NotifyDataSetChanged redraws it so the badge
            // shows the new count.
            if (pos > -1 && appointments.Count > pos)
            {
                appointments[pos].UnreadChatCount++;
                NotifyDataSetChanged();
            }    
        }

        /// <summary>
        /// Must equal the number of distinct values GetItemViewType can return, here 0 to 3.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Appointments, consultations and waiting-list entries all fall through to TYPE_APPT.
        /// Reminders get their own type, even though GetView draws them with the same layout, so
        /// reminder and appointment views are recycled apart.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            APPScheduleListItem item = appointments[position];
            if (item.Type == ScheduleItemType.Other)
            {
                return TYPE_SECTION;
            }
            else if (item.Type == ScheduleItemType.EmptyItem)
            {
                return TYPE_EMPTY;
            } 
            else if (item.Type == ScheduleItemType.Reminder)
            {
                return TYPE_REMINDER;
            }

            return TYPE_APPT;
        }

        /// <summary>
        /// Same as the indexer, but without the override; it throws for an index outside the list.
        /// </summary>
        public APPScheduleListItem GetItemFromPosition(int pPosition)
        {
            return appointments[pPosition];
        }

        public override APPScheduleListItem this[int position]
        {
            get { return appointments[position]; }
        }

        public override int Count
        {
            get { return appointments.Count; }
        }

        /// <summary>
        /// The id is just the position, so it stays tied to where a row sits, not to the item in
        /// it.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Branches on item type in the same way as GetItemViewType, so the convertView handed in
        /// was built by the same branch and its Tag holds the matching holder type.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            APPScheduleListItem item = appointments[position];

            // If it's a heading
            if (item.Type == ScheduleItemType.Other)
            {
                // On reuse the holder made here is replaced by the one from the recycled view's
                // Tag.
                SectionViewHolder holder = new SectionViewHolder();
                var view = convertView;

                // re-use an existing view, if one is available
                // otherwise create a new one
                if (view == null)
                {
                    // Inflated with no parent, and the holder is stored in Tag so later binds skip
                    // the FindViewById lookups.
                    view = context.LayoutInflater.Inflate(
                        Resource.Layout.listrow_label, null);
                    holder.tvTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvTitle);
                    view.Tag = holder;
                }
                else
                {
                    holder = view.Tag as SectionViewHolder;
                }

                // The label type is set on every bind, not only when inflating.
                holder.tvTitle.Type = TelleLio.AndroidNS.LabelType.Title;
                // Chooses pending or upcoming wording for the heading.
                if (item.IsPending)
                {
                    holder.tvTitle.Text = Labels.appt_section_pending;
                }
                else
                {
                    holder.tvTitle.Text = Labels.appt_section_upcoming;
                }

                return view;
            }
            else if (item.Type == ScheduleItemType.EmptyItem)
            {
                // The empty row can switch between the call-us and book-now forms, so every bind
                // resets visibility and handlers.
                EmptyViewHolder holder = new EmptyViewHolder();
                var view = convertView;

                // re-use an existing view, if one is available
                // otherwise create a new one
                if (view == null)
                {
                    view = context.LayoutInflater.Inflate(
                        Resource.Layout.item_appt_upcoming_nodata, null);
                    holder.tvTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvTitle);
                    holder.btnBook = view.FindViewById<Button>(Resource.Id.btnBook);
                    view.Tag = holder;
                }
                else
                {
                    holder = view.Tag as EmptyViewHolder;
                }

                // A recycled empty row still has the last handlers attached; removing them stops
                // one tap from dialing or opening the wizard more than once.
                if (holder.titleClick != null)
                    holder.tvTitle.Click -= holder.titleClick;
                if (holder.bookClick != null)
                    holder.btnBook.Click -= holder.bookClick;

                // When clients may not book online, the button is hidden and the title becomes a
                // tappable sentence asking them to phone.
                if (!BookItApp.CurrentCompany.AllowClientBooking)
                {
                    holder.btnBook.Visibility = ViewStates.Gone;
                    // The sentence is built in three spans joined by single spaces: the
                    // no-appointments message in black, the call-us label in action colour,
                    // underlined and in the subtitle font, then the to-book label in black. Each
                    // span covers its whole piece, from 0 to Length().
                    SpannableStringBuilder builder = new SpannableStringBuilder();

                    var noApptSpanStr = new SpannableString(Messages.appt_client_noUpcomingAppts_short);
                    noApptSpanStr.SetSpan(new ForegroundColorSpan(Color.Black),
                                    0, noApptSpanStr.Length(), SpanTypes.ExclusiveExclusive);
                    builder.Append(noApptSpanStr);
                    builder.Append(new SpannableString(" "));


                    var callUsSpanStr = new SpannableString(Labels.appt_callUs);
                    callUsSpanStr.SetSpan(new ForegroundColorSpan(BookItApp.Theme.ActionColor),
                                          0, callUsSpanStr.Length(), SpanTypes.ExclusiveExclusive);
                    callUsSpanStr.SetSpan(new UnderlineSpan(), 0, callUsSpanStr.Length(), SpanTypes.ExclusiveExclusive);
                    callUsSpanStr.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont),
                                        0, callUsSpanStr.Length(), SpanTypes.ExclusiveExclusive);
                    builder.Append(callUsSpanStr);
                    builder.Append(new SpannableString(" "));

                    var toBookSpanStr = new SpannableString(Labels.appt_toBook);
                    toBookSpanStr.SetSpan(new ForegroundColorSpan(Color.Black),
                                    0, toBookSpanStr.Length(), SpanTypes.ExclusiveExclusive);

                    builder.Append(toBookSpanStr);

                    holder.tvTitle.TextFormatted = builder;
                    // The handler is kept in the holder so the next bind detaches it before adding
                    // a new one. The same applies to btnBook.Click below.
                    holder.titleClick = (s,e) => 
                    {
                        // A tap does nothing unless there is a signed-in user whose home location
                        // has a phone number.
                        if (BookItApp.CurrentUser != null &&
                           BookItApp.CurrentUser.HomeLocation != null && 
                           !String.IsNullOrEmpty(BookItApp.CurrentUser.HomeLocation.PhoneNumber))
                        {
                            // ActionCall dials at once and needs the CALL_PHONE runtime
                            // permission. Without it this tap only requests the permission and
                            // does not dial, so the user must tap again once it is granted.
                            if (AndroidX.Core.Content.ContextCompat.
                                CheckSelfPermission(context, Android.Manifest.Permission.CallPhone) != Android.Content.PM.Permission.Granted)
                            {
                                context.RequestPermissions(
                                    new[] {
                                        Android.Manifest.Permission.CallPhone
                                    },
                                    REQUEST_PERMISSION_CALL);
                            }
                            else
                            {
                                // The country code is put in front of the local number before
                                // cleaning.
                                string fullnumber = BookItApp.CurrentUser.HomeLocation.CountryCode
                                    + BookItApp.CurrentUser.HomeLocation.PhoneNumber;
                                string pattern = @"[^\d]";
                                // Splitting on every non-digit and joining the pieces keeps only
                                // the digits. For example, "+1" plus "(555) 010-2000" becomes
                                // "15550102000".
                                string number = String.Join("",
                                                    Regex.Split(
                                                        fullnumber,
                                                        pattern));  
                                // The tel: URI holds the digits only, with no plus sign.
                                var uri = Android.Net.Uri.Parse(string.Format("tel:{0}", number));
                                var intent = new Intent(Intent.ActionCall, uri);
                                context.StartActivity(intent);
                            }
                        }
                    }; // call the studio
                    holder.tvTitle.Click += holder.titleClick;
                }
                else
                {
                    // When online booking is allowed the title is plain text. The button is
                    // restyled on every bind because recycled rows may have been in the other
                    // form.
                    holder.btnBook.Visibility = ViewStates.Visible;
                    holder.tvTitle.Text = Messages.appt_client_noUpcomingAppts_short;
                    holder.btnBook.Typeface = BookItApp.Theme.SubtitleFont;
                    holder.btnBook.TextSize = BookItApp.Theme.TextFontSize;
                    holder.btnBook.Text = Labels.appt_bookNow;
                    // Opens the booking wizard at its create-service-appointment state.
                    holder.bookClick = (s,e) => 
                    {
                        WizardBundle bundle = new WizardBundle();
                        bundle.State = AWStates.CreateServiceAppointment;
                        AWHelper.OpenWizard(context, bundle);
                    }; // book in another
                    holder.btnBook.Click += holder.bookClick;
                }

                return view;
            }
            else
            {
                // Reminders, appointments, consultations and waiting-list entries all share this
                // layout and holder, and the per-type sections further down adjust it.
                ViewHolder holder = new ViewHolder();
                var view = convertView;

                // re-use an existing view, if one is available
                // otherwise create a new one
                if (view == null)
                {
                    // Fonts, badge shape and error colour are set once per inflated view and carry
                    // over on reuse, so binding does not repeat them.
                    view = context.LayoutInflater.Inflate(
                        Resource.Layout.listrow_appt_item, null);
                    ThemeHelper.SetCustomFont(view.FindViewById<ViewGroup>(Resource.Id.llMain), context);
                    holder.tvStatus = view.FindViewById<ThemeTextView>(Resource.Id.tvStatus);
                    holder.tvStatus.Type = LabelType.SubtitleText;
                    holder.tvApptService = view.FindViewById<ThemeTextView>(Resource.Id.tvApptService);
                    holder.tvApptService.Type = LabelType.SubtitleText;
                    holder.tvApptTime = view.FindViewById<ThemeTextView>(Resource.Id.tvApptTime);
                    holder.tvApptTime.Type = LabelType.SubtitleText;
                    holder.tvApptDate = view.FindViewById<TextView>(Resource.Id.tvApptDate);
                    holder.tvApptStaff = view.FindViewById<ThemeTextView>(Resource.Id.tvApptStaff);
                    holder.llApptPendingBar = view.FindViewById<LinearLayout>(Resource.Id.llApptPendingBar);
                    holder.llMobileAddress = view.FindViewById<LinearLayout>(Resource.Id.llMobileAddress);
                    holder.tvMobileAddress = view.FindViewById<ThemeTextView>(Resource.Id.tvMobileAddress);
                    holder.tvNotifBadge = view.FindViewById<ThemeTextView>(Resource.Id.tvNotifBadge);

                    // The badge background is an oval filled with the theme's primary colour, with
                    // the primary text colour on top.
                    GradientDrawable background = new GradientDrawable();
                    background.SetColor(BookItApp.Theme.PrimaryColor);
                    background.SetShape(ShapeType.Oval);
                    holder.tvNotifBadge.Background = background;
                    holder.tvNotifBadge.SetTextColor(BookItApp.Theme.PrimaryTextColor);
                    holder.tvNotifBadge.Type = LabelType.SubtitleText;
                    // The size is converted from 10dp to pixels and applied in Px units so it is
                    // not scaled a second time.
                    holder.tvNotifBadge.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(10, context));

                    holder.tvError = view.FindViewById<ThemeTextView>(Resource.Id.tvError);
                    holder.tvError.SetTextColor(BookItApp.Theme.BGError);
                    holder.tvError.Type = LabelType.SubtitleText;

                    view.Tag = holder;
                }
                else
                {
                    holder = view.Tag as ViewHolder;
                }



                // Recycled views keep the last row's state, so everything that a branch may change
                // is reset first: error text, colours, visibility and the status bar.
                holder.tvError.Visibility = ViewStates.Gone;


                // format
                holder.tvApptDate.Text = item.AppointmentDate.ToString("ddd d MMMM");
                // The "ddd d MMMM" format gives text such as "Tue 5 March", using the current
                // culture's day and month names.
                holder.tvApptTime.Text = SharedCore.Helpers.StringFormatHelper.Get12HrTime(item.StartTime);
                holder.tvApptStaff.Text = item.EmployeeName;
                // Names longer than 30 characters are shortened with Truncate(30); shorter names
                // and null are shown as they are.
                if (item.EmployeeName != null && item.EmployeeName.Length > 30)
                {
                    holder.tvApptStaff.Text = item.EmployeeName.Truncate(30);
                }
                holder.tvApptService.Text = item.ServiceName;

                // A quantity above zero adds a count after the service name, using the plural
                // spots format when it is above 1 and the singular format when it is exactly 1. A
                // null or zero quantity leaves just the service name.
                if (item.Qty.GetValueOrDefault(0) > 0)
                {
                    holder.tvApptService.Text = item.ServiceName
                        + " x " 
                        + String.Format(item.Qty.Value > 1 ? Labels.common_spots_fmt : Labels.common_spot_fmt, item.Qty.Value);
                }

                // Time, service and mobile address take the theme default colour for confirmed
                // items and the button foreground colour otherwise. Date and staff always use the
                // button foreground colour.
                ColorStateList dimmedColour = null;
                if (item.IsConfirmed)
                {
                    dimmedColour = AndroidX.Core.Content.ContextCompat.GetColorStateList(context, Resource.Color.theme_default_color);
                }
                else
                {
                    dimmedColour = AndroidX.Core.Content.ContextCompat.GetColorStateList(context, Resource.Color.btn_foregroundColor);
                }

                holder.tvApptDate.SetTextColor(AndroidX.Core.Content.ContextCompat.GetColorStateList(context, Resource.Color.btn_foregroundColor));
                holder.tvApptTime.SetTextColor(dimmedColour);
                holder.tvApptStaff.SetTextColor(AndroidX.Core.Content.ContextCompat.GetColorStateList(context, Resource.Color.btn_foregroundColor));
                holder.tvApptService.SetTextColor(dimmedColour);
                // The status text goes back to white here, because the edited and reminder
                // branches switch it to the primary text colour.
                holder.llApptPendingBar.Visibility = ViewStates.Gone;
                holder.tvStatus.SetTextColor(Color.White);

                holder.tvApptDate.Visibility = ViewStates.Visible;
                holder.tvApptTime.Visibility = ViewStates.Visible;
                holder.tvApptStaff.Visibility = ViewStates.Visible;

                // The address row only shows for mobile items that have an address.
                holder.llMobileAddress.Visibility = ViewStates.Gone;
                if (item.IsMobile && item.MobileAddress != null)
                {
                    holder.llMobileAddress.Visibility = ViewStates.Visible;
                    holder.tvMobileAddress.Text = item.MobileAddress.ToString();
                    holder.tvMobileAddress.SetTextColor(dimmedColour);
                }

                // The bar stays hidden unless a type branch below shows it, and the pending colour
                // is the default background.
                holder.llApptPendingBar.Visibility = ViewStates.Gone;
                holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.BGPending);
                // if this is an appointment
                if (item.Type == ScheduleItemType.Appointment)
                {
                    // Only the first matching state is shown, in this order: payment required,
                    // pending or awaiting admin, awaiting client, rejected. An appointment in none
                    // of these states has no status bar. Only payment required also shows the
                    // error line.
                    if (item.IsDelinquent)
                    {
                        holder.llApptPendingBar.Visibility = ViewStates.Visible;
                        holder.tvStatus.Text = Labels.appt_status_paymentRequired;
                        holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.BGError);
                        holder.tvError.Visibility = ViewStates.Visible;
                        holder.tvError.Text = Messages.appt_client_error_paymentRequired;
                    }
                    else if(item.IsPending || item.IsAwaitingAdminApproval)
                    {
                        holder.llApptPendingBar.Visibility = ViewStates.Visible;
                        holder.tvStatus.Text = Labels.appt_status_pending;
                        holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.BGPending);
                    }
                    else if (item.IsAwaitingClientApproval)
                    {
                        // Edited uses the primary colour pair instead of the white status text set
                        // earlier.
                        holder.llApptPendingBar.Visibility = ViewStates.Visible;
                        holder.tvStatus.Text = Labels.appt_status_edited;
                        holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.PrimaryColor);
                        holder.tvStatus.SetTextColor(BookItApp.Theme.PrimaryTextColor);
                    }
                    else if (item.IsNotApproved)
                    {
                        holder.llApptPendingBar.Visibility = ViewStates.Visible;
                        holder.tvStatus.Text = Labels.appt_status_rejected;
                        holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.BGError);
                    }
                }
                else if (item.Type == ScheduleItemType.AppConsultation)
                {
                    // For consultations the date line holds a status description, and time and
                    // staff are hidden.
                    holder.llApptPendingBar.Visibility = ViewStates.Visible;
                    holder.tvApptTime.Visibility = ViewStates.Gone;
                    holder.tvApptStaff.Visibility = ViewStates.Gone;

                    // consult adjustments
                    if (item.AppointmentStatus == ConsultationStatus.Approved)
                    {
                        // The approved and service-suggested states both use the success colour.
                        // The suggestion text puts the employee's name into its format.
                        holder.tvStatus.Text = Labels.consult_status_approved;
                        holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.BGSuccess);
                        holder.tvApptDate.Text = Labels.consult_desc_approved;
                    }
                    else if (item.AppointmentStatus == ConsultationStatus.Pending)
                    {
                        holder.tvApptDate.Text = Labels.consult_desc_pending;
                        holder.tvStatus.Text = Labels.consult_status_pending;
                        holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.BGPending);
                    }
                    else if (item.AppointmentStatus == ConsultationStatus.Edited)
                    {
                        holder.tvStatus.Text = Labels.consult_status_serviceSuggested;
                        holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.BGSuccess);
                        holder.tvApptDate.Text = string.Format(Labels.consult_desc_serviceSuggested, item.EmployeeName);
                    }
                    else if (item.AppointmentStatus == ConsultationStatus.Rejected)
                    {
                        holder.tvApptDate.Text = Labels.consult_desc_rejected;
                        holder.tvStatus.Text = Labels.consult_status_rejected;
                        holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.BGError);
                    }
                }
                else if (item.Type == ScheduleItemType.WaitingList)
                {
                    // Waiting-list entries keep the normal date, time and staff lines and add a
                    // warning-coloured bar.
                    holder.llApptPendingBar.Visibility = ViewStates.Visible;
                    // waitlist adjustments
                    holder.tvStatus.Text = Labels.class_waitlist;
                    holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.BGWarning);
                }
                else if (item.Type == ScheduleItemType.Reminder)
                {
                    // The date line becomes a recurring or follow-up sentence built around the
                    // item's date, and the time is hidden.
                    holder.llApptPendingBar.Visibility = ViewStates.Visible;
                    // reminder adjustments
                    if (item.IsRecurring)
                    {
                        // Recurring reminders
                        holder.tvApptDate.Text = String.Format(
                            Labels.appt_desc_reminder_recurring,
                            item.AppointmentDate.ToString("ddd d MMMM"));
                    }
                    else
                    {
                        // Follow up reminders
                        holder.tvApptDate.Text = String.Format(
                            Labels.appt_desc_reminder_followup,
                            item.AppointmentDate.ToString("ddd d MMMM"));
                    }
                    holder.tvApptTime.Visibility = ViewStates.Gone;
                    holder.tvStatus.Text = Labels.appt_reminder;
                    holder.tvStatus.SetTextColor(BookItApp.Theme.PrimaryTextColor);
                    holder.llApptPendingBar.SetBackgroundColor(BookItApp.Theme.PrimaryColor);
                }

                // The staff name is the only line whose visibility the badge changes.
                holder.tvNotifBadge.Visibility = ViewStates.Gone;
                // Captured after the type branches, so a consultation's Gone staff line is
                // restored as Gone when there are no unread messages.
                var appvis = holder.tvApptStaff.Visibility;
                if (item.UnreadChatCount > 0)
                {
                    holder.tvNotifBadge.Text = item.UnreadChatCount.ToString();
                    holder.tvNotifBadge.Visibility = ViewStates.Visible;
                    // Invisible, unlike Gone, still takes up layout space, so the staff slot keeps
                    // its space while the badge is shown.
                    holder.tvApptStaff.Visibility = ViewStates.Invisible;
                }
                else
                {
                    holder.tvNotifBadge.Visibility = ViewStates.Gone;
                    holder.tvApptStaff.Visibility = appvis;
                }

                return view;
            }
        }

        /// <summary>
        /// Holders derive from Java.Lang.Object because View.Tag only accepts Java objects in
        /// Xamarin.Android.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            public TextView tvApptDate;
            public ThemeTextView tvApptService;
            public ThemeTextView tvApptTime;
            public ThemeTextView tvApptStaff;
            public LinearLayout llApptPendingBar;
            public ThemeTextView tvStatus;

            public LinearLayout llMobileAddress;
            public ThemeTextView tvMobileAddress;

            public ThemeTextView tvNotifBadge;
            public ThemeTextView tvError;
        }

        class ReminderViewHolder : Java.Lang.Object
        {
            public TextView tvReminderServiceDate;
            public TextView tvReminderServiceName;
        }

        class SectionViewHolder : Java.Lang.Object
        {
            public ThemeTextView tvTitle;
        }

        /// <summary>
        /// The holder also stores the handlers it attached, so a later bind of the same view can
        /// detach them.
        /// </summary>
        class EmptyViewHolder : Java.Lang.Object
        {
            public ThemeTextView tvTitle;
            public Button btnBook;
            public EventHandler titleClick;
            public EventHandler bookClick;
        }
    }
}
