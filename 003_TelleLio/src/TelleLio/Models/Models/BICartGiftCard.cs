/*
 * Ties a gift card code and type to a cart by CartId, with the amount to redeem from it.
 */
using System;

namespace TelleLio.Models.Models
{
	public class BICartGiftCard : BaseModel
	{
		public BICartGiftCard()
		{
		}

		public Int64 CartId { get; set; }

		public String GiftCardCode { get; set; }

		public Int64 GiftCardTypeId { get; set; }
		
		public String GiftCardType { get; set; }
		
		public decimal AmountToRedeem { get; set; }
		
	}
}
