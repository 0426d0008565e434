/*
 * Decouples callers from a slow logger. Enqueue appends messages under the queue lock and drops
 * the oldest once their total length exceeds capacity. A background loop started by Start drains
 * them into contextLog, waking on each Enqueue or at least once a second. Stop cancels the loop,
 * waits for it briefly and discards whatever is still queued. The sync lock serialises Start and
 * Stop, and the queue lock guards queue and size together.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Selmetra.TORRAFEN.Logger
{
    public class LogQueueTask
    {
        private readonly ILogger log = Log.ForContext<LogQueueTask>();
         
        private readonly object sync = new object();
        private readonly Queue<(LogEventLevel level, string message)> queue = new Queue<(LogEventLevel level, string message)>();
        private readonly AutoResetEvent dataReceived = new AutoResetEvent(false);
        private readonly ILogger contextLog;
        
        private CancellationTokenSource cts;
        private Task task;
        
        private readonly int capacity;
        /// <summary>
        /// Running sum of the lengths of queued messages, so capacity is measured in characters,
        /// not entries; it changes only under the queue lock.
        /// </summary>
        private int size;

        public LogQueueTask(ILogger contextLog, int capacity = 10000000)
        {
            this.contextLog = contextLog;
            this.capacity = capacity;
        }

        public void Start()
        {
            try
            {
                lock (sync)
                {
                    // Starting while already running restarts the loop: the lock is re-entrant for
                    // this thread, and Stop also discards pending messages.
                    if (cts != null)
                        Stop();

                    cts = new CancellationTokenSource();
                    task = Task.Run(() => Loop(cts.Token));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(Start));
            }
        }

        public void Stop()
        {
            try
            {
                lock (sync)
                {
                    if (cts != null)
                    {
                        cts.Cancel();
                        cts.Dispose();
                        cts = null;
                        // Loop sees cancellation only after its wait of up to 1 s returns or a
                        // write finishes, so this wait is capped at 5 s rather than blocking
                        // indefinitely.
                        task.Wait(5000);
                        lock (queue)
                        {
                            queue.Clear();
                            size = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(Stop));
            }
        }

        private bool TryDequeue(out LogEventLevel level, out string message)
        {
            lock (queue)
                if (queue.Count > 0)
                {
                    (level, message) = queue.Dequeue();
                    size -= message.Length;
                    return true;
                }

            level = LogEventLevel.Verbose;
            message = null;
            return false;
        }

        private void Loop(CancellationToken cancel)
        {
            try
            {
                while (!cancel.IsCancellationRequested)
                {
                    // Drains everything queued before sleeping; each write has its own try so one
                    // failing message does not stop the rest.
                    while (TryDequeue(out var level, out var message))
                        try
                        {
                            contextLog.Write(level, message);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex, nameof(Loop));
                        }

                    dataReceived.WaitOne(1000);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(Loop));
            }
        }

        public void Enqueue(LogEventLevel level, string message)
        {
            lock (queue)
                try
                {
                    queue.Enqueue((level, message));
                    size += message.Length;

                    var count = 0;
                    // Oldest entries go first, possibly the new one too. With capacity 10, queued
                    // "abcdef" (6) plus new "vwxyz" (5) gives 11, so "abcdef" is dropped and size
                    // becomes 5. A lone 12-character message is itself dropped, leaving size 0.
                    while (size > capacity)
                    {
                        var (_, discarded) = queue.Dequeue();
                        size -= discarded.Length;
                        count++;
                    }

                    if (count > 0)
                        log.Warning($"capacity {capacity} reached, {count} log messages discarded");

                    dataReceived.Set();
                }
                catch (Exception ex)
                {
                    log.Error(ex, nameof(Enqueue));
                }
        }
    }
}
