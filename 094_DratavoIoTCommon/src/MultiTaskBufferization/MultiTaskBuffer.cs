/*
 * Producer/consumer buffer. Activate creates an unbounded channel and starts TotalTasksCount
 * workers. AddItemAsync queues items stamped with an in-queue stopwatch. Each worker reads an
 * item, closes that stopwatch, runs the handler under a processing stopwatch and records
 * telemetry. Activate must run before AddItemAsync and returns early while the buffer is started.
 * Dispose cancels the shared token, which ends workers waiting on the channel.
 */
using Dratavo.IoT.Common.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Dratavo.IoT.Common.MultiTaskBufferization
{
    public class MultiTaskBuffer<TData>
    {
        /// <summary>
        /// A static field in a generic class is separate for each TData, so each closed type gets
        /// its own logger.
        /// </summary>
        protected static ILogWrapper Log = GlobalLogManager.CreateLogWrapper<MultiTaskBuffer<TData>>();

        private CancellationTokenSource cancellationTokenSource;
        private MultiTaskBufferConfig config;
        private Func<TData, Task> processingHandler;
        private Channel<MultiTaskBufferItem<TData>> buffer;
        /// <summary>
        /// Holds the Task objects returned by Task.Run for the workers.
        /// </summary>
        private List<Task> tasks;

        private bool disposed = false;
        private bool started;
        /// <summary>
        /// Guards Activate and Dispose against running at the same time.
        /// </summary>
        private readonly object syncObj = new object();

        private IMultiTaskBufferTelemetryHub telemetryHub;

        public MultiTaskBuffer(MultiTaskBufferConfig config, Func<TData, Task> processingHandler)
        {
            this.processingHandler = processingHandler;
            this.config = config;
            telemetryHub = config.TelemetryHub;
        }

        public void Activate()
        {
            lock (syncObj)
            {
                if (started)
                {
                    return;
                }

                cancellationTokenSource = new CancellationTokenSource();
                var options = new UnboundedChannelOptions
                {
                    SingleReader = false,
                    SingleWriter = false
                };
                buffer = Channel.CreateUnbounded<MultiTaskBufferItem<TData>>(options);
                started = true;

                telemetryHub?.Configure(config.TotalTasksCount);
                telemetryHub?.Activate();

                tasks = new List<Task>();
                for (int i = 0; i < config.TotalTasksCount; i++)
                {
                    // The for-loop variable is shared across iterations, so each lambda needs its
                    // own copy to get a distinct index.
                    var localI = i;
                    // Because TaskBodyAsync returns void, each Task here completes at the worker's
                    // first await, not when the worker ends.
                    tasks.Add(Task.Run(() => TaskBodyAsync(localI)));
                }
            }
        }

        public async Task AddItemAsync(TData data)
        {
            try
            {
                var item = new MultiTaskBufferItem<TData>()
                {
                    Data = data,
                    Stopwatch = telemetryHub?.GetinQueueMessageStopwatch()
                };
                // The channel is unbounded, so this never waits for space. Before Activate or
                // after Dispose, buffer is null; the exception is caught below and the item is
                // dropped.
                await buffer.Writer.WriteAsync(item);
                telemetryHub?.RegisterMessageIn();
            }
            catch (Exception exc)
            {
                Log.Error("Failed to add an item to the buffer", exc);
            }
        }

        public void Dispose()
        {
            lock (syncObj)
            {
                if (disposed)
                {
                    return;
                }

                // Cancelling makes pending ReadAsync calls throw OperationCanceledException, which
                // ends every worker. Items still in the channel are not processed.
                cancellationTokenSource.Cancel();
                buffer = null;

                telemetryHub?.Dispose();

                disposed = true;
                started = false;
            }
        }

        private async void TaskBodyAsync(int myIndex)
        {
            try
            {
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    var readTask = buffer.Reader.ReadAsync(cancellationTokenSource.Token);
                    var item = await readTask;
                    try
                    {
                        telemetryHub?.RegisterMessageOut();
                        telemetryHub?.RegisterTaskMessage(myIndex);
                        // Closes the in-queue timing before the handler starts, so waiting and
                        // processing are measured separately.
                        item.Stopwatch?.Dispose();
                        // A using over a null value is allowed and does nothing, which covers the
                        // case with no telemetry hub.
                        using (telemetryHub?.GetMessageProcessingStopwatch())
                        {
                            await processingHandler.Invoke(item.Data);
                        }

                        telemetryHub?.RegisterProcessedMessage();
                    }
                    catch(Exception exc)
                    {
                        telemetryHub?.RegisterFailedMessages();
                        Log.Error($"Failed to process an items (name = {config.BufferId}, index = {myIndex})", exc);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug($"Task of MultiTaskBuffer (id = {config.BufferId}, index = {myIndex}) is stopped due to cancel");
            }
            catch (Exception exc)
            {
                Log.Error($"Task of MultiTaskBuffer (id = {config.BufferId}, index = {myIndex}) is stopped", exc);
            }
        }
    }
}
