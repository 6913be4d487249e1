/*
 * COM-exposed MyPOS interface with a fixed GUID; each call returns success as a bool and hands
 * back text through out parameters.
 */
using System.Runtime.InteropServices;

namespace Bravanor.TPAs.MyPos
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("E3F3F515-6630-48F5-B8D3-51A41F9177E4")]
    public interface IMyPOS
    {
        bool Connect(int port, out string error);
        bool GetStatus(out string status);
        bool Purchase(int amount, out string receipt, out string error);
    }
}
