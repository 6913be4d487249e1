using System.Runtime.InteropServices;

namespace PrideVia
{
    /// <summary>
    /// What the back office lets the operator do (the COM caller passes it by reference); each flag enables the main
    /// window's operation of that name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BackofficePermissions
    {
        [MarshalAs(UnmanagedType.Bool)] public bool Deposit;
        [MarshalAs(UnmanagedType.Bool)] public bool Dispense;
        [MarshalAs(UnmanagedType.Bool)] public bool Exchange;
        [MarshalAs(UnmanagedType.Bool)] public bool Replenish;
        [MarshalAs(UnmanagedType.Bool)] public bool Collect;
        [MarshalAs(UnmanagedType.Bool)] public bool LockUnits;
        [MarshalAs(UnmanagedType.Bool)] public bool Maintenance;
        [MarshalAs(UnmanagedType.Bool)] public bool Settings;

        public static BackofficePermissions AllowAll => new BackofficePermissions
        {
            Deposit = true, Dispense = true, Exchange = true, Replenish = true, Collect = true, LockUnits = true, Maintenance = true, Settings = true,
        };
    }

    /// <summary>The outcome of an unattended cash operation: the device's result (or a negative error) and the cents moved.</summary>
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential)]
    public struct CashOperationResult
    {
        public int Result;
        public int Deposited;
        public int Dispensed;

        public static CashOperationResult Failure(int result) => new CashOperationResult { Result = result };
    }
}
