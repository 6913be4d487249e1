/*
 * Signature for writing string data to a named file; its bool result is marshalled as a one-byte
 * value.
 */
using System.Runtime.InteropServices;
 
namespace PedSDK_Win
{
	[return: MarshalAs(UnmanagedType.U1)]
	public delegate bool WriteDataFileDelegate(string fileName, string data);
}
