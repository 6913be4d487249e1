/*
 * Looks up the COM port name of an attached FTDI USB device through the FTD2XX_NET library. It
 * returns an empty string when no device is listed or when an exception occurs.
 */
using FTD2XX_NET;
using System;

namespace SolteNor
{
	internal static class FTDIlib
	{
		/// <summary>
		/// A single FTDI handle is shared by every call and is opened and closed for each device in
		/// the loop.
		/// </summary>
		private static FTDI FTDIDevice = new FTDI();

		public static string find_device()
		{
			string comport = "";

			try
			{
				uint device_count = 0;

				if (FTDIDevice.GetNumberOfDevices(ref device_count) == FTDI.FT_STATUS.FT_OK && device_count != 0)
				{
					FTDI.FT_DEVICE_INFO_NODE[] device_list = new FTDI.FT_DEVICE_INFO_NODE[device_count];
					FTDIDevice.GetDeviceList(device_list);

					for (uint i = 0; i < device_count; i++)
					{
						// Every listed device is opened and closed in turn, so with several
						// devices the result is the port of the last one that opened.
						if (FTDIDevice.OpenByDescription(device_list[i].Description) == FTDI.FT_STATUS.FT_OK)
						{
							FTDIDevice.GetCOMPort(out comport);
						}

						FTDIDevice.Close();
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}

			return comport;
		}
	}
}
