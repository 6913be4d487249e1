using System.Runtime.InteropServices;

namespace Bravanor.Commons;

/// <summary>
/// Loads a native bridge library and asks its CreateLib export for the COM object it wraps. The bridges are
/// Windows DLLs: elsewhere the load fails and CreateLib answers false.
/// </summary>
public class Bridge : IDisposable
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int CreateLibFunction(out IntPtr pUnknown);

    private IntPtr _library;

    public Bridge(string dll)
    {
        NativeLibrary.TryLoad(dll, typeof(Bridge).Assembly, null, out _library);
    }

    public bool CreateLib(out IntPtr pUnknown)
    {
        pUnknown = IntPtr.Zero;
        if (_library == IntPtr.Zero || !NativeLibrary.TryGetExport(_library, "CreateLib", out var export))
            return false;
        return Marshal.GetDelegateForFunctionPointer<CreateLibFunction>(export)(out pUnknown) == 0 && pUnknown != IntPtr.Zero;
    }

    public void Dispose()
    {
        if (_library != IntPtr.Zero)
            NativeLibrary.Free(_library);
        _library = IntPtr.Zero;
    }
}
