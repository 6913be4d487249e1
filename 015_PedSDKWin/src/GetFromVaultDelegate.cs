 
/*
 * Signature for a lookup that takes a vault key and returns a string value.
 */
namespace PedSDK_Win
{
	public delegate string GetFromVaultDelegate(string key);
}
