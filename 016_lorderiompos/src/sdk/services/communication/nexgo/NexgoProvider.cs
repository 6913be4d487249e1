/*
 * Loopback communication provider with no device I/O: it hands each written message to
 * NexgoServices and reads back the replies queued there. Each read should follow a write, since
 * read waits until a reply exists.
 */
using lorderio.mpos.framework.modifiers.helpers;
using lorderio.mpos.framework.services.communication.nexgo;
using lorderio.mpos.framework.services.communication.ped;
using System.Threading.Tasks;

namespace lorderio.mpos.sdk.services.communication.nexgo
{

    partial class NexgoProvider : Nexgo, PedCommunicationProvider
    {
        public NexgoServices nexgoServices = new NexgoServices();

        public async Task<byte[]> read(uint length)
        {
            // The length is ignored. With no await in the method, the call spins on the caller's
            // thread until a message is queued.
            return nexgoServices.getMessages();
        }

        public static string FromHexString(string hexString)
        {
            // Two hex characters per byte, decoded as UTF-16 little-endian: "4100" gives bytes 41
            // 00 and the string "A". An odd trailing character is dropped, and non-hex input
            // throws FormatException.
            var bytes = new byte[hexString.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = System.Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return System.Text.Encoding.Unicode.GetString(bytes);
        }

        public async Task<int> write(byte[] data)
        {
            var jsonText = StringHelper.toString(data);
            // The first byte is the message type and the remaining bytes become the message text;
            // empty data throws IndexOutOfRangeException here.
            var messageType = data[0];
            var messageData = new byte[data.Length];
            ByteHelper.copy(data, 1, messageData, 0, data.Length - 1);

            var message = StringHelper.toString(messageData);
            nexgoServices.processMessage(messageType, message);
            return 1;
        }
    }
}
