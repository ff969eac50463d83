/*
 * A piece of equipment with a name, an optional serial number, an optional quantity and a
 * DisplayLabel for showing it.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIEquipment
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public int? Qty { get; set; }
		public string SerialNum { get; set; }
		/// <summary>
		/// Name, then " " and SerialNum if one is set, then " (x N)" only when Qty is above 1. A
		/// null Qty counts as 1. For example, Bike, A1, 3 gives "Bike A1 (x 3)".
		/// </summary>
		public string DisplayLabel
		{
			get
			{

				string val = Name;
				if (!string.IsNullOrEmpty(SerialNum))
					val += " " + SerialNum;

				if (Qty.GetValueOrDefault(1) > 1)
					val += string.Format(" (x {0})", Qty);

				return val;
			}
		}
		public string InterfaceCode { get; set; }

		public BIEquipment() { }
	}
}
