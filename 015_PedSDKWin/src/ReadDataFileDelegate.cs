 
/*
 * Signature for reading a named data file, returning its content as a string.
 */
namespace PedSDK_Win
{
	public delegate string ReadDataFileDelegate(string fileName);
}
