using System.Runtime.InteropServices;

namespace CylaZa;
/// <summary>
/// Interface to build COM object from this code LIB
/// </summary>
[ComVisible(true)]
[Guid("B93D8E6D-1AE3-45CF-A3AD-612B2C6221EA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IPromotion
{
    /// <summary>
    /// Calculate the transaction using the promotions.
    /// </summary>
    /// <param name="transaction">The transaction to be calculated.</param>
    /// <param name="promotions">The promotions to be applied to the transaction.</param>
    /// <returns>The calculated transaction.</returns>
    [return: MarshalAs(UnmanagedType.LPWStr)]
    string Calc([MarshalAs(UnmanagedType.LPWStr)] string transaction, [MarshalAs(UnmanagedType.LPWStr)] string promotions);

    /// <summary>
    /// Gets the promotion types.
    /// </summary>
    /// <returns>The promotion types.</returns>
    [return: MarshalAs(UnmanagedType.LPWStr)]
    string GetTypes();
}
