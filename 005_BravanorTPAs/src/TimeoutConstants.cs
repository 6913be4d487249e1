/*
 * Shared timeout values; ACK_TIMEOUT and DEFAULT_TIMEOUT are separate constants with equal values,
 * so each can change independently.
 */
namespace Bravanor.TPAs
{
    public static class TimeoutConstants
    {
        public const int ACK_TIMEOUT = 5000;
        public const int DEFAULT_TIMEOUT = 5000;
        public const int STATUS_TIMEOUT = 15000;
        public const int PERIOD_TIMEOUT = 60000;
        public const int PAYMENT_TIMEOUT = 300000;
        public const int SUPERVISOR_TIMEOUT = 10000;
    }
}
