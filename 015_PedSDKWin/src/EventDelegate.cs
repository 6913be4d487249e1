 
/*
 * Signature for an event notification that carries an integer type and event text and returns
 * nothing.
 */
namespace PedSDK_Win
{
	public delegate void EventDelegate(int type, string eventInfo);
}
