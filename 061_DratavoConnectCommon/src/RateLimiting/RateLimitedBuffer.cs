using System;
using System.Reflection;
using System.Threading;
using System.Threading.Channels;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using Serilog;

namespace Dratavo.Connect.Common.RateLimiting
{
    /// <summary>
    /// A sliding window rate limited container queue.
    /// Controls the rate of processing of the enqueued <typeparamref name="TContainer"/>'s.
    /// </summary>
    /// <typeparam name="TContainer">A containner of type and capable of slicing itself into pieces.</typeparam>
    /// <typeparam name="TItem">An item contained in the <typeparamref name="TContainer"/>.</typeparam>
    public sealed class RateLimitedBuffer<TContainer, TItem, TProcessingResult> : IAsyncDisposable, IDisposable where TContainer : class, IRateLimitedContainer<TItem, TProcessingResult>
    {
        /// <summary>
        /// The logger context is taken from the declaring type at type load.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly CancellationTokenSource cts = new();
        private readonly SlidingWindowRateLimiter limiter;
        private readonly Channel<TContainer> channel;
        private readonly Func<TContainer, CancellationToken, Task<MessageServiceProcessingResult<TProcessingResult>>> processor;
        private readonly RateLimitedBufferOptions options;
        private readonly RateLimitingTeleHub teleHub;
        private int queueSize;
        private long totalGrantedPermits;
        /// <summary>
        /// With a slice size of zero, Split would take nothing and the loop would never shrink the
        /// container.
        /// </summary>
        private const int minSliceSize = 1; // Must be at least 1, otherwise processing will get stuck when too small permitLimit is configured

        /// <summary>
        /// Creates a new instance of <see cref="RateLimitedBuffer{TContainer,TItem,TProcessingResult}"/> with limits specified by <paramref name="options"/>.
        /// </summary>
        /// <param name="options">A container with specified options.</param>
        /// <param name="processor">A delegate that processes a single container.
        ///                         <para>Must return a <see cref="MessageServiceProcessingResult{TActionResult}"/> from its implementation.</para></param>
        public RateLimitedBuffer(RateLimitedBufferOptions options,
                                 Func<TContainer, CancellationToken, Task<MessageServiceProcessingResult<TProcessingResult>>> processor,
                                 RateLimitingTeleHub teleHub)
        {
            this.options = options;
            Log.Information("Initializing RateLimitedBuffer with {Options}", options);
            this.teleHub = teleHub;
            // The queue limit is unbounded, so AcquireAsync waits for a permit instead of failing
            // because the queue is full.
            this.limiter = new(new SlidingWindowRateLimiterOptions
            {
                Window = options.Window,
                PermitLimit = options.PermitLimit,
                SegmentsPerWindow = 10,
                QueueLimit = int.MaxValue
            });
            this.processor = processor ?? throw new ArgumentNullException(nameof(processor));
            // At 10,000 queued containers, EnqueueAsync waits for space rather than dropping.
            this.channel = Channel.CreateBounded<TContainer>(new BoundedChannelOptions(10_000)
            {
                SingleReader = true,
                SingleWriter = false,
                FullMode = BoundedChannelFullMode.Wait
            });
        }

