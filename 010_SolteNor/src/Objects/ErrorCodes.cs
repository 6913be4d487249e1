/*
 * Defines negative numeric codes for two error conditions.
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
