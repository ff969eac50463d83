/*
 * Holds saved login records and renders each as a two-line text row: the company name, then the
 * user name with a count badge. UpdateUnread writes new counts into an item in place, and the rows
 * show them the next time GetView runs.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace TelleLio.AndroidNS
{
	/// A saved login shown in the account switcher.
	public class AccountItem
	{
		public long CompanyId { get; set; }
		public string CompanyName { get; set; }
		public long UserId { get; set; }
		public string Username { get; set; }
		public string ClearPassword { get; set; }
		public byte[] Photo { get; set; }
		public int LoginMethod { get; set; }
		public bool IsCurrent { get; set; }
		public long OpenAppointments { get; set; }
		public long UnreadChats { get; set; }
	}

	/// <summary>
	/// The saved accounts: the business and user of each, the current one marked, with its open
	/// appointments and unread chats.
	/// </summary>
	public class AccountListAdapter : BaseAdapter<AccountItem>
	{
		readonly Activity mContext;
		/// <summary>
		/// Public, and the same list object the caller passed when one was given, so changes made
		/// through either reference are seen by both.
		/// </summary>
		public List<AccountItem> mItems;

		public AccountListAdapter(Activity pContext, List<AccountItem> pItems)
		{
			mContext = pContext;
			mItems = pItems ?? new List<AccountItem>();
		}

		/// <summary>
		/// pIndex must lie inside the list; an index out of range throws from the List indexer.
		/// </summary>
		public void UpdateUnread(int pIndex, long pOpenAppointments, long pUnreadChats)
		{
			mItems[pIndex].OpenAppointments = pOpenAppointments;
			mItems[pIndex].UnreadChats = pUnreadChats;
		}

		public override AccountItem this[int position] => mItems[position];
		public override int Count => mItems.Count;
		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = mItems[position];
			var tv = convertView as TextView ?? new TextView(mContext);
			// The badge adds open appointments and unread chats, so 2 and 3 show " (5)" after the
			// user name, and a sum of 0 or less shows no badge; the current account is prefixed
			// with "* ".
			long badge = item.OpenAppointments + item.UnreadChats;
			tv.Text = (item.IsCurrent ? "* " : "") + item.CompanyName + "\n" + item.Username + (badge > 0 ? $" ({badge})" : "");
			return tv;
		}
	}
}
