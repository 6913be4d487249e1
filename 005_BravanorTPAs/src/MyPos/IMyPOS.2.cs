/*
 * COM-visible interface, exposed through IUnknown under a fixed GUID. It connects to a terminal on
 * a port, reads its status, and runs a purchase that returns receipt text.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Bravanor.TPAs.MyPos;
#region myPOS COM Wrapper Classes

[GuidAttribute("E3F3F515-6630-48F5-B8D3-51A41F9177E4")]
[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
[ComVisible(true)]
public interface IMyPOS
{
    bool Connect(int port, out string error);
    bool GetStatus(out string status);
    bool Purchase(int amount, out string receipt, out string error);
}
#endregion
