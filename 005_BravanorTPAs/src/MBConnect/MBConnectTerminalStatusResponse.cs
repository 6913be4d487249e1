namespace Bravanor.TPAs.MBConnect
{
    /// <summary>
    /// The terminal's answer to terminalStatus; a reply at all means the terminal is reachable.
    /// </summary>
    public class MBConnectTerminalStatusResponse : MBConnectMessageResponse
    {
    }
}
