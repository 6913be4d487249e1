 
/*
 * Signature for storing a string value under a vault key, with no result.
 */
namespace PedSDK_Win
{
	public delegate void SetToVaultDelegate(string key, string value);
}
