using System.Runtime.InteropServices;

namespace ZalvoTo
{
    /// <summary>
    /// Callback that receives a customer id when the POS is linked to a restaurant
    /// </summary>
    /// <param name="customerId"></param>
    public delegate void LinkedRestaurant([MarshalAs(UnmanagedType.LPWStr)] string customerId);
    /// <summary>
    /// Callback that relays inner logs
    /// </summary>
    /// <param name="logMessage"></param>
    public delegate void LogEvent([MarshalAs(UnmanagedType.LPWStr)] string logMessage);
    /// <summary>
    /// Callback that receives Firebase reservations
    /// </summary>
    /// <param name="payload"></param>
    public delegate void ReceivedReservation([MarshalAs(UnmanagedType.LPWStr)] string payload);

    /// <summary>
    /// Interface to define public COM visible methods
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DF6D0EB8-124D-4347-A5A9-BA1CAB6997D1")]
    public interface IZalvoTo
    {
        // Entry point, the caller must bind callback handlers to its own methods
        void Initialize([MarshalAs(UnmanagedType.FunctionPtr)] LogEvent logEvent);
        // Wait for the restaurant link
        void RestaurantLink([MarshalAs(UnmanagedType.LPWStr)] string instanceId, [MarshalAs(UnmanagedType.FunctionPtr)] LinkedRestaurant linkedRestaurant);
        // Stops waiting for the restaurant link
        void CancelRestaurantLink();
        // Establish a streaming connection to receive reservations for the specified restaurant
        void ListenForReservations([MarshalAs(UnmanagedType.LPWStr)] string instanceId, [MarshalAs(UnmanagedType.FunctionPtr)] ReceivedReservation receivedReservation);
        // Terminates all restaurant connections
        void Unsubsribe();
    }
}
