namespace Bravanor.TPAs.Commons
{
    /// <summary>
    /// The native bridge libraries the drivers load through Bravanor.Commons.Bridge.
    /// </summary>
    public static class BridgeDLLNames
    {
        public const string MyPos = "ZSmyPOSBridge.dll";
    }
}
