using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using Serilog;

namespace Dratavo.IoT.Common.RateLimiting;

/// <summary>
/// Accepts containers from any number of producers, meters their items through one sliding-window
/// limiter, and hands the permitted slices to the processor on a single consumer loop.
/// </summary>
public sealed class RateLimitedBuffer<TContainer, TItem, TProcessingResult> : IAsyncDisposable, IDisposable
    where TContainer : class, IRateLimitedContainer<TItem, TProcessingResult>
{
    private readonly CancellationTokenSource cts = new();
    private readonly SlidingWindowRateLimiter limiter;
    private readonly Channel<TContainer> channel;
    private readonly Func<TContainer, CancellationToken, Task<MessageServiceProcessingResult<TProcessingResult>>> processor;
    private readonly RateLimitedBufferOptions options;
    private readonly RateLimitingTeleHub teleHub;
    /// <summary>
    /// Running count of items enqueued but not yet taken by the consumer; added to on enqueue and
    /// subtracted when processing starts.
    /// </summary>
    private int queueSize;
    private long totalGrantedPermits = 0;
    private const int minSliceSize = 1;

    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    public RateLimitedBuffer(
        RateLimitedBufferOptions options,
        Func<TContainer, CancellationToken, Task<MessageServiceProcessingResult<TProcessingResult>>> processor,
        RateLimitingTeleHub teleHub)
    {
        this.options = options;
        Log.Information("Initializing RateLimitedBuffer with {Options}", options);
        this.teleHub = teleHub;
        // Ten segments per window means permits used in a segment return one tenth of a window
        // later; with the default one-minute window that is every six seconds.
        this.limiter = new SlidingWindowRateLimiter(new SlidingWindowRateLimiterOptions
        {
            Window = options.Window,
            PermitLimit = options.PermitLimit,
            SegmentsPerWindow = 10,
            QueueLimit = int.MaxValue // Effectively unlimited waiting-queue
        });
        this.processor = processor ?? throw new ArgumentNullException(nameof(processor));
        // A full channel makes WriteAsync wait, so producers get backpressure instead of an
        // unbounded backlog.
        this.channel = Channel.CreateBounded<TContainer>(
            new BoundedChannelOptions(10000) // Hardcoded feature flag limit for now so the container doesn't balloon too much in size
            {
                SingleReader = true,
                SingleWriter = false,
                FullMode = BoundedChannelFullMode.Wait // block the producer if consumer can't keep up
            });
    }

    public void Start()
    {
        // Fire-and-forget: the task is not kept, so failures outside the per-item catch go
        // unobserved.
        _ = Task.Factory.StartNew(RunInternalAsync,
            cts.Token,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default);
    }

    private async Task RunInternalAsync()
    {
        // Containers are handled strictly one after another; a slow or rate-limited container
        // holds back everything behind it.
        await foreach (var item in channel.Reader.ReadAllAsync(cts.Token))
        {
            try
            {
                await ProcessInternalAsync(item, cts.Token);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to process the container in Rate Limited Buffer");
                // The failure is reported on the whole container, so the producer still receives a
                // result.
                await item.ReportProcessedAsync(new MessageServiceProcessingResult<TProcessingResult>
                {
                    Success = false,
                    ErrorMessage = ex.Message
                });
            }
        }
    }

    /// <summary>
    /// Processes a single logical message by first:
    ///   1) Attempting to acquire up to maxMessages permits non-blockingly.
    ///   2) If zero obtained, perform one blocking AcquireAsync(1) for fairness.
    ///   3) Then slice the batch into segments and process each segment.
    /// </summary>
    private async Task ProcessInternalAsync(TContainer container, CancellationToken ct)
    {
        // Subtracted as soon as processing starts, so the buffer-size metric counts only items
        // still waiting in the channel.
        Interlocked.Add(ref queueSize, -container.Size);
        var maxSliceSize = Math.Min(container.Size, options.MaxBatchSize);

        // Attempt to grab up to <maxSliceSize> permits non-blockingly.
        var permitsGranted = limiter.AcquireUpTo(maxSliceSize);
        var permitsGrantedAlready = (long)permitsGranted;
        Interlocked.Add(ref totalGrantedPermits, permitsGrantedAlready);

        // Loop until the permits held cover the rest of the container, splitting off a slice for
        // each partial grant.
        while ((container.Size > 0) && (permitsGranted < container.Size))
        {
            if (permitsGranted == 0)
            {
                // If none acquired, do one blocking acquire to avoid spinning, then proceed to partial slices
                var lease = await limiter.AcquireAsync(minSliceSize, ct);
                if (lease.IsAcquired is false)
                {
                    Log.Error("Could not acquire lease for rate limited buffer");
                    await container.ReportProcessedAsync(new MessageServiceProcessingResult<TProcessingResult>
                    {
                        Success = false,
                        ErrorMessage = "Could not aquire lease from rate limiter"
                    });
                    return;
                }

                permitsGranted = minSliceSize;
                Interlocked.Add(ref totalGrantedPermits, permitsGranted);

                // With one permit and one item left, the remainder is handled by the final call
                // below the loop.
                if (container.Size <= permitsGranted)
                {
                    break;
                }
            }

            // Split removes the permitted items from the container, so Size falls each round and
            // the loop ends.
            var slice = container.Split(permitsGranted, out var itemsProcessed);
            try
            {
                var result = await processor((TContainer)slice, ct);
                // ShouldContinue false stops the batch: the result goes to the whole container and
                // no further slices are sent.
                if (result.ShouldContinue is false)
                {
                    await container.ReportProcessedAsync(result);
                    EmitTelemetry();
                    return;
                }
                // Provide feedback for processed slice
                await slice.ReportProcessedAsync(result);
            }
            catch (Exception ex)
            {
                // A failed slice is logged and reported as failed; its items are not retried, and the
                // loop moves on to the rest.
                Log.Error(ex, "Processing failed for a container's slice");
                await slice.ReportProcessedAsync(new MessageServiceProcessingResult<TProcessingResult>
                {
                    Success = false,
                    ErrorMessage = ex.Message
                });
            }

            // Re-read from the container's reduced Size. Example: 300 items, MaxBatchSize 128, 100
            // permits, 200 left, so at most 128 are asked for next.
            maxSliceSize = Math.Min(container.Size, options.MaxBatchSize);
            permitsGranted = limiter.AcquireUpTo(maxSliceSize);
            Interlocked.Add(ref totalGrantedPermits, permitsGranted);
        }

        try
        {
            // Handles the remainder, or the whole container when enough permits were granted at
            // once.
            var result = await processor(container, ct);
            // Provide feedback for processed container
            await container.ReportProcessedAsync(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Processing failed for a container");
            await container.ReportProcessedAsync(new MessageServiceProcessingResult<TProcessingResult>
            {
                Success = false,
                ErrorMessage = ex.Message
            });
        }
        finally
        {
            EmitTelemetry();
        }
    }

    public ValueTask EnqueueAsync(TContainer container, CancellationToken cancellationToken = default)
    {
        Interlocked.Add(ref queueSize, container.Size);
        // Uses the buffer's own token, not the caller's; cancellation only takes effect on
        // dispose.
        return channel.Writer.WriteAsync(container, cts.Token);
    }

    private void EmitTelemetry()
    {
        if (teleHub is null) { return; }
        teleHub.SetRates(totalGrantedPermits, queueSize);
    }

    public async ValueTask DisposeAsync()
    {
        // Ensure no more producers push into a disposed channel.
        // TryComplete causes all WriteAsync callers to get ChannelClosedException
        // and causes our RunInternalAsync loop to end after finishing any in-flight reads.
        channel.Writer.TryComplete();
        // Completing the writer first makes new writes fail before the token is cancelled.
        if (cts is not null)
        {
            // signal cancellation
            await cts.CancelAsync();
            // dispose the CancellationTokenSource
            cts.Dispose();
        }
    }

    public void Dispose()
    {
        limiter?.Dispose();
        cts?.Dispose();
    }
}
