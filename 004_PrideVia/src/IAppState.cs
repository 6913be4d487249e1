using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PrideVia.BackOffice;

namespace PrideVia;

public interface IAppState
{
    string RomVersion { get; set; }
    string RBWModel { get; set; }
    string RCWModel { get; set; }
}

/// <summary>
/// Calls through an IUnknown-based COM interface go by vtable slot in declaration order. Methods
/// must not be reordered or removed, and new ones belong at the end. The GUID is the identity
/// clients bind to.
/// </summary>
[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("6E667E0E-5794-4D1A-ABC3-A39BAD3D0656")]
public interface ILibrary
{
    /// <summary>
    /// Results reach COM callers as 32-bit integers.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    int Initialize([MarshalAs(UnmanagedType.LPWStr)] string BaseURL, [MarshalAs(UnmanagedType.I4)] int ShowBackground, [MarshalAs(UnmanagedType.LPWStr)] string LanguageCode);

    [return: MarshalAs(UnmanagedType.I4)]
    int Backoffice();

    [return: MarshalAs(UnmanagedType.I4)]
    int Collect();

    [return: MarshalAs(UnmanagedType.I4)]
    int Shutdown();

    [return: MarshalAs(UnmanagedType.I4)]
    int Dispense([MarshalAs(UnmanagedType.I4)] int amountCents);

    /// <summary>
    /// The in modifier passes the struct by reference, so the caller supplies a pointer to it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    int BackofficeWithPermissions(in BackofficePermissions permissions);

    CashOperationResult Payment([MarshalAs(UnmanagedType.I4)] int amountCents);

    CashOperationResult CashIn([MarshalAs(UnmanagedType.I4)] int amountCents);

    CashOperationResult CashOut([MarshalAs(UnmanagedType.I4)] int amountCents);

    [return: MarshalAs(UnmanagedType.I4)]
    int CancelCashOperation();

    /// <summary>
    /// Sets the employee recorded with every following cash operation.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    int SetEmployee([MarshalAs(UnmanagedType.LPWStr)] string EmployeeId, [MarshalAs(UnmanagedType.LPWStr)] string EmployeeName);

    /// <summary>
    /// Records a transaction audit entry in the local store, queued for upload.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    int RecordTransaction(
        [MarshalAs(UnmanagedType.LPWStr)] string operation,
        [MarshalAs(UnmanagedType.LPWStr)] string resultCode,
        [MarshalAs(UnmanagedType.LPWStr)] string resultText,
        [MarshalAs(UnmanagedType.Bool)] bool success,
        [MarshalAs(UnmanagedType.I4)] int depositedCents,
        [MarshalAs(UnmanagedType.I4)] int dispensedCents,
        [MarshalAs(UnmanagedType.I4)] int collectedCents,
        [MarshalAs(UnmanagedType.LPWStr)] string denominationsJson);

    /// <summary>
    /// Collects the given amount from the machine.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    int CollectAmount([MarshalAs(UnmanagedType.I4)] int amountCents);

    /// <summary>
    /// Details of the most recent CollectAmount.
    /// </summary>
    [return: MarshalAs(UnmanagedType.BStr)]
    string LastCollectDetail();

    /// <summary>
    /// Hand-over step of the most recent collect.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    int HandOverCollect();

    /// <summary>
    /// CollectAmount with destination and empty-safes options. The out parameters carry the
    /// stored and held amounts.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    int CollectAmountWithOptions(
        [MarshalAs(UnmanagedType.I4)] int amountCents,
        [MarshalAs(UnmanagedType.I4)] int destination,
        [MarshalAs(UnmanagedType.I4)] int emptySafes,
        [MarshalAs(UnmanagedType.I4)] out int storedCents,
        [MarshalAs(UnmanagedType.I4)] out int heldCents);
}
