namespace Bravanor.TPAs;

/// <summary>
/// This class is the ASCII control character constants mapping.
/// </summary>
public static class ASCIIConstants
{
    public const char NUL = (char)0x00; // Null
    public const char SOH = (char)0x01; // Start of Heading
    public const char STX = (char)0x02; // Start of Text
    public const char ETX = (char)0x03; // End of Text
    public const char EOT = (char)0x04; // End of eXmit
    public const char ENQ = (char)0x05; // Enquiry
    public const char ACK = (char)0x06; // Acknowledge
    public const char LF = (char)0x0A; // Line Feed
    public const char NAK = (char)0x15; // Negative Acknowledge
    public const char DLE = (char)0x10; // Data Link Escape
}
