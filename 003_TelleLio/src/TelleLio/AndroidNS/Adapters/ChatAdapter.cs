using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.fragments;
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS
{
	/// <summary>
	/// The messages of one appointment's or consultation's chat, oldest first. A message still on
	/// its way to the hub is shown as sending until the hub echoes it back.
	/// </summary>
	public class ChatAdapter : BaseAdapter<BIChat>
	{
		readonly Activity mContext;
		readonly ChatFragment mFragment;
		readonly long? mAppointmentId, mConsultId;
		readonly HashSet<Guid> mSending = new HashSet<Guid>();
		public List<BIChat> mChatHolder;

		public ChatAdapter(Activity pContext, ChatFragment pFragment, ListView pListView, List<BIChat> pHistory, long? pAppointmentId, long? pConsultId)
		{
			mContext = pContext;
			mFragment = pFragment;
			mChatHolder = pHistory.OrderBy(x => x.SentOn).ToList();
			mAppointmentId = pAppointmentId;
			mConsultId = pConsultId;
			// A tap on a photo message shows the photo full screen.
			pListView.ItemClick += (s, e) =>
			{
				var chat = mChatHolder[e.Position];
				if (chat.HasBinaryContent && !string.IsNullOrEmpty(chat.BinaryContent))
				{
					PreviewPhotoActivity.OpenActivity(mContext, Convert.FromBase64String(chat.BinaryContent));
				}
			};
		}

		/// Appends a message and scrolls to it; pIsSending marks it as not yet confirmed.
		public void AddNewMessage(ListView pListView, BIChat pChat, bool pIsSending)
		{
			mChatHolder.Add(pChat);
			if (pIsSending)
			{
				mSending.Add(pChat.MessageGuid);
			}
			NotifyDataSetChanged();
			pListView?.SetSelection(mChatHolder.Count - 1);
		}

		public void SetSentMessageStatus(Guid pMessageGuid)
		{
			mSending.Remove(pMessageGuid);
		}

		public override BIChat this[int position] => mChatHolder[position];
		public override int Count => mChatHolder.Count;
		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var chat = mChatHolder[position];
			var tv = convertView as TextView ?? new TextView(mContext);
			bool mine = chat.SentById == BookItApp.Auth.UserId;
			string sender = mine ? "" : (chat.SentBy != null ? $"{chat.SentBy.FirstName} {chat.SentBy.LastName}: " : "");
			string body = chat.HasBinaryContent && string.IsNullOrEmpty(chat.Message) ? "[photo]" : chat.Message;
			tv.Text = $"{sender}{body}\n{chat.SentOn.ToLocalTime():g}" + (mSending.Contains(chat.MessageGuid) ? " ..." : "");
			tv.Gravity = mine ? GravityFlags.End : GravityFlags.Start;
			return tv;
		}
	}
}
