/*
 * Holds four process-wide string queues plus helpers that purge, post to and read from them.
 * MessageParser and Dataminer's reader post to the queues, and Dataminer's writer reads the
 * Dataminer queue. Each helper catches and logs its failures instead of throwing.
 */
namespace SolteNor.Helpers
{
    internal static class MessageQueues
    {
        internal static Queue<string> Device = new Queue<string>();
        internal static Queue<string> Pos = new Queue<string>();
        internal static Queue<string> Dataminer = new Queue<string>();
        internal static Queue<string> QuadaNor = new Queue<string>();

        internal static void PurgeQueue(Queue<string> queue)
        {
            try
            {
                queue.Clear();
                // The count is logged after Clear, so it reads 0.
                Logging.Write("PurgeQueue() " + queue.Count.ToString());
            }
            catch (Exception e)
            {
                Logging.Write(e.Message);
            }
        }

        internal static void PostQueueMessage(Queue<string> queue, string new_queue_item)
        {
            try
            {
                if (queue != null)
                {
                    // Empty strings are never queued, so an empty result from ReadQueueMessage
                    // always means nothing was read; a null item throws on Length and is logged by
                    // the outer catch.
                    if (new_queue_item.Length > 0)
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
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        internal static string ReadQueueMessage(Queue<string> queue)
        {
            // Stays "" for a null or empty queue or a failed Dequeue, so callers test the length
            // rather than catching.
            string message = "";
            try
            {
                if (queue != null)
                {
                    if (queue.Count > 0)
                    {
                        try
                        {
                            message = queue.Dequeue();
                            Logging.Write("items on queue = " + queue.Count.ToString());
                        }
                        catch (Exception ex)
                        {
                            Logging.Write(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return message;
        }

    }
}
