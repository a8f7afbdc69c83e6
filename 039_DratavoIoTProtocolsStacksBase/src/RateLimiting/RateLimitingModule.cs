using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Utilities.PACommon.RateLimiting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using static System.Reflection.MethodBase;

namespace Dratavo.IoT.Protocols.Stacks.Base.RateLimiting
{
  /// <summary>
  /// Keeps at most one limiter per (API ID, API instance ID) pair. A pair with no rate-limiting
  /// scheme has no entry, so AcquireLeaseAsync returns null for it.
  /// </summary>
  public class RateLimitingModule
  {
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Rate limiters keyed by API ID and API instance ID.
    /// </summary>
    private ConcurrentDictionary<(string apiId, string apiInstanceId), RateLimiter> RateLimitersPerApiInstance { get; } = [];

    /// <summary>
    /// Attempts to wait to acquire a token for given API instance. Returns null if a valid lease cannot be acquired for any reason,
    /// such as a timeout or cancelation, the rate limiter for the API instance does not exist, or the <paramref name="numRequests"/> is not valid (e.g. below or equal to 0).
    /// Depending on the rate limiting options in use, this can cause the PA to throttle the device, since only up to a given number of tokens are supported.
    /// </summary>
    /// <param name="apiId"></param>
    /// <param name="apiInstanceId"></param>
    /// <param name="numRequests">The number of requests to use up.</param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<RateLimitLease?> AcquireLeaseAsync(string apiId, string apiInstanceId, int numRequests, CancellationToken ct = default)
    {
      // A missing limiter is reported as null, the same result as a failed acquisition, so callers
      // cannot tell "no limiting configured" apart from "denied".
      if (!RateLimitersPerApiInstance.TryGetValue((apiId, apiInstanceId), out RateLimiter? rateLimiter))
      {
        Log.Error($"Unable to find rate limiter for API ID {apiId}, API instance ID {apiInstanceId} when acquiring lease");
        return null;
      }

      // The permit count is checked here and not left to the limiter, so an invalid count returns
      // null instead of throwing.
      if (numRequests <= 0)
      {
        Log.Error($"Unable to acquire {numRequests} rate limiting tokens for API ID {apiId}, API instance ID {apiInstanceId}");
        return null;
      }

      try
      {
        Log.Info($"Acquiring rate limiting lease for API ID {apiId}, API instance ID {apiInstanceId} for {numRequests} tokens...");
        // The returned lease can still have IsAcquired set to false, for example once the limiter
        // has been disposed. Callers must check it as well as checking for null.
        return await rateLimiter.AcquireAsync(numRequests, ct).ConfigureAwait(false);
      }
      catch (OperationCanceledException)
      {
        Log.Warn($"Attempt to acquire lease for API ID {apiId}, API instance ID {apiInstanceId} was cancelled");
      }
      catch (Exception ex)
      {
        Log.Error($"Exception when acquiring lease for API ID {apiId}, API instance ID {apiInstanceId}", ex);
      }

      return null;
    }

    /// <summary>
    /// Notifies the rate limiter of the API instance that a token was manually returned.
    /// Depending on the rate limiting options in use by the API, this may release a held lease and thereby
    /// let through a pending request that was previously throttled due to the concurrency limiter being at capacity.
    /// </summary>
    /// <param name="apiId"></param>
    /// <param name="apiInstanceId"></param>
    public void SignalTokenReturn(string apiId, string apiInstanceId)
    {
      if(!RateLimitersPerApiInstance.TryGetValue((apiId, apiInstanceId), out RateLimiter? rateLimiter))
      {
        Log.Warn($"Unable to find rate limiter for API ID {apiId}, API instance ID {apiInstanceId} when manually returning token");
        return;
      }

      // Only the shared-lease-clearing limiter keeps leases it can release, so a plain
      // ConcurrencyLimiter cannot take part in manual token returns.
      if (rateLimiter is not ConcurrencyLimiterWithSharedLeaseClearing concurrencyLimiterWithSLC)
      {
        Log.Error($"Manual token returning is not supported for rate limiter of type {rateLimiter.GetType()} for API ID {apiId}, API instance ID {apiInstanceId}");
        return;
      }

      concurrencyLimiterWithSLC.SignalTokenReturn();
    }

    public void OnApiInstanceRegister(string apiId, string apiInstanceId, BaseRateLimitingOptions? rateLimitingOptions)
    {
      try
      {
        switch (rateLimitingOptions?.RateLimitingScheme)
        {
          case null:
          case RateLimitingScheme.NONE:
            Log.Debug($"No rate limiting scheme specified for API ID {apiId}, API instance ID {apiInstanceId}");
            break;
          case RateLimitingScheme.MAX_DEVICE_REQUESTS_IN_PROGRESS:
            Log.Debug($"Using rate limiting scheme {RateLimitingScheme.MAX_DEVICE_REQUESTS_IN_PROGRESS} for API ID {apiId}, API instance ID {apiInstanceId}");
            // This cast assumes the scheme value always matches the options subtype. A mismatch
            // throws InvalidCastException, which the catch below logs.
            MaxDeviceRequestsInProgressRateLimitingOptions deviceRateLimitingOptions = (MaxDeviceRequestsInProgressRateLimitingOptions) rateLimitingOptions;
            ConcurrencyLimiterOptions options = new()
            {
              PermitLimit = deviceRateLimitingOptions.MaxDeviceRequestsInProgress,
              QueueLimit = int.MaxValue,
              QueueProcessingOrder = QueueProcessingOrder.OldestFirst
            };

            RateLimiter maxDeviceRequestRateLimiter = deviceRateLimitingOptions.UseSharedLeaseClearing
              ? new ConcurrencyLimiterWithSharedLeaseClearing(options)
              : new ConcurrencyLimiter(options);
            
            // Add or update a rate limiter for this API instance
            RateLimitersPerApiInstance.AddOrUpdate(
              (apiId, apiInstanceId), 
              maxDeviceRequestRateLimiter, 
              (_, existingLimiter) =>
              {
                // Registering the same pair again disposes the old limiter, which cancels its
                // queued waiters. Under contention the update delegate can run more than once.
                existingLimiter.Dispose();
                return maxDeviceRequestRateLimiter;
              }
            );
            break;
          default:
            Log.Error($"Unrecognized rate limiting scheme {rateLimitingOptions.RateLimitingScheme} for API ID {apiId}, API instance ID {apiInstanceId}");
            break;
        }
      }
      catch (Exception ex)
      {
        Log.Error("Exception when adding rate limiting options during registration", ex);
      }
    }

