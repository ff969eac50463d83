/*
 * Feeds a list view with three collapsible sections for services, packages and classes, flattened
 * into one list of mixed objects. The SetServices, SetPackages and SetClasses methods store each
 * section's rows, and then ReloadData rebuilds mListItems from them using the expansion flags.
 * GetItemViewType and GetView read mListItems and pick the layout from the runtime type of each
 * row: a string is a section header, an APPServiceCategory is a category title, and anything else
 * is an item row. Clicking a header flips that section's flag, rebuilds the list and refreshes the
 * view.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using TelleLio.AndroidNS.Listeners;
using SharedCore.Domain;
using System.Linq;
using Android.Content;
using SharedCore.Helpers;
using Android.Views;
using BookItCore.AppLocalization;
using Android.Widget;
using Android.Net;

namespace TelleLio.AndroidNS
{
    /// <summary>
    /// Each section header is a localized label string, and the code identifies it by comparing its
    /// text with those labels. If two labels had the same text, the arrow and click logic would
    /// always pick the first matching branch.
    /// </summary>
    public class LandingActivityAdapter : BaseAdapter<object>
    {
        /// <summary>
        /// Used to inflate layouts, load drawables and marshal photo results back with
        /// RunOnUiThread.
        /// </summary>
        Activity context;

        /// <summary>
        /// The flattened rows the list shows. It is replaced, not cleared, each time ReloadData
        /// runs.
        /// </summary>
        public List<object> mListItems;
        /// <summary>
        /// Records which sections have been set. Its order has no effect, because ReloadData always
        /// emits services, then packages, then classes.
        /// </summary>
        List<char> mSections;

        /// <summary>
        /// All three flags start false, so every section first shows only its header row.
        /// </summary>
        bool mServiceExpanded;
        bool mPackageExpanded;
        bool mClassExpanded;

        /// <summary>
        /// Each list starts with its header label and is followed by that section's rows.
        /// </summary>
        List<object> mServices;
        List<object> mPackages;
        List<object> mClasses;

        /// <summary>
        /// These are only membership markers for mSections.
        /// </summary>
        char mServiceSection = 'S';
        char mPackageSection = 'P';
        char mClassSection = 'C';

        private const int REQUEST_PERMISSION_CALL = 101;

        private class ViewHolder : Java.Lang.Object
        {
            public LinearLayout llServiceItem;
            public ImageView ivServicePhoto;
            public ThemeTextView tvServiceName, tvServiceHours, tvServicePrice, tvServiceShortDesc;
            /// <summary>
            /// Holds the service last bound to this holder. The background photo decode compares
            /// against it to avoid painting a recycled row.
            /// </summary>
            public object boundService;
        }

        private class SectionViewHolder : Java.Lang.Object
        {
            public LinearLayout llContainer;
            public ThemeTextView tvTitle;
            public ImageView ivArrow;
        }

        private class CategoryViewHolder : Java.Lang.Object
        {
        public ThemeTextView tvTitle;
        }

        /// <summary>
        /// Applied to every row's background through Color.ParseColor, so it must be in a format
        /// that method accepts, such as "#RRGGBB".
        /// </summary>
        string mTableColour;

        /// <summary>
        /// All lists start empty, so Count is 0 until a Set method runs.
        /// </summary>
        public LandingActivityAdapter(Activity c, string pTableColour)
        {
            mSections = new List<char>();
            mTableColour = pTableColour;
            mServices = new List<object>();
            mPackages = new List<object>();
            mClasses = new List<object>();
            mListItems = new List<object>();
            context = c;
        }


        /// <summary>
        /// Flattens categories and their services into one list, with each category followed by its
        /// own services. For example, categories A with two services and B with one service give
        /// header, A, s1, s2, B, s3.
        /// </summary>
        public void SetServices(List<APPServiceCategory> pServiceCategories)
        {
            if (!mSections.Any(x => x == mServiceSection))
            {
                mSections.Add(mServiceSection);
            }
            // A new list replaces any earlier call's rows, so a repeated call does not duplicate
            // rows.
            mServices = new List<object>();
            mServices.Add(AppLocalization.Labels.common_browseOurServices);
            foreach (APPServiceCategory lServiceCategory in pServiceCategories)
            {
                mServices.Add(lServiceCategory);
                foreach (APPService lService in lServiceCategory.Services)
                {
                    mServices.Add(lService);
                }
            }
            ReloadData();
        }

        /// <summary>
        /// Class rows are APPService objects, so GetView draws them like services, with a duration.
        /// </summary>
        public void SetClasses(List<APPService> pClasses)
        {
            if (!mSections.Any(x => x == mClassSection))
            {
                mSections.Add(mClassSection);
            }
            mClasses = new List<object>();
            mClasses.Add(AppLocalization.Labels.common_browseOurClasses);
            foreach (APPService lClass in pClasses)
            {
                mClasses.Add(lClass);
            }
            ReloadData();
        }

        /// <summary>
        /// Package rows stay APPPackage here and are mapped to APPService only when they are bound
        /// in GetView.
        /// </summary>
        public void SetPackages(List<APPPackage> pPackages)
        {
            if (!mSections.Any(x => x == mPackageSection))
            {
                mSections.Add(mPackageSection);
            }
            mPackages = new List<object>();
            mPackages.Add(AppLocalization.Labels.common_browseOurPackages);
            foreach (APPPackage lPackage in pPackages)
            {
                mPackages.Add(lPackage);
            }
            ReloadData();
        }

        /// <summary>
        /// These values must stay below ViewTypeCount. Type 0 is never returned.
        /// </summary>
        private static int TYPE_ITEM = 1;
        private static int TYPE_CATEGORY = 2;
        private static int TYPE_SECTION = 3;

        /// <summary>
        /// The count covers every view type value that GetItemViewType can return. Android reads
        /// this value once, when the adapter is attached, so it must not depend on the data.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return TYPE_SECTION + 1;
            }
        }

        /// <summary>
        /// These return values (1 to 3) are all below ViewTypeCount.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            object item = mListItems[position];
            // The header labels are the only strings the Set methods put into the lists.
            if (item is string)
            {
                return TYPE_SECTION;
            }
            else if (item is APPServiceCategory)
            {
                return TYPE_CATEGORY;
            }
            return TYPE_ITEM;
        }

        /// <summary>
        /// Returns null for position 0, for negative positions and for positions at or past Count.
        /// For example, with 5 rows, positions 1 to 4 return rows. Position 0 returns null even
        /// though it holds the first section header.
        /// </summary>
        public object GetItemFromPosition(int pPosition)
        {
            if (pPosition > 0 && mListItems.Count > pPosition)
            {
                return mListItems[pPosition];
            }
            return null;
        }

        public override object this[int position]
        {
            get { return mListItems[position]; }
        }
        public override int Count
        {
            get { return mListItems.Count; }
        }

        /// <summary>
        /// The position doubles as the id, so ids are not stable across ReloadData.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Each section that has been set contributes either all its rows or just its header label.
        /// For example, if services are set with 4 rows and packages with 3, and only packages are
        /// expanded, the list is the services header followed by all 3 package rows, 4 rows in
        /// total. ReloadData itself does not call NotifyDataSetChanged.
        /// </summary>
        public void ReloadData()
        {
            mListItems = new List<object>();

            if (mSections.Any(x => x == mServiceSection))
            {
                if (mServiceExpanded)
                {
                    mListItems.AddRange(mServices);
                }
                else
                {
                    mListItems.Add(AppLocalization.Labels.common_browseOurServices);
                }
            }

            if (mSections.Any(x => x == mPackageSection))
            {
                if (mPackageExpanded)
                {
                    mListItems.AddRange(mPackages);
                }
                else
                {
                    mListItems.Add(AppLocalization.Labels.common_browseOurPackages);
                }
            }

            if (mSections.Any(x => x == mClassSection))
            {
                if (mClassExpanded)
                {
                    mListItems.AddRange(mClasses);
                }
                else
                {
                    mListItems.Add(AppLocalization.Labels.common_browseOurClasses);
                }
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = mListItems[position];

            var view = convertView; // re-use an existing view, if one is available
            // Each branch reuses convertView only if its Tag holds the matching holder type.
            // Otherwise it inflates a fresh view, so a recycled view from another row type is
            // never bound with the wrong holder.
            if (item is string)
            {
                SectionViewHolder vh = null;
                if (view != null && view.Tag is SectionViewHolder)
                {
                    vh = view.Tag as SectionViewHolder;
                }
                if (vh == null)
                {
                    vh = new SectionViewHolder();
                    // Inflating with a null parent means the layout's root layout parameters are
                    // not applied against the list.
                    view = context.LayoutInflater.Inflate(Resource.Layout.service_section_item, null);
                    vh.tvTitle = view.FindViewById<ThemeTextView>(Resource.Id.tv_serviceNameSection);
                    vh.ivArrow = view.FindViewById<ImageView>(Resource.Id.iv_arrow);
                    vh.llContainer = view.FindViewById<LinearLayout>(Resource.Id.ll_section);
                    view.Tag = vh;
                }

                string lText = item as string;
                vh.tvTitle.Type = LabelType.SubtitleText;
                vh.tvTitle.Text = lText;
                vh.llContainer.SetBackgroundColor(Color.ParseColor(mTableColour));
                // The right arrow is set first on every bind, so a recycled header that was
                // expanded does not keep a down arrow.
                vh.ivArrow.SetImageDrawable(context.GetDrawable(Resource.Mipmap.ic_arrow_right));

                // The down arrow replaces the default only for the expanded section that this
                // label names.
                if (lText == AppLocalization.Labels.common_browseOurServices)
                {
                    if (mServiceExpanded)
                    {
                        vh.ivArrow.SetImageDrawable(context.GetDrawable(Resource.Mipmap.ic_arrow_down));
                    }
                }
                else if (lText == AppLocalization.Labels.common_browseOurPackages)
                {
                    if (mPackageExpanded)
                    {
                        vh.ivArrow.SetImageDrawable(context.GetDrawable(Resource.Mipmap.ic_arrow_down));
                    }
                }
                else if (lText == AppLocalization.Labels.common_browseOurClasses)
                {
                    if (mClassExpanded)
                    {
                        vh.ivArrow.SetImageDrawable(context.GetDrawable(Resource.Mipmap.ic_arrow_down));
                    }
                }

                // A new listener is attached on each bind and replaces the previous one. The lText
                // it captures therefore always belongs to the row currently shown.
                LocalOnClickListener lContainerOnclick = new LocalOnClickListener
                {
                    HandleOnClick = delegate
                    {
                        if (lText == AppLocalization.Labels.common_browseOurServices)
                        {
                            mServiceExpanded = !mServiceExpanded;
                        }
                        else if (lText == AppLocalization.Labels.common_browseOurPackages)
                        {
                            mPackageExpanded = !mPackageExpanded;
                        }
                        else if (lText == AppLocalization.Labels.common_browseOurClasses)
                        {
                            mClassExpanded = !mClassExpanded;
                        }
                        // The rows must be rebuilt before the adapter is notified, or the list
                        // would redraw stale rows and counts.
                        ReloadData();
                        this.NotifyDataSetChanged();
                    }
                };

                vh.llContainer.SetOnClickListener(lContainerOnclick);
            }
            else if (item is APPServiceCategory)
            {
                CategoryViewHolder lVH = null;
                if (view != null && view.Tag is CategoryViewHolder)
                {
                    lVH = view.Tag as CategoryViewHolder;
                }
                if (lVH == null)
                {
                    lVH = new CategoryViewHolder();
                    view = context.LayoutInflater.Inflate(Resource.Layout.service_category_item, null);
                    lVH.tvTitle = view.FindViewById<ThemeTextView>(Resource.Id.tv_serviceNameSection);
                    view.Tag = lVH;
                }

                var service = item as APPServiceCategory;

                // Category titles use Subtitle, while headers and item names use SubtitleText.
                lVH.tvTitle.Type = LabelType.Subtitle;
                lVH.tvTitle.SetTextColor(Color.Black);
                lVH.tvTitle.Text = service.Name;
                view.SetBackgroundColor(Color.ParseColor(mTableColour));
            }
            else
            {
                // Set to true for packages, so the duration text is not written over the package's
                // item-count label.
                Boolean lIsPackage = false;
                ViewHolder vh = null;
                if (view != null && view.Tag is ViewHolder)
                {
                    vh = view.Tag as ViewHolder;
                }

                if (vh == null)
                {
                    vh = new ViewHolder();
                    view = context.LayoutInflater.Inflate(Resource.Layout.service_item, null);
                    vh.tvServiceName = view.FindViewById<ThemeTextView>(Resource.Id.tv_serviceName);
                    vh.tvServiceShortDesc = view.FindViewById<ThemeTextView>(Resource.Id.tv_serviceShortDesc);
                    vh.tvServiceHours = view.FindViewById<ThemeTextView>(Resource.Id.tv_serviceHours);
                    vh.tvServicePrice = view.FindViewById<ThemeTextView>(Resource.Id.tv_servicePrice);
                    vh.ivServicePhoto = view.FindViewById<ImageView>(Resource.Id.iv_servicePhoto);
                    view.Tag = vh;
                }

                // A row of any other type keeps the inflated item layout and gets only its
                // background set.
                if (item is APPService || item is APPPackage)
                {
                    if (item is APPPackage)
                    {
                        APPPackage lPackage = item as APPPackage;

                        // The package is mapped onto an APPService so that the shared binding code
                        // below can be reused. LengthMins is not copied, as packages show no
                        // duration.
                        item = new APPService
                        {
                            ServiceId = lPackage.PackageId,
                            Name = lPackage.Name,
                            PhotoData = lPackage.Photo,
                            ShortDescription = lPackage.ShortDescription,
                            Price = lPackage.Price,
                        };
                        // The hours field is reused to show the package's item count.
                        vh.tvServiceHours.Text = lPackage.TotalItemsLabel;
                        lIsPackage = true;
                    }

                    var service = item as APPService;

                    vh.tvServiceName.Type = LabelType.SubtitleText;
                    vh.tvServiceName.SetTextColor(Color.Black);
                    vh.tvServiceName.Text = service.Name;
                    vh.tvServiceShortDesc.Text = service.ShortDescription;
                    vh.tvServiceShortDesc.Clickable = false;
                    if (!lIsPackage)
                    {
                        // Services and classes show their duration formatted from LengthMins.
                        vh.tvServiceHours.Text = StringFormatHelper.GetTimeLength(service.LengthMins);
                    }
                    vh.tvServicePrice.Text = StringFormatHelper.GetCurrency(service.Price);

                    // The image is decoded off the UI thread and set back on it. The bitmap is
                    // applied only if the holder is still bound to this service.
                    vh.boundService = service;
                    // A package is mapped to a new object on each bind. So a decode started by an
                    // earlier bind of the same package no longer matches boundService, and its
                    // result is dropped.
                    if (service.PhotoData != null)
                    {
                        vh.ivServicePhoto.Visibility = ViewStates.Visible;
                        vh.ivServicePhoto.ClipToOutline = true;
                        // Clears any bitmap left from the row this view showed before, until the
                        // new decode finishes.
                        vh.ivServicePhoto.SetImageDrawable(null);
                        // One thread is started per bind that has photo data. Scrolling back and
                        // forth therefore decodes the same bytes again.
                        new System.Threading.Thread(new System.Threading.ThreadStart(delegate
                        {
                            // Runs on the worker thread. Only the image view update is posted to
                            // the UI thread, as Android views must be touched there.
                            Bitmap lPhoto = Android.Graphics.BitmapFactory.DecodeByteArray(service.PhotoData, 0, service.PhotoData.Length);
                            context.RunOnUiThread(() =>
                            {
                                // DecodeByteArray returns null for undecodable data. In that case
                                // the image view stays empty.
                                if (lPhoto != null && vh.boundService == service)
                                {
                                    vh.ivServicePhoto.SetImageBitmap(lPhoto);
                                }

                            });
                        })).Start();
                    }
                    else
                    {
                        // A row without photo data hides its image view. A later bind with data
                        // makes it visible again.
                        vh.ivServicePhoto.Visibility = ViewStates.Gone;
                    }
                }

                // Every item row gets the table colour, whatever its type.
                view.SetBackgroundColor(Color.ParseColor(mTableColour));
            }

            // The returned view is either the reused convertView or a newly inflated view,
            // depending on the holder check above.
            return view;
        }
    }
}