        /// <summary>
        /// Starts processing the enqueued <typeparamref name="TContainer"/>'s.
        /// </summary>
        public void Start()
        {
            // A dedicated long-running thread drains the channel; since the task is discarded, its
            // faults surface only through logging.
            _ = Task.Factory.StartNew(RunInternalAsync, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private async Task RunInternalAsync()
        {
            // ReadAllAsync exits on writer completion or by throwing on cancellation.
            await foreach (var item in channel.Reader.ReadAllAsync(cts.Token))
            {
                try
                {
                    await ProcessInternalAsync(item, cts.Token);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to process the container in Rate Limited Buffer");
                    // An exception that escapes processing is still reported to the container, so
                    // its consumer gets a result.
                    await item.ReportProcessedAsync(new MessageServiceProcessingResult<TProcessingResult>() { Success = false, ErrorMessage = ex.Message });
                }
            }
        }

        private async Task ProcessInternalAsync(TContainer container, CancellationToken ct)
        {

            // The whole size is taken off queueSize at dequeue, before any slice is sent.
            Interlocked.Add(ref queueSize, -container.Size);
            var maxEmailsToSend = Math.Min(container.Size, options.MaxBatchSize);

            // This grants at most MaxBatchSize permits and never blocks; for example, Size 50 with
            // MaxBatchSize 20 and 8 free permits gives 8.
            var grantedTokens = limiter.AcquireUpTo(maxEmailsToSend);
            Interlocked.Add(ref totalGrantedPermits, grantedTokens);


            // The loop runs while the grant covers less than what is left; once the grant covers
            // the rest, the container goes to the processor whole.
            while (container.Size > 0 && grantedTokens < container.Size)
            {
                // With no free permits, this waits for a single one so that progress continues at
                // the limiter's pace.
                if (grantedTokens == 0)
                {
                    var lease = await limiter.AcquireAsync(1, ct);
                    if (!lease.IsAcquired)
                    {
                        Log.Error("Could not acquire lease for rate limited buffer");
                        await container.ReportProcessedAsync(new MessageServiceProcessingResult<TProcessingResult>() { Success = false, ErrorMessage = "Could not aquire lease from rate limiter" });
                        return;
                    }
                    grantedTokens = 1;
                    Interlocked.Add(ref totalGrantedPermits, grantedTokens);
                    // When only one item remains, the single permit covers it and the whole
                    // container is processed below.
                    if (container.Size <= grantedTokens) break; // just sent what's left (we have the minumum of at least one)
                }

                // The slice holds grantedTokens items, which Split removes from container so that
                // container.Size shrinks.
                var slice = container.Split(grantedTokens, out _)  ;
                try
                {
                    var result = await processor((TContainer)slice, ct);
                    // A false ShouldContinue stops the whole container, and its result is reported
                    // for the container instead of the slice.
                    if (!result.ShouldContinue)
                    {
                        await container.ReportProcessedAsync(result);
                        EmitTelemetry();
                        return;
                    }

                    await slice.ReportProcessedAsync(result);
                }
                catch (Exception ex)
                {
                    // A failed slice is logged and reported as failed, and later slices still go
                    // out.
                    Log.Error(ex, "Processing failed for a container's slice");
                    await slice.ReportProcessedAsync(new MessageServiceProcessingResult<TProcessingResult>() { Success = false, ErrorMessage = ex.Message });
                }

                maxEmailsToSend = Math.Min(container.Size, options.MaxBatchSize);
                // Permits are renewed for what remains, and the grant may be zero, which leads
                // back to the wait above.
                grantedTokens = limiter.AcquireUpTo(maxEmailsToSend);
                Interlocked.Add(ref totalGrantedPermits, grantedTokens);
            }


            try
            {
                var result = await processor(container, ct);
                await container.ReportProcessedAsync(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Processing failed for a container");
                await container.ReportProcessedAsync(new MessageServiceProcessingResult<TProcessingResult>() { Success = false, ErrorMessage = ex.Message });
            }
            finally
            {
                // Telemetry is emitted after every container, whether it succeeded or failed.
                EmitTelemetry();
            }
        }

        /// <summary>
        /// Enqueues processing of <typeparamref name="TContainer"/>.
        /// </summary>
        /// <param name="container">A container to process.</param>
        /// <param name="ct">Cancellation token to cancel job if needed.</param>
        /// <returns></returns>
        public ValueTask EnqueueAsync(TContainer container, CancellationToken ct = default)
        {
            // The count is raised before the write, so items waiting for channel space show in
            // BufferSize.
            Interlocked.Add(ref queueSize, container.Size);
            return channel.Writer.WriteAsync(container, cts.Token);
        }

        private void EmitTelemetry()
        {
            if (teleHub == null) return;
            
            teleHub.SetRates(totalGrantedPermits, queueSize);
        }

        /// <summary>
        /// Stops the buffer from processing, cancels the cancellation token.
        /// </summary>
        /// <returns></returns>
        public async ValueTask DisposeAsync()
        {
            // Completing the writer first lets the reader loop end, and cancellation then
            // interrupts any wait in progress.
            channel.Writer.TryComplete();
            if (cts != null)
            {
                await cts.CancelAsync();
                cts.Dispose();
            }
        }
        public void Dispose()
        {
            limiter?.Dispose();
            cts?.Dispose();
        }
    }
}
