/*
 * A push notification or message with a title and body, an optional publish time, a linked post,
 * an action and landing page, and optional discount, service and calendar targets. Recipients are
 * chosen by services, loyalty levels, inactivity level, explicit user ids or SendToAll. Creation,
 * processing and draft state are recorded as well. BIPushReturn wraps one push and a history list
 * as a service result.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIPush : BaseModel
	{
		/// <summary>
		/// Post and Recipients are created here. ByServices, ByLoyaltyLevel and UserId are not, and
		/// stay null until assigned, so readers must check them.
		/// </summary>
		public BIPush() : base()
		{
			Post = new BIPost();
			Recipients = new List<BIUser>();
		}

		public long PushId { get; set; }
		public string Title { get; set; }
		public string Body { get; set; }
		public DateTime? PublishOn { get; set; }
		public BIPost Post { get; set; }
		public long ActionButton { get; set; }
		public long? DiscountId { get; set; }
		public bool IsPush { get; set; }
		public long LandingPage { get; set; }
		public long? ServiceId { get; set; }
		public DateTime? CalendarOpenDate { get; set; }
		public List<long> ByServices { get; set; }
		public List<long> ByLoyaltyLevel { get; set; }
		public long? ByInactivityLevel { get; set; }
      
		/// <summary>
		/// A list of user ids despite the singular name. SendToAll is a separate flag.
		/// </summary>
		public List<long> UserId { get; set; }
		public bool SendToAll { get; set; }
		public List<BIUser> Recipients { get; set; }

		public DateTime CreatedOn { get; set; }
		public BIUser CreatedBy { get; set; }

		public bool IsProcessed { get; set; }
		public DateTime? ProcessedOn { get; set; }
		public bool IsDraft { get; set; }
	}

	public class BIPushReturn : GenericSvcReturn<BIPushReturn>
	{
		public BIPush Push { get; set; }
		public List<BIPush> History { get; set; }

		/// <summary>
		/// Push starts as an empty BIPush and History as an empty list, so neither is null on a new
		/// result.
		/// </summary>
		public BIPushReturn() : base() 
		{
			Push = new BIPush();
			History = new List<BIPush>();
		}

		public new static BIPushReturn FromCoreReturn(CoreReturn pRet, string pLang)
		{
			return GenericSvcReturn<BIPushReturn>.FromCoreReturn<BIPushReturn>(pRet, pLang);
		}
	}
}
