using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using lorderio.mpos.framework.helpers.log;
using lorderio.mpos.framework.helpers.communication.support;
using lorderio.mpos.framework.helpers.communication;
using System.Net.Http;
using lorderio.mpos.framework.util;

namespace lorderio.mpos.framework.helpers.log
{
    class Log
    {
        static string FORMAT_TAG = "@FORMAT";

        static string PREFIX_TAG = "@PREFIX";
        static string VALUE_TAG = "@VALUE";
        static ConcurrentQueue< string> queue = new ConcurrentQueue< string>();

        /**
         * Send a log to the log service.
         */
        private static async void log(string message) {
            String url = "https://dev.logging.example/api/1/log/debug";
            String mediaType = "application/json";
            int timeoutMillis = 10000;
            CommResult commResult = new CommResult();

            await lorderio.mpos.framework.helpers.communication.HttpHelper.PostHttpAsync(url, message, timeoutMillis, mediaType, commResult);
        }

        /// <summary>
        /// Drains the queue and stops as soon as it is empty. Each message is posted without
        /// waiting for the previous one.
        /// </summary>
        private static void sendThread()
        {
            while (true)
            {
                string tmpMessage;
                if (false == queue.TryDequeue(out tmpMessage))
                {
                    return;
                }

                log(tmpMessage);
            }
        }

        /**
         * Format a value and aggregate it to the log queue.
         * @param prefix the prefix of the name
         * @param value the value to log
         * @param vaxFormat when this value is false, the print format is "string". When it is true, the print format is "vax".
         */
        public static async void log(String prefix, String id, String value, bool vaxFormat) {
            String logMessageFormat = "{" +
                    "\"prefix\":\"" + PREFIX_TAG + "\", " +
                    "\"value\": \"" + VALUE_TAG + "\", " +
                    "\"printFormat\":\"" + FORMAT_TAG + "\"" +
                    "}";
            String prefix_s = DateTime.Now.ToUniversalTime().ToString() + " # " + prefix + "(" + id + "): ";
            String printFormat = vaxFormat ? "vax" : "string";

            // The queue is read before enqueueing, so only a write to an empty queue starts a
            // drain task. Between the check and the drain, a message can be left waiting for the
            // next call.
            bool wasEmpty = queue.IsEmpty ;
            logMessageFormat = logMessageFormat.Replace(PREFIX_TAG, prefix_s);
            logMessageFormat = logMessageFormat.Replace(VALUE_TAG, value);
            logMessageFormat = logMessageFormat.Replace(FORMAT_TAG, printFormat);

            queue.Enqueue(logMessageFormat);
            if (wasEmpty)
            {
                await Task.Factory.StartNew(() =>
                {
                    sendThread();
                });
            }
        }
    }
}
