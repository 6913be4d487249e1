/*
 * Routes till traffic to two queues. PostMessage and Set_TillOnlineStatus place text on the
 * QuadaNor queue. PostTransaction, on seeing a transaction frame, first queues an acknowledgement
 * for the device through AcknoledgeTransaction and then forwards the frame to the QuadaNor queue.
 * InitialiseQuadanor creates one shared Http sender on first use and configures it. Every method
 * catches its own exceptions and only logs them.
 */
using System;
using System.Threading;
using SolteNor.Objects;

namespace SolteNor.Helpers
{
    /// <summary>
    /// Forwards till data to the QuadaNor queue and acknowledges transactions back to the till.
    /// </summary>
    internal static class QuadaNor
    {
        /// <summary>
        /// Starts false, so PostMessage drops every message until a caller sets it; PostTransaction
        /// and Set_TillOnlineStatus do not read it.
        /// </summary>
        public static bool posting_enabled = false;
        private static int DEFAULT_OA_KEEPALIVE = 5000;
        private static Http _http = null;
        private static CancellationTokenSource OAKeepAliveCancellationToken = null;

        public static void PostMessage(string message)
        {
            try
            {
                if (posting_enabled)
                {
                    MessageQueues.PostQueueMessage(MessageQueues.QuadaNor, message);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        public static void InitialiseQuadanor(string api_key, string url, string scheme, int port)
        {
            try
            {
                if (_http == null)
                {
                    // Created once and kept, so later calls reconfigure the same instance.
                    _http = new Http();
                }
                // Arguments go in with port before scheme, the reverse of this method's parameter
                // order.
                _http.InitialseSender(api_key, url, port, scheme);
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        internal static void PostTransaction(string message)
        {
            try
            {
                // The test is a substring match for "T:M:@" anywhere in the message; any other
                // message is ignored without logging.
                if (message.Contains("T" + MessageDefinitions.MESSAGE_SEPERATOR + "M" + MessageDefinitions.MESSAGE_SEPERATOR + "@"))
                {
                    //Acknoledge transaction has been recieved
                    AcknoledgeTransaction(message);

                    // Runs after the acknowledgement, so the device acknowledgement is queued
                    // before the frame reaches the QuadaNor queue.
                    MessageQueues.PostQueueMessage(MessageQueues.QuadaNor, message);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        internal static void AcknoledgeTransaction(string message)
        {
            try
            {
                if (message.Length > 0)
                {
                    // The six characters at offset 55 are taken as the transaction number; a
                    // message shorter than 61 characters throws here, the catch logs it, and no
                    // acknowledgement is queued.
                    string transaction_number = message.Substring(55, 6);
                    Logging.Write("Acknoledge transaction " + transaction_number);
                    MessageQueues.PostQueueMessage(MessageQueues.Device, MessageDefinitions.MESSAGE_HEADER + MessageDefinitions.OA_Acknoledgement(transaction_number) + MessageDefinitions.MESSAGE_TAIL);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        internal static void Set_TillOnlineStatus(bool online)
        {
            try
            {
                // Sends "till-online-status:1" for true and "till-online-status:0" for false.
                MessageQueues.PostQueueMessage(MessageQueues.QuadaNor, "till-online-status:" + Convert.ToInt32(online));
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }
    }
}
