/*
 * Process-wide static fields for device and till details. They start with placeholders such as
 * "n/a" or 0 until other code assigns them, and the class has no behaviour of its own.
 */
using System;

namespace SolteNor
{
	internal static class DeviceConfiguration
	{
		internal static DateTime LastSystemUpdate;
		internal static DateTime SystemDatetime;
		internal static int TillNumber = 0;
		internal static string TillName = "n/a";
		internal static string FirmwareVersion = "n/a";
		internal static string STCfile = "n/a";
		internal static string MACaddress = "";
		internal static string IPaddress = "";
		internal static string SubnetMask = "";
		internal static string Gateway = "";
		internal static int NetworkAdapterEnabled = 0;
		internal static int DISEnabled = 0;
		internal static string Currency = "";
		internal static int DrawerOpenings = 0;
		internal static int PhysicalCompartments = 0;
		internal static int ActiveCompartments = 0;
		internal static int ActiveCoinCompartments = 0;
		internal static int ActiveNoteCompartments = 0;
		internal static string Language = "";
		internal static int DefaultTCPIpPort = 8086;
		/// <summary>
		/// Both arrays have 15 slots, the same count as the default max_denominations and the
		/// per-slot arrays in DeviceStatus.
		/// </summary>
		internal static string[] Denom_Shortnames = new string[15];
		internal static int[] Denom_PenceValues = new int[15];

		/// <summary>
		/// The enum members carry explicit numbers, so casts to and from int keep them; for
		/// example, (int)Currencies.EUR is 2.
		/// </summary>
		public enum Currencies
		{
			GBP = 1,
			EUR = 2,
			USD = 3
		}
		public enum Languages
		{
			ENG = 1,
			FRA = 2,
			GER = 3,
			SPA = 4,
			COD = 9
		}
	}
}
