/*
 * Named ASCII control characters as char constants for comparing single protocol bytes; the list
 * is not sorted by code, since DLE 0x10 follows NAK 0x15.
 */
namespace Bravanor.TPAs
{
    public static class ASCIIConstants
    {
        public const char NUL = '\x00';
        public const char SOH = '\x01';
        public const char STX = '\x02';
        public const char ETX = '\x03';
        public const char EOT = '\x04';
        public const char ENQ = '\x05';
        public const char ACK = '\x06';
        public const char LF = '\x0A';
        public const char NAK = '\x15';
        public const char DLE = '\x10';
    }
}
