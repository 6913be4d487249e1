/*
 * Declares the COM contract that unmanaged callers use to drive the drawer wrapper. Arguments and
 * returns are marshalled as 32-bit integers or wide strings, and callbacks are passed as function
 * pointers.
 */
using System.Runtime.InteropServices;
using SolteNor;

namespace Library
{
    /// <summary>
    /// For an IUnknown-based interface, member order fixes the vtable slots that native callers
    /// use, so reordering or inserting members breaks existing clients. The GUID is the interface
    /// identity that COM looks up.
    /// </summary>
    [Guid("5C1560CB-CFD6-4A98-970C-B282228EEAD8")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILibrary
    {
        [return: MarshalAs(UnmanagedType.I4)]
        int Initialize([MarshalAs(UnmanagedType.FunctionPtr)] MessageHandler logHandler, [MarshalAs(UnmanagedType.FunctionPtr)] MessageHandler messageHandler);

        [return: MarshalAs(UnmanagedType.I4)]
        int Connect();

        [return: MarshalAs(UnmanagedType.I4)]
        int Disconnect();

        [return: MarshalAs(UnmanagedType.I4)]
        int Reset([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr);

        [return: MarshalAs(UnmanagedType.I4)]
        int HardReset([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr);

        [return: MarshalAs(UnmanagedType.I4)]
        int Sale([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr, [MarshalAs(UnmanagedType.LPWStr)] string Amount, [MarshalAs(UnmanagedType.LPWStr)] string Change);

        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetTillCount();

        [return: MarshalAs(UnmanagedType.I4)]
        int TopUp([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr);

        [return: MarshalAs(UnmanagedType.I4)]
        int PickUp([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr);

        [return: MarshalAs(UnmanagedType.I4)]
        int Calibrate([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr);

        [return: MarshalAs(UnmanagedType.I4)]
        int ConfirmKey([MarshalAs(UnmanagedType.I4)] int KeyNumber);

        [return: MarshalAs(UnmanagedType.I4)]
        int Finalize();
    }

    /// <summary>
    /// Marshalled as a function pointer that takes a wide string. Library invokes it both for log
    /// lines and for raw drawer data.
    /// </summary>
    public delegate void MessageHandler([MarshalAs(UnmanagedType.LPWStr)] string message);
}
