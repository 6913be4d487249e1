/*
 * Holds three in-memory string queues shared across the program. It wraps clearing, adding and
 * removing with logging, so a failure is logged and never reaches the caller.
 */
using SolteNor.Objects;

namespace SolteNor.Helpers
{
    internal static class MessageQueues
    {
        internal static Queue<String> Device = new();

        internal static Queue<String> Pos = new();

        internal static Queue<String> Dataminer = new();

        /// <summary>
        /// Clearing a null queue throws; the error is logged, not rethrown.
        /// </summary>
        internal static void PurgeQueue(Queue<string> queue)
        {
            try
            {
                queue.Clear();
                Logging.Write("PurgeQueue() " + queue?.ToString());
            }
            catch (Exception ex)
            {
                Logging.Write(ex.Message);
            }
        }

        /// <summary>
        /// Null queues and empty strings are dropped without any log entry. A null item throws on
        /// Length, and the outer catch logs it.
        /// </summary>
        internal static void PostQueueMessage(Queue<String> queue, String new_queue_item)
        {
            try
            {
                if ((queue != null) && (new_queue_item.Length > 0))
                {
                    try
                    {
                        queue.Enqueue(new_queue_item);
                    }
                    catch (Exception ex)
                    {
                        Logging.Write(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        /// <summary>
        /// Returns "" when the queue is null or empty. As long as items arrive only through
        /// PostQueueMessage, which never enqueues "", a result of "" can only mean nothing was
        /// read.
        /// </summary>
        internal static String ReadQueueMessage(Queue<String> queue)
        {
            String sMessageDequeued = "";
            try
            {
                if ((queue != null) && (queue.Count > 0))
                {
                    try
                    {
                        sMessageDequeued = queue.Dequeue();
                    }
                    catch (Exception ex)
                    {
                        Logging.Write(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }

            return sMessageDequeued;
        }
    }
}
