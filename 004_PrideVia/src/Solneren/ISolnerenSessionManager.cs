namespace PrideVia.Solneren;

/// <summary>
/// Owns the live <see cref="SolnerenClient"/> connection and reports device
/// status, inventory and errors.
/// </summary>
public interface ISolnerenSessionManager
{
    /// <summary>Whether a device connection is currently open.</summary>
    bool IsConnected { get; }

    /// <summary>The last device status, or null before the first poll.</summary>
    StatusModel? CurrentStatus { get; }

    /// <summary>The last fully read inventory, or null before the first poll.</summary>
    InventoryModel? CurrentInventory { get; }

    /// <summary>The Solneren client.</summary>
    SolnerenClient Client { get; }

    /// <summary>Raised when a new status is reported.</summary>
    event EventHandler<StatusModel>? StatusUpdated;

    /// <summary>Raised when a new inventory is reported.</summary>
    event EventHandler<InventoryModel>? InventoryUpdated;

    /// <summary>Raised with the new value when the connection state flips.</summary>
    event EventHandler<bool>? ConnectionStateChanged;

    /// <summary>Raised when an error occurs.</summary>
    event EventHandler<ErrorModel>? ErrorOccurred;

    /// <summary>
    /// Opens the device connection if it is not already open.
    /// Returns whether a connection is open afterwards.
    /// </summary>
    Task<bool> EnsureConnectedAsync();

    /// <summary>
    /// Returns once at least one inventory was read, or after the timeout.
    /// Returns whether an inventory is known by then.
    /// </summary>
    Task<bool> WaitForInventoryAsync(TimeSpan timeout);

    /// <summary>Stops polling and closes the connection.</summary>
    Task DisconnectAsync();

    /// <summary>
    /// Stops polling, waits for any in-flight device command to finish, then
    /// closes the connection.
    /// </summary>
    Task ShutdownAsync(TimeSpan graceTimeout);
}
