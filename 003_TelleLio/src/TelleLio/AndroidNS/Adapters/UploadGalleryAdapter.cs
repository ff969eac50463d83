/*
 * Feeds a thumbnail grid from one of two lists. It uses the media files when that list is not null
 * and otherwise uses the upload drafts. Count and GetView follow the same rule when choosing the
 * source. Images are handed to the Universal Image Loader by URL. Videos first show a placeholder
 * icon, and their thumbnail is then built on a new thread by StaticHelper.AddVideoThumbAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.domain;
using SharedCore.Domain;

namespace TelleLio.AndroidNS.Adapters
{
	public class UploadGalleryAdapter : BaseAdapter
	{
		LayoutInflater inflater;
		HomeActivity context;
		private List<MediaFile> medias = new List<MediaFile>();

		List<BIUploadDraft> drafts = new List<BIUploadDraft>();

		public UploadGalleryAdapter(List<MediaFile> files, List<BIUploadDraft> drfts, HomeActivity context)
		{
			medias = files;
			drafts = drfts;
			this.context = context;
			inflater = LayoutInflater.From(this.context);
		}
		public override Java.Lang.Object GetItem(int position)
		{
			// Returns the position itself rather than a media object. GetView reads the data
			// directly by position.
			return position;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = inflater.Inflate(Resource.Layout.gallery_thumbnail, parent, false);
			}

			// A new holder is made on every call and is not stored on the view. It only groups the
			// two view lookups.
			var holder = new ViewHolder();
			holder.imageView = convertView.FindViewById<ImageView>(Resource.Id.image_view_thumb);

			holder.textView = convertView.FindViewById<TextView>(Resource.Id.text_view_thumb);

			// Type and URL come from the same list, chosen by the same null test as Count, so the
			// position is always in range of the list being shown.
			int type = medias != null ? medias[position].MediaType : drafts[position].MediaType;

			string fileUrl = medias != null ? medias[position].Url : drafts[position].FileUrl;
			// The cell keeps the file it shows, so a video thumbnail that finishes after the cell
			// is rebound to another item is not written into it.
			holder.imageView.Tag = fileUrl;

			if (type == (int)SharedCore.Enums.ResourceType.Image)
			{

				Com.Nostra13.Universalimageloader.Core.ImageLoader.Instance.DisplayImage(fileUrl,
					holder.imageView, StaticHelper.GetDisplayImageOptions());

				holder.textView.Text = "";
			}
			else
			{
				// The video icon stays in place until the background thumbnail job replaces it.
				holder.imageView.SetImageDrawable(ContextCompat.GetDrawable(context, Resource.Drawable.ic_video)); ;
				holder.textView.Text = "";
				(new Thread(() => { StaticHelper.AddVideoThumbAsync(holder.imageView, holder.textView, fileUrl, context); })).Start();
			}

			return convertView;

		}

		public override int Count
		{
			get
			{
				if (medias == null)
				{
					return drafts.Count;
				}

				return medias.Count;
			}
		}

		class ViewHolder
		{
			public ImageView imageView;
			public TextView textView;
		}
	}
}
