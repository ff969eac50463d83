/*
 * Supplies the service tiles for an Android list and binds each one to a tile layout. Items arrive
 * in one of two ways. SetData filters the given services by location, orders them by Sequence and
 * marks the current user's favorites. GetByLocationAndCategory loads the company's services and
 * filters them by category (or by favorites) and then by location. GetView rebuilds every tile
 * from its APPService, covering disabled state, price, the variable-price link, the favorite
 * heart, the photo and the expandable description. Favorite and expanded state are kept on the
 * APPService objects themselves, so a recycled row shows the right state when it is bound again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using BookItCore.AppLocalization;
using SharedCore;
using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helpers;
using IList = System.Collections.IList;

namespace TelleLio.AndroidNS.Adapters
{
	public class ServiceAdapter : BaseAdapter<APPService>
	{
		/// <summary>
		/// Backs Count, the indexer, GetItemId and GetView. Both loaders replace the whole list
		/// rather than changing it in place.
		/// </summary>
		private List<APPService> mItems = new List<APPService>();
		private Context mContext;
		private long mSelectedLocationId;
		const int mMaxShowDescLength = 128;
		/// <summary>
		/// Ids of services to show dimmed and not clickable. Null or empty means every tile is
		/// enabled.
		/// </summary>
		private List<long> mDisableServiceIds;

		public ServiceAdapter(Context pContext, List<APPService> pItems, long pLocationId = 0, List<long> pDisableServiceIds = null)
		{
			mContext = pContext;
			// Replaces the shared BookItApp.Auth before any loading starts. SetData and
			// GetByLocationAndCategory read the current UserId and CompanyId from it.
			BookItApp.Auth = new LocalAuth(mContext.PackageName);
			if (pItems == null)
			{
				mItems = new List<APPService>();
			}
			else
			{
				// SetData is async void, so the constructor returns before mItems is assigned.
				// Until the first await completes, the adapter shows an empty list.
				SetData(pItems, pLocationId);
			}
			mDisableServiceIds = pDisableServiceIds;
		}

		public async void SetData(List<APPService> pItems, long pLocationId = 0)
		{

			var filteredByLocation = pItems;

			// A location id of 0 or less means no location filter. For example, 5 keeps only the
			// services that have a Locations entry with LocationId 5.
			if (pLocationId > 0)
			{
				filteredByLocation =
					pItems.Where(x => x.Locations.Any(l => l.LocationId == pLocationId ))
						.ToList();
			}

			try
			{
				// Loads the current user with children so that FavoriteServices can be matched
				// against each service.
				var user = await ( await APPUserService.NewService() ).GetWithChildren( BookItApp.Auth.UserId, true );

				// Sorts by Sequence in ascending order and writes IsFavorite onto the passed-in
				// APPService objects, so anyone holding the same instances sees the flag.
				this.mItems =
					filteredByLocation.OrderBy(x => x.Sequence)
						.Select(c =>
						{
							c.IsFavorite = user.FavoriteServices.Any( x => x.ServiceId == c.ServiceId );
							return c;
							}
						).ToList();

			} catch ( Exception ) {
				// If loading the user fails in any way, the list is still shown in Sequence order,
				// and each item's IsFavorite keeps whatever value it already had.
				this.mItems =
					filteredByLocation.OrderBy(x => x.Sequence).ToList();
			}
			( (Activity)mContext ).RunOnUiThread( NotifyDataSetChanged );
		}

		/// <summary>
		/// Fetches all services of the current company with their children. The result is assigned
		/// to mItems on the UI thread, and only after both awaits and all filtering have finished.
		/// </summary>
		public async Task GetByLocationAndCategory(long pLocationId, long pCategoryId)
		{
			var svc = await APPServiceService.NewService();

			List<APPService > result;

			var user = await ( await APPUserService.NewService() ).GetWithChildren( BookItApp.Auth.UserId, true );

			result = await svc.GetAllWithChildren(x => x.CompanyId == BookItApp.Auth.CompanyId, true);

			var items = new List<APPService>();
			// Category id 0 acts as a favorites view. It keeps the services whose ServiceId is in
			// the user's FavoriteServices and marks every one of them as a favorite. Any other id
			// keeps that category and computes IsFavorite for each service.
			if (pCategoryId == 0 )
			{
				items = result.Where( x => user.FavoriteServices.Any( s => x.ServiceId == s.ServiceId  ))
					.Select(c =>
					{
						c.IsFavorite = true;
						return c;
					}
				).ToList();
			} else {
				items = result.Where(x => x.ServiceCategoryId == pCategoryId)
					.Select(c =>
					{
						c.IsFavorite = user.FavoriteServices.Any(x => x.ServiceId == c.ServiceId);
						return c;
					}
				).ToList();
			}

			// The location filter runs after the category filter and uses the same rule as
			// SetData, where 0 means all locations.
			if (pLocationId > 0)
			{
				items = items.Where(x => x.Locations.Any(l => l.LocationId == pLocationId )  ).ToList();
			}




			( (Activity)mContext ).RunOnUiThread(() => {this.mItems  = items; });
		}



		public override APPService this[int position] => mItems[ position ];

		public override int Count => mItems.Count;

		public override long GetItemId( int position ) {
			// The item id is the ServiceId, not the position.
			return mItems[ position ].ServiceId;
		}

		public APPService GetService( int position ) {
			return mItems[ position ];
		}

		/// <summary>
		/// convertView may be a recycled tile that still shows another service, so every property
		/// that varies by item is set again on each call.
		/// </summary>
		public override View GetView( int position, View convertView, ViewGroup parent ) {
			if ( convertView == null ) {
				convertView = ( (LayoutInflater)mContext.GetSystemService( Context.LayoutInflaterService ) )
					.Inflate( Resource.Layout.listitem_mc__service_tile, null );
			}

			convertView.FindViewById<ViewGroup>( Resource.Id.root ).SetCustomFont( mContext );

			var item = mItems[ position ];

			// Resets opacity and enabled state first, because a recycled view may have been
			// disabled for another service.
			convertView.Alpha = 1.0f;
			convertView.Enabled = true;

			// For example, a service with ServiceId 7 is drawn at 40% opacity and disabled when 7
			// is in the list.
			if (mDisableServiceIds != null && mDisableServiceIds.Count > 0 &&  mDisableServiceIds.Contains(item.ServiceId) ) {
				convertView.Alpha = .4f;
				convertView.Enabled = false;
			}

			var txtSvcTitle = convertView.FindViewById<ThemeTextView>( Resource.Id.txtSvcTitle );
			txtSvcTitle.Type = LabelType.SubtitleText;
			txtSvcTitle.SetTextColor( Color.Black );

			var tvServiceShortDesc = convertView.FindViewById<TextView>(Resource.Id.tvServiceShortDesc);
			var tvServiceDesc      = convertView.FindViewById<TextView>(Resource.Id.tvServiceDesc);
			var tvDuration         = convertView.FindViewById<TextView>(Resource.Id.txtSvcDuration);
			var tvPrice            = convertView.FindViewById<TextView>(Resource.Id.txtSvcPrice);

			var ivServicePhoto = convertView.FindViewById<ImageView>(Resource.Id.ivServicePhoto);
			var ivFavorite     = convertView.FindViewById<ImageView>(Resource.Id.imgFavorite);

			var btnReadMoreServiceDesc    = convertView.FindViewById<Button>( Resource.Id.btnReadMoreServiceDesc    );
			var btnShowVariablePriceLinks = convertView.FindViewById<Button>( Resource.Id.btnShowVariablePriceLinks );

			txtSvcTitle.Text = item.Name;
			tvServiceShortDesc.Text = item.ShortDescription;
			tvServiceShortDesc.Clickable = false;
			tvServiceDesc.Text = "";

			if ( item.HidePrice ) {
				tvPrice.Visibility = ViewStates.Gone;
			}
			else {
				tvPrice.Visibility = ViewStates.Visible;
				tvPrice.Text       = item.Price.GetCurrency();
			}

			// The variable-price button starts hidden on every bind and is shown only when
			// HasSpecialPrice is set. Its click opens the variable-pricing page for this ServiceId
			// in WebViewerActivity.
			btnShowVariablePriceLinks.Visibility = ViewStates.Gone;
			btnShowVariablePriceLinks.TextSize = 10f;
			btnShowVariablePriceLinks.SetTypeface(BookItApp.Theme.SubtitleFont, TypefaceStyle.Normal );

			if ( item.HasSpecialPrice ) {
				btnShowVariablePriceLinks.Visibility = ViewStates.Visible;
				var listener = new LocalOnClickListener
				{
					HandleOnClick = () => WebViewerActivity.OpenActivity( mContext,
						SharedConfig.BookingEndpoint + $"Book/VariablePricing?pType={(int)VariablePriceType.Services}&pId={item.ServiceId}" )
				};
				btnShowVariablePriceLinks.SetOnClickListener( listener );

			}


			tvDuration.Text = item.LengthMins.GetTimeLength();


			ivFavorite.Clickable = true;
			ivFavorite.Enabled = true;
			Color col = Color.ParseColor("#FF4182");
			// Mutate gives this drawable its own state, so the pink tint does not spread to other
			// uses of the same drawable resource.
			Drawable outlineHeart = ContextCompat.GetDrawable(mContext, Resource.Drawable.ic_favorites).Mutate();
			outlineHeart.SetColorFilter(new PorterDuffColorFilter(col, PorterDuff.Mode.SrcIn));

			Drawable filledHeart = ContextCompat.GetDrawable(mContext, Resource.Drawable.ic_favorite_filled).Mutate();
			filledHeart.SetColorFilter(new PorterDuffColorFilter(col, PorterDuff.Mode.SrcIn));

			ivFavorite.SetImageDrawable(outlineHeart);

			// A click flips IsFavorite on the item, passes the new value to MarkFavorite and swaps
			// the heart at once, without waiting for the save.
			var clickListener = new LocalOnClickListener
			{
				HandleOnClick = () => {
					item.IsFavorite = !item.IsFavorite;
					MarkFavorite(item);
					if ( item.IsFavorite ) {
						ivFavorite.SetImageDrawable( filledHeart );
					}
					else {
						ivFavorite.SetImageDrawable( outlineHeart );
					}
				}
			};

			ivFavorite.SetOnClickListener( clickListener );

			if ( item.IsFavorite ) {
				ivFavorite.SetImageDrawable( filledHeart );
			}
			else {
				ivFavorite.SetImageDrawable( outlineHeart );
			}

			if ( item.PhotoData != null ) {
				ivServicePhoto.Visibility = ViewStates.Visible;
				ivServicePhoto.ClipToOutline = true;
				// Tags the view with the ServiceId and clears the old image before decoding the
				// bytes on a new thread. The bitmap is set only if the tag still matches, so a row
				// rebound to another service keeps its own photo.
				var photoTag = new Java.Lang.Long( item.ServiceId );
				ivServicePhoto.Tag = photoTag;
				ivServicePhoto.SetImageDrawable( null );
				( new Thread( () => {
					// DecodeByteArray returns null for bytes it cannot decode. The null check then
					// leaves the image empty.
					var imageBitmap = BitmapFactory.DecodeByteArray( item.PhotoData, 0, item.PhotoData.Length );

					( (Activity)mContext ).RunOnUiThread( () => {
						if ( imageBitmap != null && photoTag.Equals( ivServicePhoto.Tag ) ) {
							ivServicePhoto.SetImageBitmap( imageBitmap );
						}
					} );
				} ) ).Start();
			}
			else {
				ivServicePhoto.Visibility = ViewStates.Gone;
			}
			// The read-more button appears only when Description has non-blank text. The expanded
			// or collapsed state comes from item.IsDescriptionExpanded, so it survives recycling.
			btnReadMoreServiceDesc.Visibility = ViewStates.Gone;
			if(!string.IsNullOrWhiteSpace(item.Description) )
			{
				btnReadMoreServiceDesc.Visibility = ViewStates.Visible;
				if ( item.IsDescriptionExpanded )
				{
					tvServiceShortDesc.Text = item.ShortDescription;
					tvServiceDesc.Text = item.Description;
					btnReadMoreServiceDesc.Text = Labels.common_readLess;
					var iconCollapse = ContextCompat.GetDrawable( mContext, Resource.Drawable.abc_ic_arrow_drop_right_black_24dp);
					iconCollapse.SetColorFilter( new PorterDuffColorFilter(new Color(ContextCompat.GetColor(mContext, Resource.Color.colorPrimary)), PorterDuff.Mode.SrcIn) );
					iconCollapse.SetBounds(0, 0, iconCollapse.IntrinsicWidth, iconCollapse.IntrinsicHeight);
					btnReadMoreServiceDesc.SetCompoundDrawables(iconCollapse, null, null, null );
				}
				else
				{
					tvServiceShortDesc.Text = item.ShortDescription;
					tvServiceDesc.Text = "";
					btnReadMoreServiceDesc.Text = Labels.common_readMore;
					var iconExpand = ContextCompat.GetDrawable( mContext, Resource.Drawable.abc_ic_arrow_drop_right_black_24dp );
					iconExpand.SetColorFilter( new PorterDuffColorFilter( new Color( ContextCompat.GetColor( mContext, Resource.Color.colorPrimary ) ), PorterDuff.Mode.SrcIn ) );
					iconExpand.SetBounds( 0, 0, iconExpand.IntrinsicWidth, iconExpand.IntrinsicHeight );
					btnReadMoreServiceDesc.SetCompoundDrawables( iconExpand, null, null, null );
				}
			} else {
				// With no description, only the short description shows and the full-description
				// view stays empty.
				btnReadMoreServiceDesc.Visibility = ViewStates.Gone;
				tvServiceShortDesc.Text = item.ShortDescription;
				tvServiceDesc.Visibility = ViewStates.Visible;
			}
			btnReadMoreServiceDesc.TextSize = 10f;
			// A click flips IsDescriptionExpanded on the item and updates the views in place, in
			// the same way as the two bind branches above, without redrawing the list.
			var btnReadMoreClickListener = new LocalOnClickListener
			{
				HandleOnClick = ()  => {
					item.IsDescriptionExpanded = !item.IsDescriptionExpanded;
					btnReadMoreServiceDesc.Visibility = ViewStates.Visible;
					if ( item.IsDescriptionExpanded ) {
						tvServiceShortDesc.Text = item.ShortDescription;
						tvServiceDesc.Text = item.Description;
						btnReadMoreServiceDesc.Text = Labels.common_readLess;
						var iconCollapse = ContextCompat.GetDrawable( mContext, Resource.Drawable.abc_ic_arrow_drop_right_black_24dp);
						iconCollapse.SetColorFilter( new PorterDuffColorFilter(new Color(ContextCompat.GetColor(mContext, Resource.Color.colorPrimary)), PorterDuff.Mode.SrcIn) );
						iconCollapse.SetBounds(0, 0, iconCollapse.IntrinsicWidth, iconCollapse.IntrinsicHeight);
						btnReadMoreServiceDesc.SetCompoundDrawables(iconCollapse, null, null, null );
					} else {
						tvServiceShortDesc.Text = item.ShortDescription;
						tvServiceDesc.Text = "";
						btnReadMoreServiceDesc.Text = Labels.common_readMore;
						var iconExpand = ContextCompat.GetDrawable( mContext, Resource.Drawable.abc_ic_arrow_drop_right_black_24dp );
						iconExpand.SetColorFilter( new PorterDuffColorFilter( new Color( ContextCompat.GetColor( mContext, Resource.Color.colorPrimary ) ), PorterDuff.Mode.SrcIn ) );
						iconExpand.SetBounds( 0, 0, iconExpand.IntrinsicWidth, iconExpand.IntrinsicHeight );
						btnReadMoreServiceDesc.SetCompoundDrawables( iconExpand, null, null, null );
					}

				}
			};
			btnReadMoreServiceDesc.SetOnClickListener( btnReadMoreClickListener );

			return convertView;
		}

		/// <summary>
		/// Runs on the thread pool. It saves the item's current IsFavorite through
		/// DataHelper.FavoriteService, then shows an added or removed toast with the service name
		/// on the UI thread.
		/// </summary>
		public void MarkFavorite( APPService pItem )
		{
			ThreadPool.QueueUserWorkItem( async state => {
				await DataHelper.FavoriteService( BookItApp.Auth, pItem.ServiceId, pItem.IsFavorite );
				( (Activity)mContext ).RunOnUiThread( () => {
					if ( pItem.IsFavorite ) {
						( (Activity)this.mContext ).ToastMessage(
							String.Format( Messages.svc_addedToFavorites, pItem.Name ),
							ToastMessageStatus.Success );
					}
					else {
						( (Activity)this.mContext ).ToastMessage(
							String.Format( Messages.svc_removeFromFavorites, pItem.Name ),
							ToastMessageStatus.Success );
					}
				} );
			} );
		}
	}
}
