/*
 * Exposes a COM-callable interface for building a payment reference. The class formats the amount
 * as text and passes it, with entity, sub-entity and transaction id, to ifmb.Ifmb.GetPaymentRef.
 */
using System;
using System.Runtime.InteropServices;

namespace SybeNex
{
    [Guid("DCECD325-683F-4036-81CE-5C7984CE6397")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPaymentReference
    {
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetPaymentReference([MarshalAs(UnmanagedType.LPWStr)] string entity, [MarshalAs(UnmanagedType.LPWStr)] string subEntity, [MarshalAs(UnmanagedType.I4)] int transactionId, [MarshalAs(UnmanagedType.R8)] double value);
    }

    public class SybeNex : IPaymentReference
    {
        public string GetPaymentReference(string entity, string subEntity, int transactionId, double value)
        {
            // The amount is rounded to two decimals and any dot becomes a comma, so 12.5 becomes
            // "12,50".
            return ifmb.Ifmb.GetPaymentRef(entity, subEntity, transactionId, String.Format("{0:0.00}", value).Replace(".", ","));
        }
    }
}
