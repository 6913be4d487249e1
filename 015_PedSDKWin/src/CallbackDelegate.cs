 
/*
 * Signature for a callback that takes an integer type and event text and returns a string.
 */
namespace PedSDK_Win
{
	public delegate string CallbackDelegate(int type, string eventInfo);
}
