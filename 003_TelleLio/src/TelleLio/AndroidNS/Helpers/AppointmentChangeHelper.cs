using System.Numerics;
using TelleLio.Models.Enums;

namespace TelleLio.AndroidNS.Helpers
{
	/// <summary>
	/// Reads the AppointmentChanges flags that an edited appointment carries in WhatChangedInt.
	/// </summary>
	public static class AppointmentChangeHelper
	{
		public static bool IsChanged(long pWhatChanged, AppointmentChanges pChange)
		{
			return (pWhatChanged & (long)pChange) != 0;
		}

		/// How many fields changed: the number of flags set.
		public static int CountChanges(long pWhatChanged)
		{
			return BitOperations.PopCount((ulong)pWhatChanged);
		}
	}
}
