/*
 * Keeps one rate limiter per pair of API id and API instance id, created when the instance
 * registers and disposed when it unregisters or re-registers. Callers acquire leases for a number
 * of requests through AcquireLeaseAsync, which returns null instead of throwing when the limiter
 * is missing, the count is not positive, or the wait is cancelled or fails. With shared lease
 * clearing, permits are freed not by disposing the caller's lease but by counted SignalTokenReturn
 * calls. Registration must come first, since acquiring and signalling only look up an existing
 * limiter.
 */
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Utilities.PACommon.RateLimiting;
using System.Collections.Concurrent;
using System.Threading.RateLimiting;

namespace Dratavo.Connect.Protocols.Stacks.Base.RateLimiting;

public class RateLimitingModule
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Wraps a ConcurrencyLimiter so that permits come back through counted token returns; the
    /// lease handed out does not override disposal, so disposing it leaves the inner permits held.
    /// </summary>
    private class ConcurrencyLimiterWithSharedLeaseClearing : RateLimiter
    {
        public ConcurrencyLimiterWithSharedLeaseClearing(ConcurrencyLimiterOptions options)
        {
            ConcurrencyLimiter = new ConcurrencyLimiter(options);
        }

        private readonly object _queueLock = new();
        /// <summary>
        /// Acquired inner leases, prioritised by permit count so the smallest is released first;
        /// ties have no defined order.
        /// </summary>
        private PriorityQueue<RateLimitLease, int> ReturnableLeaseQueue { get; } = new();
        private ConcurrencyLimiter ConcurrencyLimiter { get; }
        /// <summary>
        /// Tokens signalled but not yet spent on releasing a lease; guarded by _queueLock.
        /// </summary>
        private int NumReturnableTokens { get; set; }
        
        public void SignalTokenReturn()
        { 
            lock (_queueLock)
            {
                NumReturnableTokens += 1;
                // Only the queue head is checked, so each call releases at most one lease.
                // Example: a 3-permit lease at the head and two earlier signals; this third signal
                // makes the count 3, the lease is dequeued, the count drops to 0 and disposing it
                // returns 3 permits. Signals with an empty queue still raise the count, but a
                // later lease is released only by a later signal.
                if (ReturnableLeaseQueue.TryPeek(out _, out int toReleaseInt) &&
                    NumReturnableTokens >= toReleaseInt &&
                    ReturnableLeaseQueue.TryDequeue(out RateLimitLease? lease, out toReleaseInt))
                {
                    NumReturnableTokens -= toReleaseInt;
                    lease.Dispose();
                }
            }
        }
        
        protected override async ValueTask<RateLimitLease> AcquireAsyncCore(int permitCount, CancellationToken cancellationToken = default)
        {
            RateLimitLease innerLease = await ConcurrencyLimiter.AcquireAsync(permitCount, cancellationToken)
                                                                .ConfigureAwait(false);
            // Failed leases hold no permits and are not queued; the caller still receives a
            // wrapper whose IsAcquired is false.
            if (innerLease.IsAcquired)
            {
                lock (_queueLock)
                {
                    ReturnableLeaseQueue.Enqueue(innerLease, permitCount);
                }
            }
            // The wrapper forwards status and metadata only, so the caller cannot free the permits
            // by disposing it.
            return new SharedClearingLease(innerLease);
        }

        protected override RateLimitLease AttemptAcquireCore(int permitCount)
        {
            RateLimitLease innerLease = ConcurrencyLimiter.AttemptAcquire(permitCount);
            if (innerLease.IsAcquired)
            {
                lock (_queueLock)
                {
                    ReturnableLeaseQueue.Enqueue(innerLease, permitCount);
                }
            }
            return new SharedClearingLease(innerLease);
        }

        public override RateLimiterStatistics? GetStatistics() => ConcurrencyLimiter.GetStatistics();

        public override TimeSpan? IdleDuration => ConcurrencyLimiter.IdleDuration;

        protected override void Dispose(bool disposing)
        {
            ConcurrencyLimiter.Dispose();
        }

        protected override ValueTask DisposeAsyncCore() => ConcurrencyLimiter.DisposeAsync();
        
        private class SharedClearingLease : RateLimitLease
        {
            public SharedClearingLease(RateLimitLease innerLease)
            {
                InnerLease = innerLease;
            }
            
            private RateLimitLease InnerLease { get; }
            public override bool TryGetMetadata(string metadataName, out object? metadata) => InnerLease.TryGetMetadata(metadataName, out metadata);
            public override bool IsAcquired => InnerLease.IsAcquired;
            public override IEnumerable<string> MetadataNames => InnerLease.MetadataNames;
        }
    }
    
    /// <summary>
    /// Keyed by both ids so instances of the same API are limited independently.
    /// </summary>
    private ConcurrentDictionary<(string ApiId, string ApiInstanceId), RateLimiter> RateLimitersPerApiInstance { get; } = 
        new ConcurrentDictionary<(string ApiId, string ApiInstanceId), RateLimiter>();
    
    public async Task<RateLimitLease?> AcquireLeaseAsync(string apiId, string apiInstanceId, int numRequests, CancellationToken ct = default)
    {
        if (!(RateLimitersPerApiInstance.TryGetValue((apiId, apiInstanceId), out RateLimiter? rateLimiter)))
        {
            Log.Error($"Unable to find rate limiter for API ID {apiId}, API instance ID {apiInstanceId} when acquiring lease");
            return null;
        }

        // Zero or negative counts are rejected before they reach the limiter.
        if (numRequests <= 0)
        {
            Log.Error($"Unable to acquire {numRequests} rate limiting tokens for API ID {apiId}, API instance ID {apiInstanceId}");
            return null;
        }
        
        try
        {
            Log.Info($"Acquiring rate limiting lease for API ID {apiId}, API instance ID {apiInstanceId} for {numRequests} tokens...");
            // The queue limit is Int32.MaxValue, so this can wait until permits free up or ct is
            // cancelled; a returned lease may still report IsAcquired false, and a count above the
            // permit limit surfaces as an exception caught below.
            return await rateLimiter.AcquireAsync(numRequests, ct)
                                    .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is logged as a warning and, like any other exception, yields null.
            Log.Warn($"Attempt to acquire lease for API ID {apiId}, API instance ID {apiInstanceId} was cancelled");
        }
        catch (Exception e)
        {
            Log.Error($"Exception when acquiring lease for API ID {apiId}, API instance ID {apiInstanceId}", e);
        }
        return null;
    }

    public void SignalTokenReturn(string apiId, string apiInstanceId)
    {
        if (!(RateLimitersPerApiInstance.TryGetValue((apiId, apiInstanceId), out RateLimiter? rateLimiter)))
        {
            Log.Warn($"Unable to find rate limiter for API ID {apiId}, API instance ID {apiInstanceId} when manually returning token");
            return;
        }

        // Only limiters built with shared lease clearing count returned tokens; a plain
        // ConcurrencyLimiter frees permits when its lease is disposed.
        if (rateLimiter is not ConcurrencyLimiterWithSharedLeaseClearing concurrencyLimiterWithSharedLeaseClearing)
        {
            Log.Error($"Manual token returning is not supported for rate limiter of type {rateLimiter.GetType()} for API ID {apiId}, API instance ID {apiInstanceId}");
            return;
        }
        
        concurrencyLimiterWithSharedLeaseClearing.SignalTokenReturn();
    }

    public void OnApiInstanceRegister(string apiId, string apiInstanceId, BaseRateLimitingOptions? rateLimitingOptions)
    {
        try
        {
            // Null options and the None scheme register nothing, and any limiter already stored
            // for the pair stays in place.
            switch (rateLimitingOptions?.RateLimitingScheme)
            {
                case null:
                case RateLimitingScheme.None:
                    Log.Debug($"No rate limiting scheme specified for API ID {apiId}, API instance ID {apiInstanceId}");
                    break;
                case RateLimitingScheme.MaxDeviceRequestsInProgress:
                    Log.Debug($"Using rate limiting scheme {RateLimitingScheme.MaxDeviceRequestsInProgress} for API ID {apiId}, API instance ID {apiInstanceId}");
                    
                    // Options with this scheme are assumed to be of the derived type; otherwise
                    // the cast throws and the outer catch logs it, leaving the dictionary
                    // unchanged.
                    MaxDeviceRequestsInProgressRateLimitingOptions maxDeviceRequestsInProgressOptions =
                        (MaxDeviceRequestsInProgressRateLimitingOptions)rateLimitingOptions;
                    // PermitLimit caps requests in progress; the effectively unbounded queue makes
                    // further callers wait in arrival order instead of failing.
                    ConcurrencyLimiterOptions concurrencyLimiterOptions = new ConcurrencyLimiterOptions()
                    {
                        PermitLimit = maxDeviceRequestsInProgressOptions.MaxDeviceRequestsInProgress,
                        QueueLimit = Int32.MaxValue,
                        QueueProcessingOrder = QueueProcessingOrder.OldestFirst
                    };
                    RateLimiter maxDeviceRequestRateLimiter;
                    if (maxDeviceRequestsInProgressOptions.UseSharedLeaseClearing)
                    {
                        maxDeviceRequestRateLimiter = new ConcurrencyLimiterWithSharedLeaseClearing(concurrencyLimiterOptions);
                    }
                    else
                    {
                        maxDeviceRequestRateLimiter = new ConcurrencyLimiter(concurrencyLimiterOptions);
                    }

                    // Re-registering the same pair disposes the previous limiter and stores the
                    // new one.
                    RateLimitersPerApiInstance.AddOrUpdate((apiId, apiInstanceId), maxDeviceRequestRateLimiter,
                                                           (_,existingLimiter) =>
                                                           {
                                                               existingLimiter.Dispose();
                                                               return maxDeviceRequestRateLimiter;
                                                           });
                    break;
                default:
                    Log.Error($"Unrecognized rate limiting scheme {rateLimitingOptions.RateLimitingScheme} for API ID {apiId}, API instance ID {apiInstanceId}");
                    break;
            }
        }
        catch (Exception e)
        {
            Log.Error("Exception when adding rate limiting options during registration", e);
        }
    }

    public void OnApiInstanceUnregister(string apiId, string apiInstanceId)
    {
        // Removing an unknown pair does nothing; a removed limiter is disposed.
        RateLimitersPerApiInstance.TryRemove((apiId, apiInstanceId), out RateLimiter? limiterToRemove);
        limiterToRemove?.Dispose();
    }
}
