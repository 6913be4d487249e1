/*
 * Fixes two error conditions to the negative integer values -1 and -2.
 */
namespace SolteNor.Objects
{
	internal static class ErrorCodes
	{
		internal enum Error
		{
			NotConnected = -1,
			ProcessRequestNAK = -2
		}
	}
}
