/*
 * Shows one blog post, passed as JSON in the "blogInfo" argument: an image pager with page dots,
 * the title, date and content, an optional promo code and an optional link button. The list screen
 * strips image data from that JSON and caches the images under "currentBlogPhotos", so
 * OnCreateView swaps the resources for that cached list before OnViewCreated fills the views.
 * Tapping the link opens it with an ACTION_VIEW intent.
 */
using SharedCore.Domain;
using SharedCore.Helpers;

using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using Google.Android.Material.Tabs;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Net;
using Android.Text;
using Android.Text.Style;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Subclasses;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ViewPager.Widget;
using Java.Lang;
using AppCompatActivity = AndroidX.AppCompat.App.AppCompatActivity;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace TelleLio.AndroidNS.fragments
{
    public class BlogInfoFragment : Fragment
    {
        private BIBlog blogInfo;
        private ThemeTextView tvNavTitle;

        public BlogInfoFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Expects the "blogInfo" argument that the list screen's SelectItem sets.
            blogInfo = JsonConvert.DeserializeObject<BIBlog>(Arguments.GetString("blogInfo"));

            if (blogInfo.Resources != null && blogInfo.Resources.Count > 0)
            {
                var imgHeight = blogInfo.Resources.First().Height;
                var imgWidth = blogInfo.Resources.First().Width;
            }

            // When the cache exists, its list replaces the resources outright, restoring the image
            // data cleared before serialization; without it the deserialized resources stay as
            // they are.
            var cblogs = DataHelper.GetCachedListData<BIPostResource>("currentBlogPhotos", BookItApp.Auth.UserId);

            if (cblogs != null)
            {
                var res = cblogs.Data;
                blogInfo.Resources = res;
            }

            View view = inflater.Inflate(Resource.Layout.page_blog_info, container, false);
            AppCompatActivity activity = (AppCompatActivity)Activity;
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            Toolbar navToolbar = view.FindViewById<Toolbar>(Resource.Id.mtoolbar);
            activity.SetSupportActionBar(navToolbar);
            navToolbar.Title = "";

            tvNavTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvToolbarTitle);
            tvNavTitle.Type = LabelType.Subtitle;
            tvNavTitle.Text = AppLocalization.Labels.post_blog;

            View ibBack = view.FindViewById<ImageView>(Resource.Id.ibBack);
            ibBack.Clickable = true;
            ibBack.Enabled = true;
            ibBack.Click += (s, e) => activity.OnBackPressed();

            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, navToolbar);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Shows the image pager only when the first image holds data.
            if (blogInfo.Resources != null && blogInfo.Resources.Count > 0 && blogInfo.Resources.First().FileData != null)
            {
                LoadResources(blogInfo.Resources);
            }

            ThemeTextView blogTitle = view.FindViewById<ThemeTextView>(Resource.Id.blog_title);
            blogTitle.Text = blogInfo.BlogTitle;
            blogTitle.Type = LabelType.SubtitleText;

            // The "/" in the custom format is replaced by the current culture's date separator.
            Activity.FindViewById<Android.Widget.TextView>(Resource.Id.blog_date).Text = blogInfo.PostDate.ToString("MM/dd/yyyy");
            Activity.FindViewById<Android.Widget.TextView>(Resource.Id.blog_content).Text = blogInfo.BlogContent;
            // The theme's font size is in dp and is converted to pixels here, hence the Px unit.
            Activity.FindViewById<Android.Widget.TextView>(Resource.Id.blog_content).SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(BookItApp.Theme.TextFontSize, Context));
            Activity.FindViewById<Android.Widget.TextView>(Resource.Id.blog_content).SetTypeface(BookItApp.Theme.TextFont, TypefaceStyle.Normal);

            Android.Widget.TextView lblCode = view.FindViewById<Android.Widget.TextView>(Resource.Id.blog_code);

            if (!string.IsNullOrWhiteSpace(blogInfo.Code))
            {
                // Builds an upper-cased label followed by the code, both black, with the label in
                // the subtitle font and the code in the text font.
                SpannableStringBuilder outputCode = new SpannableStringBuilder();

                SpannableString text = new SpannableString($"{AppLocalization.Labels.push_promoCode.ToUpper()}: ");
                text.SetSpan(new ForegroundColorSpan(Color.Black), 0, text.Length(), 0);
                text.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, text.Length(), 0);
                outputCode.Append(text);

                SpannableString code = new SpannableString($"{blogInfo.Code}");
                code.SetSpan(new ForegroundColorSpan(Color.Black), 0, code.Length(), 0);
                code.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.TextFont), 0, code.Length(), 0);
                outputCode.Append(code);

                lblCode.TextFormatted = outputCode;
            }

            Android.Widget.Button btnUrl = view.FindViewById<Android.Widget.Button>(Resource.Id.blog_url);
            // TapURL reads this button's own text, which is set below from blogInfo.Link.
            btnUrl.Click += TapURL;
            btnUrl.SetAllCaps(false);
            btnUrl.SetTextColor(BookItApp.Theme.ActionColor);
            
            if (!string.IsNullOrWhiteSpace(blogInfo.Link))
            {
                SpannableStringBuilder outputUrl = new SpannableStringBuilder();
                SpannableString url = new SpannableString($"{blogInfo.Link}");
                url.SetSpan(new ForegroundColorSpan(Color.Black), 0, url.Length(), 0);
                url.SetSpan(new UnderlineSpan(), 0, url.Length(), 0);
                url.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, url.Length(), 0);
                outputUrl.Append(url);
                btnUrl.TextFormatted = outputUrl;
            }

            // Visibility is set after the texts; a null or empty code or link hides its view.
            lblCode.Visibility = string.IsNullOrEmpty(blogInfo.Code) ? ViewStates.Gone : ViewStates.Visible;
            btnUrl.Visibility = string.IsNullOrEmpty(blogInfo.Link) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Opens the button's displayed text as a link in whatever app handles ACTION_VIEW.
        /// </summary>
        private void TapURL(object sender, System.EventArgs e)
        {
            var url = ((Android.Widget.TextView)sender).Text;

            // Case-insensitive check, as the link text is shown as given.
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                url = "http://" + url;
            }

            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndNormalize(Android.Net.Uri.Parse(url));

            StartActivity(intent);
        }

        /// <summary>
        /// Sizes the pager to the screen width and the first image's height, so every page uses
        /// that height, and ties the dot tabs to the pager.
        /// </summary>
        private void LoadResources(List<BIPostResource> pResources)
        {
            TabLayout promoMediaDot = Activity.FindViewById<TabLayout>(Resource.Id.postMediaDot);
            ThemeHelper.SetDotControlDrawable(promoMediaDot, Activity);

            // Always true when called from OnViewCreated, which passes only a non-empty list.
            if (pResources.Count > 0)
            {
                ViewPager promoMedia = Activity.FindViewById<ViewPager>(Resource.Id.postMedia);
                LinearLayout.LayoutParams imageViewParams = new LinearLayout.LayoutParams(Activity.Resources.DisplayMetrics.WidthPixels, pResources.First().Height);
                promoMedia.LayoutParameters = imageViewParams;
                promoMedia.Adapter = new MediaAdapter(Activity, pResources, "", pResources.First().Height, Activity.Resources.DisplayMetrics.WidthPixels);
                promoMediaDot.SetupWithViewPager(promoMedia, true);
            }

            // A single image needs no page dots, so they are hidden unless there are at least two.
            if (pResources.Count < 2)
            {
                promoMediaDot.Visibility = ViewStates.Gone;
            }
            else
            {
                promoMediaDot.Visibility = ViewStates.Visible;
            }

        }
    }
}
