/*
 * Keeps a process-wide, size-bounded FIFO of readiness messages, with the size limit read once
 * from the app setting "limitQueueLength" when the type is first used. Pushing a message first
 * drops the oldest entries until there is room. An exception-bearing response also brings its
 * preceding messages, which are queued ahead of it. Reading takes messages off the front, oldest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReadinessTool.Interface.Messages;
using System.Collections.Concurrent;
using System.Configuration;

namespace ReadinessTool.Client
{
    public static class MessagesQueueManagement
    {
        /// <summary>
        /// Oldest message sits at the front.
        /// </summary>
        private static readonly ConcurrentQueue<ReadinessMessage> MessagesQueue;
        private static readonly int LimitQueueLength;

        public static void PushMessageToQueue(ReadinessMessage response)
        {
            // With a limit of 10 and 10 queued, one entry is dropped, leaving 9.
            while (!(MessagesQueue.Count() < LimitQueueLength))
            {
                RemoveMessageFromQueue();
            }

            if (response.MessageException != null && response.LastMessages.Any())
            {
                // Trims the queue so the preceding messages and the response fit together. For
                // example, with a limit of 10 and 3 preceding messages, the queue is cut to 6
                // entries, and then 3 + 1 are added.
                while (MessagesQueue.Any() && !(MessagesQueue.Count() < LimitQueueLength - response.LastMessages.Count()))
                {
                    RemoveMessageFromQueue();
                }
                foreach (var message in response.LastMessages)
                {
                    Enqueue(message);
                }
            }

            // Clears the preceding messages and the buffer, so the stored response does not hold
            // them a second time.
            response.LastMessages = null;
            response.Buffer = string.Empty;
            Enqueue(response);
        }
          
        /// <summary>
        /// Returns null on an empty queue.
        /// </summary>
        private static ReadinessMessage RemoveMessageFromQueue()
        {
            ReadinessMessage message;
            return MessagesQueue.TryDequeue(out message) ? message : null;
        }

        /// <summary>
        /// Removes the returned messages from the queue rather than peeking. It returns fewer than
        /// numRows if the queue runs out, and an empty list when numRows is zero or less.
        /// </summary>
        public static List<ReadinessMessage> GetLastMessages(int numRows)
        { // NOTE: THIS IS NOT THREAD SAFE! since i read all the messages in a queue.
            var lastMessages = new List<ReadinessMessage>();

            var currentRow = 0;

            while (numRows > currentRow && MessagesQueue.Any())
            {
                ReadinessMessage message;
                var isSuccess = MessagesQueue.TryDequeue(out message);
                // A failed dequeue is not counted; the loop rechecks whether the queue still has
                // items.
                if (!isSuccess)
                    continue;

                currentRow += 1;
                lastMessages.Add(message);
            }

            return lastMessages;
        }

        private static void Enqueue(ReadinessMessage message)
        {
            MessagesQueue.Enqueue(message);
        }

        static MessagesQueueManagement()
        {
            MessagesQueue = new ConcurrentQueue<ReadinessMessage>();
            // int.Parse throws if the setting is missing or not a number, so the type cannot
            // initialize.
            LimitQueueLength = int.Parse(ConfigurationManager.AppSettings["limitQueueLength"]);
        }
    }
}
