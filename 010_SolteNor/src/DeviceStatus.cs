/*
 * Shared static state for the drawer and the till counts. WaitForDrawerState polls the open and
 * weighing fields until they match a requested pair. These fields are assigned elsewhere; this
 * class only reads them.
 */
using System.Threading;
using SolteNor.Helpers;

namespace SolteNor
{
	internal static class DeviceStatus
	{
		/// <summary>
		/// volatile, so each poll in WaitForDrawerState reads the current value rather than a
		/// cached one.
		/// </summary>
		internal static volatile int IsOpen;
		internal static int IsWeighing;
		internal static int IsConnected;
		internal static int SecondsOpen;
		internal static int TillValueInPence;
		internal static int DiscrepancyValueInPence;
		
		internal static string CurrentState = "";
		internal static int[] TillCounts = new int[15];
		internal static int[] CupWeights = new int[15];
		internal static double[] FactoredWeights = new double[15];
		internal static int[] GramWeights = new int[15];
		internal static int DataInterfaceType = 0;

		internal enum OpenStates
		{
			Closed = 0,
			Open = 1
		}
		internal enum WeighingState
		{
			Weighing = 0,
			NotWeighing = 1
		}

		/// <summary>
		/// Returns 1 once both fields match the arguments, or 0 after 50 failed checks. The checks
		/// are spaced by a short sleep.
		/// </summary>
		internal static int WaitForDrawerState(int open, int weighing)
		{
			// Fifty checks 100 ms apart allow about 5 seconds, plus logging time, before 0 is
			// returned.
			int attempts_max = 50;
			int tmp_state = 0;

			for (int i = 0; i < attempts_max; i++)
			{
				Logging.Write("WaitForDrawerState attempt " + i + " of " + attempts_max);

				// The arguments are plain ints, which the enums above map to; for example,
				// OpenStates.Open is 1 and WeighingState.NotWeighing is 1.
				if (IsOpen == open && IsWeighing == weighing) {
					i = 99;
                    tmp_state = 1;
                    Logging.Write("Drawer State reached");
					break;
				}
				Thread.Sleep(100);
			}
            Logging.Write("Waitfordrawerstate returning " + tmp_state);
            return tmp_state;
		}
	}
}
