namespace PrideVia.Solneren;

/// <summary>
/// Coarse condition of the Solneren device.
/// </summary>
public enum DeviceCondition
{
    /// <summary>The device could not be read, or no connection is currently open.</summary>
    Error,

    /// <summary>The device is reachable but cannot accept work.</summary>
    Attention,

    /// <summary>Work is in progress.</summary>
    Busy,

    /// <summary>The device is ready to accept a new command.</summary>
    Ready
}
