/*
 * Separates event producers from sending: Enqueue adds events to a blocking collection, and one
 * long-running background task drains them in order through the analytics service. Start must run
 * first, because events are dropped while no task exists or after cancellation. Stop cancels the
 * token and waits for the consumer to finish. Dispose stops the queue and then releases the token
 * source and collection.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Events;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services
{
    /// <inheritdoc/>
    internal sealed class EventQueue : IMessageQueue, IDisposable
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly ITraceLogger _logger;
        private BlockingCollection<IAnalyticsEvents> _blockingCollection;
        private CancellationTokenSource _cancellationTokenSource;
        private Task _task;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventQueue"/> class used for internal queuing including Analytics
        /// </summary>
        /// <param name="analyticsService">Analytics objects</param>
        /// <param name="logger"><see cref="ITraceLogger"/> object</param>
        public EventQueue(IAnalyticsService analyticsService, ITraceLogger logger)
        {
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc/>
        public void Start()
        {
            // Each Start creates a fresh token source and collection, so a restart after Stop
            // begins with an empty queue.
            _cancellationTokenSource = new CancellationTokenSource();
            _blockingCollection = new BlockingCollection<IAnalyticsEvents>();

            // StartNew with an async lambda yields a Task<Task>; Unwrap gives a task that
            // completes when ProcessQueue itself completes, which is what Stop waits on.
            _task = Task.Factory.StartNew(async () => await ProcessQueue(_cancellationTokenSource.Token),
                _cancellationTokenSource.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default).Unwrap();
        }

        /// <inheritdoc/>
        public void Enqueue(IAnalyticsEvents e)
        {
            if (_task == null ||
                _cancellationTokenSource == null ||
                _cancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            _blockingCollection ??= new BlockingCollection<IAnalyticsEvents>();
            _blockingCollection.Add(e);
        }

        /// <inheritdoc/>
        public void Stop()
        {
            // Cancelling makes GetConsumingEnumerable throw inside ProcessQueue, where the
            // exception is caught and logged. Events still queued at that point are not sent.
            _cancellationTokenSource?.Cancel();
            try
            {
                                // Blocks the caller until the consumer loop exits; if the task was
                                // cancelled before it ran, Wait throws and the catch below logs
                                // it.
                                _task?.Wait();
            }
            catch (Exception e) //NOSONAR we want to trace any exception here
            {
                _logger.Fatal($"[XTSockEventQueue][Stop] : {e}");
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Stop();
            _cancellationTokenSource?.Dispose();
            _blockingCollection?.Dispose();
        }

        /// <summary>
        /// Nothing in this class calls CompleteAdding, so cancellation is the way this loop ends.
        /// </summary>
        private async Task ProcessQueue(CancellationToken ct)
        {
            try
            {
                if (_blockingCollection != null)
                {
                    // Sends one event at a time in queue order; a send failure is logged and the
                    // loop moves on to the next event.
                    foreach (var logEvent in _blockingCollection.GetConsumingEnumerable(ct))
                    {
                        try
                        {
                            // Each send is awaited before the next event is taken, so at most one
                            // send is in flight.
                            await _analyticsService.Send(logEvent);
                        }
                        catch (Exception sendException) //NOSONAR we want to trace any exception here
                        {
                            _logger.Error($"While Sending Event : {sendException}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error($"While Procesing Queue : {e}");
            }
        }
    }
}