    public void OnApiInstanceUnregister(string apiId, string apiInstanceId)
    {
      // Disposing after removal ends any pending acquisitions on that limiter.
      RateLimitersPerApiInstance.TryRemove((apiId, apiInstanceId), out RateLimiter? removedRateLimiter);
      removedRateLimiter?.Dispose();
    }

    /// <summary>
    /// Wraps a regular <see cref="ConcurrencyLimiter"/> and keeps the acquired leases in a queue, so that they can be
    /// released through manually signalled token returns instead of only by disposing them.
    /// </summary>
    private class ConcurrencyLimiterWithSharedLeaseClearing : RateLimiter
    {
      private readonly object _queueLock = new();

      /// <summary>
      /// Underlying "concurrency" limiter that handles all lease acquisitions by default.
      /// </summary>
      private ConcurrencyLimiter ConcurrencyLimiter { get; }

      /// <summary>
      /// Priority queue storing returnable leases sorted by number of permits
      /// </summary>
      private PriorityQueue<RateLimitLease, int> ReturnableLeaseQueue { get; } = new();

      private int NumReturnableTokens { get; set; }

      public ConcurrencyLimiterWithSharedLeaseClearing(ConcurrencyLimiterOptions options)
      {
        ConcurrencyLimiter = new ConcurrencyLimiter(options);
      }

      public void SignalTokenReturn()
      {
        lock (_queueLock)
        {
          NumReturnableTokens++;
          
          // Only the lease with the fewest permits is checked. Example: with queued leases needing
          // 2 and 3 permits, the first return does nothing, and the second return releases the
          // 2-permit lease and resets the count to 0.
          if (ReturnableLeaseQueue.TryPeek(out _, out int minNumPermitsRequired)
              && NumReturnableTokens >= minNumPermitsRequired
              && ReturnableLeaseQueue.TryDequeue(out RateLimitLease? lease, out minNumPermitsRequired))
          {
            // Returned tokens beyond what the smallest lease needed carry over to the next return.
            // At most one lease is released per call.
            NumReturnableTokens -= minNumPermitsRequired;
            lease.Dispose();
          }
        }
      }

      protected override async ValueTask<RateLimitLease> AcquireAsyncCore(int permitCount, CancellationToken cancellationToken)
      {
        RateLimitLease lease = await ConcurrencyLimiter.AcquireAsync(permitCount, cancellationToken).ConfigureAwait(false);

        // Add returnable items into their respective queue immediately after they are acquired, unless it is a failed acquisition
        if (lease.IsAcquired)
        {
          lock (_queueLock)
          {
            // Each lease is queued by its permit count, so smaller leases are released first.
            ReturnableLeaseQueue.Enqueue(lease, permitCount);
          }
        }

        // The wrapper does not pass Dispose through to the inner lease, so disposing it frees no
        // permits. Only SignalTokenReturn can release the inner lease.
        return new SharedClearingLease(lease);
      }

      protected override RateLimitLease AttemptAcquireCore(int permitCount)
      {
        RateLimitLease lease = ConcurrencyLimiter.AttemptAcquire(permitCount);

        // Add returnable items into their respective collection immediately after they are acquired, unless it is a failed acquisition
        if (lease.IsAcquired)
        {
          lock (_queueLock)
          {
            ReturnableLeaseQueue.Enqueue(lease, permitCount);
          }
        }

        return new SharedClearingLease(lease);
      }

      public override RateLimiterStatistics? GetStatistics() => ConcurrencyLimiter.GetStatistics();
      public override TimeSpan? IdleDuration => ConcurrencyLimiter.IdleDuration;

      /// <summary>
      /// Queued inner leases are not disposed here. Only the underlying limiter is disposed.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        ConcurrencyLimiter.Dispose();
      }

      protected override ValueTask DisposeAsyncCore() => ConcurrencyLimiter.DisposeAsync();

      private class SharedClearingLease(RateLimitLease innerLease) : RateLimitLease
      {
        private RateLimitLease InnerLease { get; } = innerLease;

        public override bool TryGetMetadata(string metadataName, out object? metadata) => InnerLease.TryGetMetadata(metadataName, out metadata);

        public override bool IsAcquired => InnerLease.IsAcquired;
        public override IEnumerable<string> MetadataNames => InnerLease.MetadataNames;
      }
    }
  }
}
