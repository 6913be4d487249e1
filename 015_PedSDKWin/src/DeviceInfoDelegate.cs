 
/*
 * Signature for a callback with no parameters that returns device information as a string.
 */
namespace PedSDK_Win
{
	public delegate string DeviceInfoDelegate();
}
