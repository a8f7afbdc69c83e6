using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Common.MultiTaskBufferization
{
    /// <summary>
    /// Spreads items over TotalTasksCount worker tasks that all read from one unbounded channel, so
    /// items can finish out of order.
    /// </summary>
    public class MultiTaskBuffer<TData>
    {
        /// <summary>
        /// Created when the type initializes, so it is a SafeLogWrapper if GlobalLogManager was not
        /// initialized by then.
        /// </summary>
        protected static ILogWrapper Log = GlobalLogManager.CreateLogWrapper<MultiTaskBuffer<TData>>();

        private readonly object syncObj = new object();

        private CancellationTokenSource cancellationTokenSource;
        private MultiTaskBufferConfig config;
        private Func<TData, Task> processingHandler;
        private Channel<MultiTaskBufferItem<TData>> buffer;
        private List<Task> tasks;
        private bool disposed;
        private bool started;
        private IMultiTaskBufferTelemetryHub telemetryHub;

        /// <summary>
        /// Initializes the Buffer object
        /// </summary>
        public MultiTaskBuffer(MultiTaskBufferConfig config, Func<TData, Task> processingHandler)
        {
            this.processingHandler = processingHandler;
            this.config = config;
            telemetryHub = config.TelemetryHub;

        }

        /// <summary>
        /// Activates the buffer object - creates threads, allows adding the items to the buffer and processing them
        /// </summary>
        public void Activate()
        {
            // Repeated calls while started do nothing, which stops a second set of workers from
            // being created.
            lock (syncObj)
            {
                if (started)
                {
                    return;
                }

                cancellationTokenSource = new CancellationTokenSource();

                var bufferOptions =new UnboundedChannelOptions
                {
                    SingleReader = false,
                    SingleWriter = false,
                };
                buffer = Channel.CreateUnbounded<MultiTaskBufferItem<TData>>(bufferOptions);
                started = true;
                // Configure must run before Activate, because the hub sizes its per-task counters
                // from the task count.
                telemetryHub?.Configure(config.TotalTasksCount);
                telemetryHub?.Activate();
                tasks = new List<Task>();

                for (var i = 0; i < config.TotalTasksCount; i++)
                {
                    // Each task gets its own copy of the index; capturing i directly would give
                    // every task the final loop value.
                    var localI = i;
                    tasks.Add(Task.Run(() => { TaskBodyAsync(localI); }));
                }
            }
        }

        /// <summary>
        /// Creates buffered object and writes it to the buffer
        /// </summary>
        public async Task AddItemAsync(TData data) 
        {
            // Calls made before Activate or after Dispose fail here because buffer is null; the
            // item is logged and dropped.
            try
            {
                var item = new MultiTaskBufferItem<TData>
                {
                    Data = data,
                    Stopwatch = telemetryHub?.GetinQueueMessageStopwatch(),
                };
                // The channel is unbounded, so this write does not wait for space.
                await buffer.Writer.WriteAsync(item);
                telemetryHub?.RegisterMessageIn();
            }
            catch (Exception ex) 
            {
                Log.Error("Failed to add an item to the buffer", ex);
                // ignored as we cannot do anything with exception
            }
        }

        /// <summary>
        /// Kills the threads and erases the memory buffer
        /// </summary>
        public void Dispose()
        {
            // A second Dispose call does nothing.
            lock (syncObj)
            {
                if (disposed)
                {
                    return;
                }

                // Cancelling ends each worker's pending ReadAsync with OperationCanceledException.
                cancellationTokenSource.Cancel();
                buffer = null;
                telemetryHub?.Dispose();
                disposed = true;
                started = false;
            }
        }

        // This is a method for an independent task
        // While it is working it sequentially does the following
        // - It waits for an item to appear in the buffer 
        // - it removes the item from the buffer
        // - then it runs the processing handler with the item data as the input
        // - once the handler finishes, it takes the next item from the buffer
        // the life span of this method is the duration of the Buffer object
        private async void TaskBodyAsync(int myIndex)
        {
            // The outer try ends the worker only on cancellation or on a failure outside item
            // processing.
            try
            {
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    var item = await buffer.Reader.ReadAsync(cancellationTokenSource.Token);
                    // A failing handler is counted and logged, and the worker moves on to the next
                    // item.
                    try
                    {
                        telemetryHub?.RegisterMessageOut();
                        telemetryHub?.RegisterTaskMessage(myIndex);
                        // Disposing the stopwatch stops the in-queue timer when the item is taken,
                        // not when processing ends.
                        item.Stopwatch?.Dispose();
                        using (telemetryHub?.GetMessageProcessingStopwatch())
                        {
                            await processingHandler(item.Data);
                        }
                        telemetryHub?.RegisterProcessedMessage();
                    }
                    catch (Exception ex)
                    {
                        telemetryHub?.RegisterFailedMessages();
                        Log.Error($"Failed to process an items (name = {config.BufferId}, index = {myIndex})", ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug($"Task of MultiTaskBuffer (id = {config.BufferId}, index = {myIndex}) is stopped due to cancel");
                // ignored as this is an normal situation for disposed/cancelled task
            }
            catch (Exception ex)
            {
                Log.Error($"Task of MultiTaskBuffer (id = {config.BufferId}, index = {myIndex}) is stopped", ex);
            }
        }
    }
}
