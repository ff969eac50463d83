/*
 * Builds the rows of an Android ListView pricing summary from a list of APPPricingDetails records,
 * combined with the current user, the company and the chosen payment method. SetDetails sums
 * fields across all records and fills a string-keyed dictionary of DisplayDetail rows, and row
 * order is the order of its Add calls, because an add-only .NET Dictionary enumerates in insertion
 * order. Count, the indexer, GetItemId, GetItemViewType and GetView all read that dictionary's
 * values by position. GetView picks one of three view holders from each row's CellIdentifier.
 * Callers change the source or the payment and promo state and then rebuild, and coupon and promo
 * clicks go to an IRedeemableAppointmentDelegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Delegates;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Enums;
using TelleLio.Models.Helpers;
using TelleLio.Models.Models;
using BookItCore;
using SharedCore.Domain;
using SharedCore.Helpers;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;


namespace TelleLio.AndroidNS.Adapters
{
    public class PricingAdapter : BaseAdapter<PricingAdapter.DisplayDetail>
    {
        /// <summary>
        /// Row kinds stored in DisplayDetail.CellIdentifier. GetView and GetItemViewType branch on
        /// them, and GetItemId returns them as the item id, so every row of the same kind reports
        /// the same id.
        /// </summary>
        public static long mDetailCellIdentifier = 1;
        public static long mChangedDetailCellIdentifier = 2;
        public static long mSubDetailCellIdentifier = 3;
        public static long mPaymentCellIdentifier = 4;
        public static long mLoyaltyCouponCellIdentifier = 5;
        public static long mPromoCodeCellIdentifier = 6;

        /// <summary>
        /// Recycling view types returned by GetItemViewType. They must stay between 0 and
        /// ViewTypeCount - 1, which is 3, because ListView uses them as indexes into its recycle
        /// bins.
        /// </summary>
        private const int TYPE_SIMPLE = 0;
        private const int TYPE_COUPON = 1;
        private const int TYPE_PROMO = 2;

        private Context mContext;
        private ThemeHelper.ThemeSetting mTheme;
        /// <summary>
        /// Rows keyed by name, such as "PRICE", "CARD" or "CHARGE_&lt;id&gt;". SetDetails replaces
        /// the whole dictionary, so any edit made to a row through SelectPaymentMethod or
        /// MarkChangedDetail lasts only until the next rebuild.
        /// </summary>
        private Dictionary<string, DisplayDetail> mCellDetails;
        /// <summary>
        /// Pricing records summed into the rows. The list must not be empty, because SetDetails and
        /// HasAdminChanged call First(), which throws InvalidOperationException on an empty
        /// sequence.
        /// </summary>
        private List<APPPricingDetails> mItems;
        /// <summary>
        /// A value of 0 allows the promo code row to be added. A value above 0 lets SetDetails show
        /// the "no discount applied" message on the points row.
        /// </summary>
        private long mStatus;
        private bool mHideDetails;
        /// <summary>
        /// Promo state set by callers. mUsePromoCode removes the loyalty coupon row at the next
        /// SetDetails and switches the promo row to its entry panel. The other three fields are
        /// handed to CodeEntryViewHolder on every bind.
        /// </summary>
        public bool mUsePromoCode = false;
        public bool mIsPromoCodeValid = false;
        public string mPromoCodeApplied;
        public string mPromoCodeMessage;
        private APPUser mUser;
        private APPCompany mCompany;
        private bool mPaymentIsRequired;
        /// <summary>
        /// Payment method shown in the "CARD" row. When it is null and payment is required,
        /// SetDetails gives that row a "payment method required" error.
        /// </summary>
        public APPPaymentMethod mSelectedPaymentMethod;
        public IRedeemableAppointmentDelegate mRedeemableAppointmentDelegate;


        /// <summary>
        /// Resets only the applied code, its message and its validity flag, and leaves
        /// mUsePromoCode alone. Nothing is rebuilt here, and the promo row shows the cleared values
        /// the next time GetView binds it.
        /// </summary>
        public void ClearPromoApplied()
        {
            mIsPromoCodeValid = false;
            mPromoCodeMessage = "";
            mPromoCodeApplied = "";
        }

        /// <summary>
        /// Each total is summed again from mItems on every read, with no caching, so it always
        /// matches the current list. For example, two records priced 30 and 20 give mTotalPrice =
        /// 50.
        /// </summary>
        private decimal mTotalPrice => mItems.Sum(x => x.Price);
        private decimal mTotalAddedMobilePrice => mItems.Sum(x => x.AddedMobilePrice);
        private decimal mTotalDeposit => mItems.Sum(x => x.Deposit);
        private decimal mTotalSubTotal => mItems.Sum(x => x.SubTotal);
        private decimal mTotalBalance => mItems.Sum(x => x.Balance);
        private decimal mTotalTaxes => mItems.Sum(x => x.TaxesApplied);
        private decimal mTotalDiscount => mItems.Sum(x => x.Discount);
        private decimal mTotal => mItems.Sum(x => x.Total);
        private decimal mTotalTip => mItems.Sum(x => x.Tip);
        private decimal mTotalPaid => mItems.Sum(x => x.Paid);
        private decimal mTotalAddOns => mItems.Sum(x => x.AddOnPrice);
        private decimal mTotalRedeemedAmount => mItems.Sum(x => x.RedeemedAmount);

        // Number of elements inside the list view
        public override int Count
        {
            // The row count comes from the dictionary SetDetails built, not from the number of
            // pricing records.
            get { return mCellDetails.Values.ToList().Count; }
        }

        public override DisplayDetail this[int position]
        {
            // Copies the dictionary values to an array on each call, which costs O(n) per access.
            // The position indexes rows in their insertion order.
            get { return mCellDetails.Values.ToArray()[position]; }
        }

        public decimal GetTotalTax()
        {
            return mTotalTaxes;
        }

        public decimal GetTotal()
        {
            return mTotal;
        }

        public decimal GetTotalBalance()
        {
            return mTotalBalance;
        }

        /// <summary>
        /// Sums Deposit directly, which gives the same value as mTotalDeposit.
        /// </summary>
        public decimal GetTotalDeposit()
        {
            return mItems.Sum(x => x.Deposit);
        }

        /// <summary>
        /// Payment is required by default, and the status defaults to 0, which allows the promo row
        /// when a delegate is given. SetDetails runs last because it reads every field set above,
        /// including the delegate.
        /// </summary>
        public PricingAdapter(Context pCtx, List<APPPricingDetails> pItems
            , bool pPaymentIsReqd = true, long pStatus = 0
            , APPPaymentMethod pPaymentMethod = null, IRedeemableAppointmentDelegate pRedeemableDelegate = null)
        {
            this.mContext = pCtx;
            this.mTheme = BookItApp.Theme;
            this.mRedeemableAppointmentDelegate = pRedeemableDelegate;
            // The user and company are read once, here. SetDetails later dereferences mUser and
            // GetView dereferences mCompany, so both must be non-null when the adapter is created.
            this.mUser = BookItApp.CurrentUser;
            this.mCompany = BookItApp.CurrentCompany;
            mPaymentIsRequired = pPaymentIsReqd;
            mSelectedPaymentMethod = pPaymentMethod;
            mStatus = pStatus;
            mItems = pItems;
            mCellDetails = new Dictionary<string, DisplayDetail>();

            SetDetails();
        }
        

        /// <summary>
        /// One view type for each layout used: the shared detail layout, the coupon row and the
        /// promo code row.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return 3;
            }
        }
        /// <summary>
        /// Rows that share custom_pricing_detail_cell (detail, changed, sub-detail and payment) all
        /// map to TYPE_SIMPLE. This lets their views be recycled into one another, while coupon and
        /// promo rows only ever receive views of their own layout.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = mCellDetails.Values.ToArray()[position];

            if (item.CellIdentifier == mLoyaltyCouponCellIdentifier)
            {
                return TYPE_COUPON;
            }
            else if (item.CellIdentifier == mPromoCodeCellIdentifier)
            {
                return TYPE_PROMO;
            }

            return TYPE_SIMPLE;
        }

        /// <summary>
        /// Acts only when the "CARD" row exists, which SetDetails adds only if the company has
        /// payment enabled. pCard must then be non-null, because its Type is read. Stripe methods
        /// show the brand and last four digits, PayPal shows a localized label, and any other type
        /// leaves the message as it was. The error is cleared in every case.
        /// </summary>
        public void SelectPaymentMethod(APPPaymentMethod pCard)
        {
            if (mCellDetails.ContainsKey("CARD"))
            {
                mSelectedPaymentMethod = pCard;

                if (mSelectedPaymentMethod.Type == (long)TelleLio.Models.Enums.PaymentTypeEnum.Stripe)
                    mCellDetails["CARD"].Message = $"{mSelectedPaymentMethod.Brand} •••• {mSelectedPaymentMethod.Last4}";
                else if (mSelectedPaymentMethod.Type == (long) TelleLio.Models.Enums.PaymentTypeEnum.PayPal)
                    mCellDetails["CARD"].Message = AppLocalization.Labels.pay_paypalCheckout;

                mCellDetails["CARD"].Error = "";
            }
        }

        /// <summary>
        /// Keeps the current payment requirement and selected method, and rebuilds every row from
        /// the new records.
        /// </summary>
        public void UpdateSource(List<APPPricingDetails> pItems)
        {
            mItems = pItems;
            SetDetails();
        }

        /// <summary>
        /// Also replaces the selected method. Passing null clears the selection, so if payment is
        /// required the rebuilt "CARD" row shows the required error.
        /// </summary>
        public void UpdateSourceAndPaymentRequirement(List<APPPricingDetails> pItems 
            , bool pPaymentIsReqd, APPPaymentMethod pPaymentMethod = null)
        {
            mItems = pItems;
            mPaymentIsRequired = pPaymentIsReqd;
            mSelectedPaymentMethod = pPaymentMethod;
            SetDetails();
        }

        /// <summary>
        /// Returns the row kind rather than a unique id, so several positions can report the same
        /// id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return mCellDetails.Values.ToArray()[position].CellIdentifier;
        }

        // You override the GetView() method of BaseAdapter. This is
        // responsible for creating the individual cells that are displayed.
        // If an existing cell is being reused (from ListView behaviour, not the
        // same thing as CellIdentifier in the TableView situation), this
        // parameter contains the cell that is being recycled.  If this is
        // null, a new cell needs to be created.
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Get the current cell that this row uses (i.e. CellIdentifier)
            var cell = mCellDetails.Values.ToArray()[position];

            // Plain detail row, with an upper-case title in title style. A fresh holder is created
            // on every call but is discarded in favor of the Tag holder when the view is recycled.
            if (cell.CellIdentifier == mDetailCellIdentifier)
            {
                SimpleViewHolder holder = new SimpleViewHolder();
                if (convertView == null)
                {

                    // Since we don't have a view to re-use, we'll have to
                    // create one and stash the row objects in the tag of the
                    // view for later retrieval.
                    convertView = ((Activity)mContext).LayoutInflater.Inflate(Resource.Layout.custom_pricing_detail_cell, null);

                    convertView.Tag = holder;
                }
                else
                {
                    holder = convertView.Tag as SimpleViewHolder;
                }
                convertView.Background = mContext.GetDrawable(Resource.Drawable.background_row);
                // Populate the row with our data.
                holder.SetContent(mContext, convertView, cell, false);
            }
            // Changed row. Passing both the old and the current amount makes the holder show a
            // "common_old" line and a "common_new" line instead of a single amount.
            if (cell.CellIdentifier == mChangedDetailCellIdentifier)
            {
                SimpleViewHolder holder = new SimpleViewHolder();
                if (convertView == null)
                {

                    // Since we don't have a view to re-use, we'll have to
                    // create one and stash the row objects in the tag of the
                    // view for later retrieval.
                    convertView = ((Activity)mContext).LayoutInflater.Inflate(Resource.Layout.custom_pricing_detail_cell, null);

                    convertView.Tag = holder;
                }
                else
                {
                    holder = convertView.Tag as SimpleViewHolder;
                }
                convertView.Background = mContext.GetDrawable(Resource.Drawable.background_row);
                // Populate the row with our data.
                holder.SetContent(mContext, convertView, cell, false, cell.OldRightDetail, cell.RightDetail);
            }
            // Sub-detail rows use a white background in place of background_row, and a mixed-case
            // title in plain text style.
            if (cell.CellIdentifier == mSubDetailCellIdentifier)
            {
                SimpleViewHolder holder = new SimpleViewHolder();
                if (convertView == null)
                {

                    // Since we don't have a view to re-use, we'll have to
                    // create one and stash the row objects in the tag of the
                    // view for later retrieval.
                    convertView = ((Activity)mContext).LayoutInflater.Inflate(Resource.Layout.custom_pricing_detail_cell, null);

                    convertView.Tag = holder;
                }
                else
                {
                    holder = convertView.Tag as SimpleViewHolder;
                }
                convertView.Background = null;
                convertView.SetBackgroundColor(Color.White);
                // Populate the row with our data.
                holder.SetContent(mContext, convertView, cell, true);
            }
            // The row is enabled and shows the detail indicator only when the company has card
            // payment enabled. Otherwise the same text is shown with the view disabled.
            if (cell.CellIdentifier == mPaymentCellIdentifier)
            {
                SimpleViewHolder holder = new SimpleViewHolder();
                if (convertView == null)
                {

                    // Since we don't have a view to re-use, we'll have to
                    // create one and stash the row objects in the tag of the
                    // view for later retrieval.
                    convertView = ((Activity)mContext).LayoutInflater.Inflate(Resource.Layout.custom_pricing_detail_cell, null);

                    convertView.Tag = holder;
                }
                else
                {
                    holder = convertView.Tag as SimpleViewHolder;
                }
                convertView.Background = mContext.GetDrawable(Resource.Drawable.background_row);
                if (mCompany.IsCardPaymentEnabled)
                {
                    convertView.Enabled = true;
                    // Populate the row with our data.
                    holder.SetContent(mContext, convertView, cell, false, "", "", true);
                }
                else
                {
                    convertView.Enabled = false;
                    // Populate the row with our data.
                    holder.SetContent(mContext, convertView, cell, false);
                }
            }
            // The delegate is set on the holder before every bind, whether the holder is new or
            // recycled, because its click handlers read it at click time. The holder receives the
            // whole record list, not the row's DisplayDetail.
            if (cell.CellIdentifier == mLoyaltyCouponCellIdentifier)
            {
                CouponViewHolder holder = new CouponViewHolder();
                if (convertView == null)
                {

                    // Since we don't have a view to re-use, we'll have to
                    // create one and stash the row objects in the tag of the
                    // view for later retrieval.
                    convertView = ((Activity)mContext).LayoutInflater.Inflate(Resource.Layout.custom_appt_pricing_coupon_row, null);

                    convertView.Tag = holder;
                }
                else
                {
                    holder = convertView.Tag as CouponViewHolder;
                }
                convertView.Background = mContext.GetDrawable(Resource.Drawable.background_row);
                holder.mRedeemablesDelegate = mRedeemableAppointmentDelegate;
                holder.SetContent(convertView, mItems);
            }
            // The promo row takes its content from the adapter's public promo fields, not from its
            // DisplayDetail, which carries only the cell identifier.
            if (cell.CellIdentifier == mPromoCodeCellIdentifier)
            {
                CodeEntryViewHolder holder = new CodeEntryViewHolder();
                if (convertView == null)
                {

                    // Since we don't have a view to re-use, we'll have to
                    // create one and stash the row objects in the tag of the
                    // view for later retrieval.
                    convertView = ((Activity)mContext).LayoutInflater.Inflate(Resource.Layout.custom_appt_pricing_code_entry_row, null);

                    convertView.Tag = holder;
                }
                else
                {
                    holder = convertView.Tag as CodeEntryViewHolder;
                }
                convertView.Background = mContext.GetDrawable(Resource.Drawable.background_row);
                holder.mRedeemablesDelegate = mRedeemableAppointmentDelegate;
                holder.SetContent(convertView, mUsePromoCode, mPromoCodeApplied, mIsPromoCodeValid, mPromoCodeMessage);
            }

            // For an identifier matched by none of the branches, the view passed in is returned
            // unchanged.
            return convertView;
        }

        /// <summary>
        /// The view lookups are repeated inside SetContent on each bind, so the fields always point
        /// at the view currently being filled.
        /// </summary>
        class SimpleViewHolder : Object
        {
            public ThemeTextView tvLeftDetail;
            public ThemeTextView tvMiddleDetail;
            public LinearLayout llMiddleView;
            public ThemeTextView tvRightDetail;
            public ThemeTextView tvNewRightDetail;
            public ImageView ivDetailIndicator;

            /// <summary>
            /// pSubDetail selects the smaller label style and mixed-case title. pOldData and
            /// pNewData switch to the old and new display only when both are non-blank.
            /// pShowDetailIndicator shows the indicator image.
            /// </summary>
            public void SetContent(Context pContext, View pView, DisplayDetail pItem, bool pSubDetail, string pOldData = "", string pNewData = "", bool pShowDetailIndicator = false)
            {
                tvLeftDetail = pView.FindViewById<ThemeTextView>(Resource.Id.pricing_row_left);
                tvMiddleDetail = pView.FindViewById<ThemeTextView>(Resource.Id.pricing_row_details);
                llMiddleView = pView.FindViewById<LinearLayout>(Resource.Id.pricing_row_middle_view_ll);
                tvRightDetail = pView.FindViewById<ThemeTextView>(Resource.Id.pricing_row_right);
                tvNewRightDetail = pView.FindViewById<ThemeTextView>(Resource.Id.pricing_row_details_new);
                ivDetailIndicator = pView.FindViewById<ImageView>(Resource.Id.pricing_row_detail_indicator);

                // Visibility is reset on every bind because a recycled view may still carry
                // another row's state.
                ivDetailIndicator.Visibility = ViewStates.Gone;
                if (pShowDetailIndicator)
                {
                    ivDetailIndicator.Visibility = ViewStates.Visible;
                }

                tvNewRightDetail.Visibility = ViewStates.Gone;
                tvNewRightDetail.Type = LabelType.SubtitleText;
                tvNewRightDetail.SetTextColor(BookItApp.Theme.BGSuccess);

                tvLeftDetail.Text = pItem.Title;

                if (pSubDetail)
                {
                    tvLeftDetail.Type = LabelType.Text;
                    // Capitalizes the first letter and lowercases the rest, so "TAX" becomes
                    // "Tax". Title must be at least one character long: an empty title makes
                    // Substring throw ArgumentOutOfRangeException, and a null title throws
                    // NullReferenceException.
                    tvLeftDetail.Text = $"{pItem.Title.Substring(0, 1).ToUpper() + pItem.Title.Substring(1).ToLower()}";
                }
                else
                {
                    tvLeftDetail.Type = LabelType.TitleText;
                    tvLeftDetail.Text = $"{pItem.Title.ToUpper()}";
                }
                // The message is shown in the pending color. A non-empty Error replaces the
                // message text and switches it to the error color.
                tvMiddleDetail.Text = pItem.Message;
                tvMiddleDetail.TextSize= 10;
                tvMiddleDetail.SetTextColor(BookItApp.Theme.BGPending);
                if (!string.IsNullOrEmpty(pItem.Error))
                {
                    tvMiddleDetail.SetTextColor(BookItApp.Theme.BGError);
                    tvMiddleDetail.Text = pItem.Error;
                }

                // Clears any button added to the middle container by an earlier bind of this
                // recycled view before deciding whether to add a new one.
                llMiddleView.Visibility = ViewStates.Gone;
                llMiddleView.RemoveAllViews();
                tvMiddleDetail.Visibility = ViewStates.Visible;
                // When a row has variable prices, the middle text is replaced by an inflated
                // button. Tapping it opens a "Pricing Details" alert listing each price.
                if (pItem.VariablePrices != null && pItem.VariablePrices.Count > 0)
                {
                    tvMiddleDetail.Visibility = ViewStates.Gone;
                    llMiddleView.Visibility = ViewStates.Visible;


                    var button = (ViewGroup)((Activity)pContext).LayoutInflater.Inflate(Resource.Layout.custom_appt_pricing_middle_detail, null);
                    button.FindViewById<ThemeTextView>(Resource.Id.pricing_middle_left).TextSize=10;
                    llMiddleView.AddView(button);

                    // The handler is attached to the newly inflated button, so each button gets
                    // exactly one handler. It captures pItem as it was at bind time.
                    button.Click += (s, e) =>
                    {
                        SpannableStringBuilder message = new SpannableStringBuilder();
                        // Each entry is the object name in the title font's style, a new line, the
                        // description, a new line, and then the amount. The amount uses the
                        // subtitle style and a fixed color, and a null PriceAmount is formatted as
                        // 0. Entries are separated by a blank line.
                        foreach (var x in pItem.VariablePrices)
                        {
                            var oName = new SpannableString(x.ObjectName);
                            oName.SetSpan(new Android.Text.Style.StyleSpan(BookItApp.Theme.TitleFont.Style), 0, oName.Length(), 0);
                            message.Append(oName);
                            message.Append(new SpannableString("\n"));
                            var oDescr = new SpannableString(x.PriceDescription);
                            message.Append(oDescr);
                            message.Append(new SpannableString("\n"));
                            var price = new SpannableString(StringFormatHelper.GetCurrency(x.PriceAmount ?? 0));
                            price.SetSpan(new Android.Text.Style.StyleSpan(BookItApp.Theme.SubtitleFont.Style), 0, price.Length(), 0);
                            price.SetSpan(new Android.Text.Style.ForegroundColorSpan(Color.ParseColor("#72bb53")), 0, price.Length(), 0);
                            message.Append(price);
                            message.Append(new SpannableString("\n\n"));
                        }

                        ((Activity)pContext).AlertV2("Pricing Details", message);
                    };
                }

                tvRightDetail.Text = pItem.RightDetail;
                tvRightDetail.Type = LabelType.TitleText;
                if (pSubDetail)
                {
                    tvRightDetail.Type = LabelType.Text;
                }

                // Both values must be non-blank for the old and new pair to appear. If either is
                // blank, the right text stays pItem.RightDetail and the new line stays hidden.
                if (!string.IsNullOrWhiteSpace(pOldData) && !string.IsNullOrWhiteSpace(pNewData))
                {
                    tvRightDetail.Text = AppLocalization.Labels.common_old + ": " + pOldData;
                    tvNewRightDetail.Text = AppLocalization.Labels.common_new + ": " + pNewData;
                    tvNewRightDetail.Visibility = ViewStates.Visible;
                }

                // A changed row without an old and new pair shows both its title and its amount in
                // the success color. With a pair, the title is set to black, and the emphasis
                // comes from the new-value line, which was colored success above.
                if (pItem.Changed)
                {
                    tvLeftDetail.SetTextColor(BookItApp.Theme.BGSuccess);
                    if (string.IsNullOrWhiteSpace(pOldData) && string.IsNullOrWhiteSpace(pNewData))
                    {
                        tvRightDetail.SetTextColor(BookItApp.Theme.BGSuccess);
                    }
                    else
                    {
                        tvLeftDetail.SetTextColor(Color.Black);
                    }
                }
                else
                {
                    // Unchanged rows reset the colors to black so that a recycled view does not
                    // keep a success color. The right text is reset only when it is not showing an
                    // old and new pair.
                    tvLeftDetail.SetTextColor(Color.Black);
                    if (string.IsNullOrWhiteSpace(pOldData) && string.IsNullOrWhiteSpace(pNewData))
                    {
                        tvRightDetail.SetTextColor(Color.Black);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the coupon row with one horizontal line per coupon, each holding a button and a
        /// points label, and an optional check icon when a discount is applied.
        /// </summary>
        class CouponViewHolder : Object
        {
            public ThemeTextView tvLeftDetail;
            public LinearLayout llCouponStack;
            /// <summary>
            /// DiscountIds already placed in the stack during the current bind. It is recreated on
            /// each SetContent, so removing duplicates works within a single bind only.
            /// </summary>
            private List<long> mAddedCoupons = new List<long>();
            public IRedeemableAppointmentDelegate mRedeemablesDelegate;

            

            public void SetContent(View pView, List<APPPricingDetails> pItem)
            {
                tvLeftDetail = pView.FindViewById<ThemeTextView>(Resource.Id.pricing_row_left);
                llCouponStack = pView.FindViewById<LinearLayout>(Resource.Id.pricing_coupon_stack_ll);

                tvLeftDetail.Type = LabelType.TitleText;

                if (llCouponStack.ChildCount > 0)
                {
                    llCouponStack.RemoveAllViews();
                }

                // Collects coupons from records that have a positive total or an applied discount
                // and that were not redeemed from a package (RedeemedPackageId == 0). The same
                // coupon can come from several records.
                var serviceDiscounts = pItem.Where(x => x.Total > 0 || x.AppliedDiscount != null).Where(x => x.RedeemedPackageId == 0).SelectMany(x => x.AvailableCoupons).ToList();

                mAddedCoupons = new List<long>();
                int couponCount = 0;
                ThemeHelper.ThemeSetting theme = BookItApp.Theme;
                foreach (var coupon in serviceDiscounts)
                {
                    // Each line is match_parent wide (-1) and wrap_content tall (-2), with a 5dp
                    // bottom margin.
                    LinearLayout ll = new LinearLayout(pView.Context);
                    var layoutParam = new LinearLayout.LayoutParams(-1, -2);
                    ll.Orientation = Orientation.Horizontal;
                    ll.LayoutParameters = layoutParam;
                    layoutParam.BottomMargin = (int)StaticHelper.ConvertDpToPixels(5, pView.Context);

                    // The button is 40dp tall with weight 1, and its 10dp end margin is set on the
                    // same LayoutParams object it already holds, so the margin still takes effect.
                    LoadingButton couponBtn = new LoadingButton(pView.Context);
                    var param = new LinearLayout.LayoutParams(-1, (int)StaticHelper.ConvertDpToPixels(40, pView.Context));
                    param.Weight = 1;
                    couponBtn.LayoutParameters = param;
                    param.MarginEnd = (int)StaticHelper.ConvertDpToPixels(10, pView.Context);
                    couponBtn.Text = coupon.DiscountCode;
                    couponBtn.SetTypeface(theme.SubtitleFont, TypefaceStyle.Normal);
                    couponBtn.SetTextColor(Color.Black);

                    // Rounded rectangle with a 20dp corner radius. Its stroke color is chosen
                    // below, depending on whether a discount is applied.
                    GradientDrawable gd = new GradientDrawable();
                    gd.SetShape(ShapeType.Rectangle);
                    gd.SetCornerRadius(StaticHelper.ConvertDpToPixels(20, pView.Context));

                    couponBtn.Background = null;

                    // The applied state is checked when the button is clicked, not at bind time.
                    // If any record has a discount applied, the click asks the delegate to
                    // unredeem coupons; otherwise it redeems this coupon. Nothing happens when no
                    // delegate is set.
                    couponBtn.Click += delegate
                    {
                        if (mRedeemablesDelegate != null)
                        {
                            if (pItem.Any(x => x.AppliedDiscount != null))
                            {
                                mRedeemablesDelegate.UnredeemCoupons(couponBtn);
                            }
                            else
                            {
                                mRedeemablesDelegate.RedeemCoupon(coupon, couponBtn);
                            }
                        }
                    };

                    TextView pointsText = new ThemeTextView(pView.Context);
                    pointsText.TextAlignment = TextAlignment.TextEnd;
                    pointsText.Text = $"-{coupon.PointsToRedeem} PTS";

                    // When any discount is applied, the line gets a success-colored stroke and a
                    // 20dp check icon placed before the button. Otherwise the stroke uses the
                    // theme's action color.
                    if (pItem.Any(x => x.AppliedDiscount != null))
                    {
                        gd.SetStroke(3, theme.BGSuccess);

                        var cLayoutParam = new LinearLayout.LayoutParams((int)StaticHelper.ConvertDpToPixels(20, pView.Context), (int)StaticHelper.ConvertDpToPixels(20, pView.Context));

                        ImageView couponCheck = new ImageView(pView.Context);
                        couponCheck.LayoutParameters = cLayoutParam;
                        cLayoutParam.Gravity = GravityFlags.CenterVertical;
                        couponCheck.SetColorFilter(theme.BGSuccess);
                        couponCheck.SetScaleType(ImageView.ScaleType.FitCenter);
                        couponCheck.SetImageDrawable(pView.Context.GetDrawable(Resource.Drawable.icon_check_dark));

                        ll.AddView(couponCheck);
                    }
                    else
                    {
                        gd.SetStroke(3, theme.ActionColor);
                    }
                    couponBtn.Background = gd;

                    ll.AddView(couponBtn);
                    ll.AddView(pointsText);

                    // Each DiscountId is shown at most once. With no discount applied, every
                    // coupon is listed. Once a discount is applied, only the coupon matching it is
                    // listed. For example, coupons A, B, A with none applied show A and B, and
                    // with B applied show only B.
                    if (!mAddedCoupons.Contains(coupon.DiscountId))
                    {
                        if (pItem.All(x => x.AppliedDiscount == null))
                        {
                            mAddedCoupons.Add(coupon.DiscountId);
                            couponCount++;
                            llCouponStack.AddView(ll);
                        }
                        else if (pItem.Any(x => x.AppliedDiscount != null && x.AppliedDiscount.DiscountId == coupon.DiscountId))
                        {
                            mAddedCoupons.Add(coupon.DiscountId);
                            couponCount++;
                            llCouponStack.AddView(ll);
                        }
                    }

                    // Runs inside the loop, so the title is set only when at least one coupon was
                    // found. The first applied discount decides the title: a promo code shows
                    // "PROMO" and hides the points label, and anything else shows the loyalty
                    // label and keeps the points visible.
                    if (pItem.Any(x => x.AppliedDiscount != null))
                    {
                        if (pItem.Where(x => x.AppliedDiscount != null).First().AppliedDiscount.IsPromoCode)
                        {
                            tvLeftDetail.Text = $"PROMO";
                            pointsText.Visibility = ViewStates.Gone;
                        }
                        else
                        {
                            tvLeftDetail.Text = $"{AppLocalization.Labels.menu_loyalty.ToUpper()}";
                            pointsText.Visibility = ViewStates.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows either a link that opens promo entry or the entry panel itself, and routes the
        /// panel's buttons to the delegate.
        /// </summary>
        class CodeEntryViewHolder : Object
        {
            public LinearLayout llPromoLink;
            public LinearLayout llPromoEntry;
            public EditText etCode;
            public LoadingButton btnApply;
            public ImageView btnClosePromo;
            public TextView tvMessage;
            public LoadingButton btnShowPromo;
            public IRedeemableAppointmentDelegate mRedeemablesDelegate;

            /// <summary>
            /// pShowEntry comes from the adapter's mUsePromoCode. pMessage is shown only in the
            /// entry panel.
            /// </summary>
            public void SetContent(View pView, bool pShowEntry, string pCodeApplied, bool pIsPromoValid, string pMessage="")
            {
                llPromoLink = pView.FindViewById<LinearLayout>(Resource.Id.pricing_ll_promocode_link);
                llPromoEntry = pView.FindViewById<LinearLayout>(Resource.Id.pricing_ll_promocode_enter);
                etCode = pView.FindViewById<EditText>(Resource.Id.pricing_et_promocode_value);
                btnApply = pView.FindViewById<LoadingButton>(Resource.Id.pricing_btn_promocode_apply);
                btnClosePromo = pView.FindViewById<ImageView>(Resource.Id.pricing_btn_promocode_close);
                tvMessage = pView.FindViewById<TextView>(Resource.Id.pricing_et_promocode_message);
                btnShowPromo = pView.FindViewById<LoadingButton>(Resource.Id.pricing_btn_promocode);
                btnApply.IsPrimary = true;
                btnShowPromo.IsTextLink = true;

                // Both panels are hidden first, then exactly one is shown, so a recycled view
                // never shows both.
                llPromoLink.Visibility = ViewStates.Gone;
                llPromoEntry.Visibility = ViewStates.Gone;
                if (!pShowEntry)
                {
                    llPromoLink.Visibility = ViewStates.Visible;
                }
                else
                {
                    llPromoEntry.Visibility = ViewStates.Visible;
                    // Every bind overwrites the edit text with the applied code.
                    etCode.Text = pCodeApplied;
                    tvMessage.Visibility = ViewStates.Gone;
                    // A non-blank message is shown in the success color when the code is valid and
                    // in the error color otherwise. A blank message hides the message line.
                    if (!string.IsNullOrWhiteSpace(pMessage))
                    {
                        tvMessage.Visibility = ViewStates.Visible;
                        tvMessage.Text = pMessage;
                        if (pIsPromoValid)
                        {
                            tvMessage.SetTextColor(BookItApp.Theme.BGSuccess);
                        }
                        else
                        {
                            tvMessage.SetTextColor(BookItApp.Theme.BGError);
                        }
                    }
                }

                // The HasOnClickListeners checks stop repeated binds of a recycled view from
                // stacking handlers. Handlers are attached only once a delegate is present, and
                // they read the holder's fields when clicked.
                if (mRedeemablesDelegate != null)
                {
                    if (!btnApply.HasOnClickListeners)
                    {
                        btnApply.Click += delegate
                        {
                            // Passes both the EditText and its current text to the delegate.
                            mRedeemablesDelegate.TryApplyPromoCode(etCode, etCode.Text);
                        };
                    }
                    if (!btnClosePromo.HasOnClickListeners)
                    {
                        btnClosePromo.Click += delegate
                        {
                            mRedeemablesDelegate.TogglePromoCode(false);
                        };
                    }
                    if (!btnShowPromo.HasOnClickListeners)
                    {
                        btnShowPromo.Click += delegate
                        {
                            mRedeemablesDelegate.TogglePromoCode(true);
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Reads change flags only from the first record's PreviousSettings and returns false when
        /// that is null. It needs a non-empty mItems.
        /// </summary>
        public bool HasAdminChanged(AppointmentChanges pChange)
        {
            return mItems.First().PreviousSettings != null && AppointmentChangeHelper.IsChanged(mItems.First().PreviousSettings.WhatChangedInt, pChange);
        }

        /// <summary>
        /// Flags an existing row as changed, and does nothing for an unknown key. The flag is lost
        /// when SetDetails next rebuilds the dictionary.
        /// </summary>
        public void MarkChangedDetail(string pKey)
        {
            if (mCellDetails.ContainsKey(pKey))
            {
                mCellDetails[pKey].Changed = true;
            }
        }

        /// <summary>
        /// One pricing row: left title, middle message or error, right amount (with an optional
        /// previous amount), and the cell kind that selects its layout and styling.
        /// </summary>
        public class DisplayDetail
        {
            public string Title { get; set; }
            public string Message { get; set; }
            public string Error { get; set; }
            public string OldRightDetail { get; set; }
            public string RightDetail { get; set; }
            public long CellIdentifier { get; set; }
            /// <summary>
            /// Special prices shown in the middle-detail popup. When null or empty, the plain
            /// message is shown instead.
            /// </summary>
            public List<BIPriceMaster> VariablePrices { get; set; }
            public bool Changed { get; set; }
        }


        /// <summary>
        /// Rebuilds every row from scratch, and the order of the Add calls below is the display
        /// order. Dictionary.Add throws ArgumentException on a duplicate key, so each fixed key is
        /// added at most once per call, and only charge keys are checked with ContainsKey.
        /// </summary>
        public void SetDetails()
        {
            mCellDetails = new Dictionary<string, DisplayDetail>();
            // If any record hides its price, the price, subtotal, tax, total and balance rows show
            // "TBD", and the mobile fee, discount, add-on and redeemed rows are left out.
            var pricesHidden = mItems.Any(r => r.HidePrice);
            // When the price has changed, the row uses the changed cell kind and shows the first
            // record's previous price as the old amount.
            var pricingChanged = HasAdminChanged(AppointmentChanges.Price);
            mCellDetails.Add("PRICE", new DisplayDetail
            {
                Title = AppLocalization.Labels.common_pricing_price,
                Message = "",
                Error = "",
                OldRightDetail = mItems.First().PreviousSettings != null ? StringFormatHelper.GetCurrency(mItems.First().PreviousSettings.Price) : "",
                RightDetail = pricesHidden ? "TBD" : StringFormatHelper.GetCurrency(mTotalPrice),
                CellIdentifier = pricingChanged ? mChangedDetailCellIdentifier : mDetailCellIdentifier,
                Changed = pricingChanged,
                VariablePrices = mItems.Where(r => r.SpecialPrice != null).Select(r => r.SpecialPrice).ToList()
            });

            // A deposit row needs a positive total deposit, and either visible prices or no record
            // requiring full payment. For example, a deposit of 10 with hidden prices and one
            // record requiring full payment adds no row.
            if (mTotalDeposit > 0 && (!pricesHidden || (mTotalDeposit > 0 && !mItems.Any(r => r.IsFullPaymentRequired))))
            {
                mCellDetails.Add("DEPOSIT", new DisplayDetail
                {
                    Title = AppLocalization.Labels.common_pricing_deposit,
                    Message = "",
                    Error = "",
                    RightDetail = StringFormatHelper.GetCurrency(mTotalDeposit),
                    CellIdentifier = mDetailCellIdentifier,
                    Changed = false
                });
            }

            //Check users
            if (mUser.HasLoyalty)
            {
                // The points message starts as "no discounts". Later steps may overwrite it with
                // "eligible", "discount applied" or "no discount applied", and the last one that
                // runs wins.
                mCellDetails.Add("PTS", new DisplayDetail
                {
                    Title = AppLocalization.Labels.common_pricing_points,
                    Message = AppLocalization.Messages.common_pricing_noDiscounts,
                    Error = "",
                    RightDetail = mUser.LoyaltyPoints.ToString(),
                    CellIdentifier = mDetailCellIdentifier,
                    Changed = false
                });
            }

            // The loyalty coupon row is added only when promo entry is off. It then needs either
            // usable coupons, a positive total and nothing redeemed, or an applied discount that
            // is not a promo code.
            if (!mUsePromoCode)
            {
                if (
                    (mItems.Any(x => x.AvailableCoupons.Count > 0 && !x.DisableDiscount) && mItems.Any(x => x.Total > 0) && mTotalRedeemedAmount == 0)
                    || mItems.Any(x => x.AppliedDiscount != null && !x.AppliedDiscount.IsPromoCode))
                {
                    mCellDetails.Add("CODE", new DisplayDetail
                    {
                        Title = "",
                        Message = "",
                        Error = "",
                        RightDetail = "",
                        CellIdentifier = mLoyaltyCouponCellIdentifier,
                        Changed = false
                    });

                    if (mCellDetails.ContainsKey("PTS"))
                    {
                        mCellDetails["PTS"].Message = AppLocalization.Messages.common_pricing_youAreEligibleForDiscounts;
                    }
                }
            }


            // The payment row appears only when company payment is enabled. Its error is set when
            // payment is required and no method has been selected yet.
            if (BookItApp.CurrentCompany.IsPaymentEnabled)
            {
                mCellDetails.Add("CARD", new DisplayDetail
                {
                    Title = AppLocalization.Labels.common_pricing_payment,
                    Message = "",
                    Error = mPaymentIsRequired && mSelectedPaymentMethod == null ? AppLocalization.Messages.pay_paymentMethodRequired : "",
                    RightDetail = "",
                    CellIdentifier = mPaymentCellIdentifier,
                    Changed = false
                });
                // Fills in the method's text and clears the error using the same type rules as
                // SelectPaymentMethod.
                if (mSelectedPaymentMethod != null)
                {
                    if (mSelectedPaymentMethod.Type == (long)TelleLio.Models.Enums.PaymentTypeEnum.Stripe)
                        mCellDetails["CARD"].Message = $"{mSelectedPaymentMethod.Brand} •••• {mSelectedPaymentMethod.Last4}";
                    else if (mSelectedPaymentMethod.Type == (long) TelleLio.Models.Enums.PaymentTypeEnum.PayPal)
                        mCellDetails["CARD"].Message = AppLocalization.Labels.pay_paypalCheckout;
                    mCellDetails["CARD"].Error = "";
                }
            }


            if (mSelectedPaymentMethod != null)
            {
                SelectPaymentMethod(mSelectedPaymentMethod);
            }

            // The promo row needs a delegate, a status of 0 and no redeemed amount. Its other
            // fields stay null because only CodeEntryViewHolder reads this row.
            if (mRedeemableAppointmentDelegate != null && mStatus == 0 && mTotalRedeemedAmount == 0)
            {
                mCellDetails.Add("PROMO", new DisplayDetail
                {
                    CellIdentifier = mPromoCodeCellIdentifier
                });
            }
            // The mobile fee, add-on, redeemed and charge rows use the sub-detail kind, so they
            // appear indented under the price.
            if (!pricesHidden && mTotalAddedMobilePrice > 0)
            {
                mCellDetails.Add("MOBILE", new DisplayDetail
                {
                    Title = AppLocalization.Labels.common_pricing_mobileFee,
                    Message = "",
                    Error = "",
                    RightDetail = StringFormatHelper.GetCurrency(mTotalAddedMobilePrice),
                    CellIdentifier = mSubDetailCellIdentifier,
                    Changed = false
                });
            }

            if (!pricesHidden)
            {
                // Only the first record's applied discount is checked, but the amount shown is the
                // discount summed across all records, with a minus sign. The points row message
                // then names the discount code.
                if (mItems.First().AppliedDiscount != null && mTotalDiscount > 0)
                {
                    mCellDetails.Add("DISCOUNT", new DisplayDetail
                    {
                        Title = AppLocalization.Labels.common_pricing_discount,
                        Message = "",
                        Error = "",
                        RightDetail = "-" + StringFormatHelper.GetCurrency(mTotalDiscount),
                        CellIdentifier = mSubDetailCellIdentifier,
                        Changed = false
                    });

                    if (mCellDetails.ContainsKey("PTS"))
                    {
                        mCellDetails["PTS"].Message = string.Format(AppLocalization.Messages.appt_discountApplied, mItems.First().AppliedDiscount.DiscountCode);
                    }
                }
                else if (mStatus > 0)
                {
                    if (mCellDetails.ContainsKey("PTS"))
                    {
                        mCellDetails["PTS"].Message = AppLocalization.Messages.appt_noDiscountApplied;
                    }
                }
            }

            if (!pricesHidden && mTotalAddOns > 0)
            {
                mCellDetails.Add("ADDON", new DisplayDetail
                {
                    Title = AppLocalization.Labels.common_pricing_addOn,
                    Message = "",
                    Error = "",
                    RightDetail = StringFormatHelper.GetCurrency(mTotalAddOns),
                    CellIdentifier = mSubDetailCellIdentifier,
                    Changed = false
                });
            }

            // The redeemed amount is shown as a negative line, like the discount.
            if (!pricesHidden && mTotalRedeemedAmount > 0)
            {
                mCellDetails.Add("REDEEMED", new DisplayDetail
                {
                    Title = AppLocalization.Labels.package_redeemed,
                    Message = "",
                    Error = "",
                    RightDetail = "-" + StringFormatHelper.GetCurrency(mTotalRedeemedAmount),
                    CellIdentifier = mSubDetailCellIdentifier,
                    Changed = false
                });
            }


            // The subtotal and tax rows are always present, showing "TBD" when prices are hidden.
            mCellDetails.Add("SUBTOTAL", new DisplayDetail
            {
                Title = AppLocalization.Labels.common_pricing_subtotal,
                Message = "",
                Error = "",
                RightDetail = pricesHidden ? "TBD" : StringFormatHelper.GetCurrency(mTotalSubTotal),
                CellIdentifier = mSubDetailCellIdentifier,
                Changed = false
            });
            mCellDetails.Add("TAX", new DisplayDetail
            {
                Title = AppLocalization.Labels.common_pricing_tax,
                Message = "",
                Error = "",
                RightDetail = pricesHidden ? "TBD" : StringFormatHelper.GetCurrency(mTotalTaxes),
                CellIdentifier = mSubDetailCellIdentifier,
                Changed = false
            });

            // Each charge key is built from ChargeId. If two charges share an id, only the first
            // is listed. Charges are listed only when they are marked for the receipt and have a
            // positive amount. They still show real amounts when prices are hidden.
            foreach(var x in mItems.Where(r => r.AdditionalCharges != null).SelectMany(r => r.AdditionalCharges))
            {
                if(x.DefaultDisplayOnReceipt.GetValueOrDefault() && x.ChargeAmount > 0)
                {
                    var key = "CHARGE_" + x.ChargeId.ToString();
                    if (!mCellDetails.ContainsKey(key))
                    mCellDetails.Add(key, new DisplayDetail
                    {
                        Title = x.ChargeDisplayName,
                        RightDetail = StringFormatHelper.GetCurrency(x.ChargeAmount),
                        CellIdentifier = mSubDetailCellIdentifier,
                        Changed = false
                    });
                }
            }



            // The total row is always present. The tip, paid and balance rows follow it because
            // they are added later.
            mCellDetails.Add("TOTAL", new DisplayDetail
            {
                Title = AppLocalization.Labels.common_pricing_total,
                Message = "",
                Error = "",
                RightDetail = pricesHidden ? "TBD" : StringFormatHelper.GetCurrency(mTotal),
                CellIdentifier = mDetailCellIdentifier,
                Changed = false
            });

            if (mTotalTip > 0)
            {
                mCellDetails.Add("TIP", new DisplayDetail
                {
                    Title = AppLocalization.Labels.common_tip,
                    Message = "",
                    Error = "",
                    RightDetail = StringFormatHelper.GetCurrency(mTotalTip),
                    CellIdentifier = mDetailCellIdentifier,
                    Changed = false
                });
            }

            // The paid amount is shown as a negative line, shown to be taken off before the
            // balance.
            if (mTotalPaid > 0)
            {
                mCellDetails.Add("PAID", new DisplayDetail
                {
                    Title = AppLocalization.Labels.common_pricing_paid,
                    Message = "",
                    Error = "",
                    RightDetail = "-" + StringFormatHelper.GetCurrency(mTotalPaid),
                    CellIdentifier = mDetailCellIdentifier,
                    Changed = false
                });
            }

            // The balance row is left out when any record hides its balance, even if prices are
            // visible.
            if (!mItems.Any(r => r.HideBalance))
            {
                mCellDetails.Add("BALANCE", new DisplayDetail
                {
                    Title = AppLocalization.Labels.common_pricing_balance,
                    Message = "",
                    Error = "",
                    RightDetail = pricesHidden ? "TBD" : StringFormatHelper.GetCurrency(mTotalBalance),
                    CellIdentifier = mDetailCellIdentifier,
                    Changed = false
                });
            }
        }
    }
}
