/*
 * In-process responder for the Nexgo loopback. A type 1 configuration request is parsed and echoed
 * back as a configuration response, then framed and queued until getMessages takes it. The queue
 * is static, so all instances share it, and a reply can be read through any of them.
 */
using lorderio.mpos.framework.modifiers;
using lorderio.mpos.framework.modifiers.helpers;
using lorderio.mpos.framework.payments.wrapper.services;
using lorderio.mpos.framework.payments.wrapper.services.model;
using System.Collections.Concurrent;

namespace lorderio.mpos.sdk.services.communication.nexgo
{
    public class NexgoServices
    {
        private static ConcurrentQueue<byte[]> queue = new ConcurrentQueue<byte[]>();

        public void processMessage(int type, string message)
        {
            // Only type 1 is handled. Other types queue nothing, so a later getMessages call keeps
            // waiting.
            switch (type)
            {
                case 1:
                    ConfigurationNexGoRequest requestConfig = JsonBuilder<ConfigurationNexGoRequest>.FromJson(message);

                    string output = JsonBuilder<ConfigurationNexGoResponse>.ToJson(new ConfigurationNexGoResponse()
                    {
                        arrayExample = requestConfig.arrayExample,
                        textExample = requestConfig.textExample,
                        boolExample = requestConfig.boolExample,
                        codeExample = requestConfig.codeExample
                    }
                    );

                    // Replies are queued with type 0.
                    enqueueMessage(output, 0);
                    break;
            }
        }

        private void enqueueMessage(string message, int type)
        {
            byte[] result = NumericHelper.toBCD(type);
            byte[] messageBytes = ByteHelper.toBytes(message);

            int length = messageBytes.Length;

            // The length field is taken from the encoded byte count.
            byte[] msgLenBytes = ByteHelper.toBytes(length, 2);

            // Frame order is the BCD type, then the length field, then the message bytes; the
            // length counts only the message bytes.
            result = ByteHelper.concat(result, msgLenBytes);
            result = ByteHelper.concat(result, messageBytes);

            queue.Enqueue(result);
        }

        public byte[] getMessages()
        {
            bool retry = true;
            byte[] result;

            do
            {
                // Busy-waits with no delay while the queue is empty, holding the thread until a
                // message arrives.
                queue.TryDequeue(out result);
                if (result != null)
                {
                    retry = false;
                }
            }
            while (retry);

            return result;
        }
    }
}
