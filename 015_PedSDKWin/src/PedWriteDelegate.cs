/*
 * Signature for a write that takes a byte array and returns an integer result.
 */
namespace PedSDK_Win
{
	public delegate int PedWriteDelegate(byte[] data);
}
