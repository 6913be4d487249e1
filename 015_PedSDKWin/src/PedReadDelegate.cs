/*
 * Signature for a read that takes a requested length and returns a byte array.
 */
namespace PedSDK_Win
{
	public delegate byte[] PedReadDelegate(uint length);
}
