/*
 * Describes rate-limiting settings as a polymorphic options type whose concrete class reports its
 * scheme through a fixed override. The one scheme here caps device requests in progress and
 * carries a shared lease clearing switch.
 */
using System.Runtime.Serialization;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.RateLimiting;

/// <summary>
/// KnownType lets DataContract serialization resolve this subclass when a value is typed as the
/// base class.
/// </summary>
[KnownType(typeof(MaxDeviceRequestsInProgressRateLimitingOptions))]
public abstract class BaseRateLimitingOptions
{
    public abstract RateLimitingScheme RateLimitingScheme { get; }
}

public class MaxDeviceRequestsInProgressRateLimitingOptions : BaseRateLimitingOptions
{
    /// <summary>
    /// Private, so callers must use the two-argument constructor.
    /// </summary>
    private MaxDeviceRequestsInProgressRateLimitingOptions() {}

    public MaxDeviceRequestsInProgressRateLimitingOptions(int maxDeviceRequestsInProgress, bool useSharedLeaseClearing)
    {
        MaxDeviceRequestsInProgress = maxDeviceRequestsInProgress;
        UseSharedLeaseClearing = useSharedLeaseClearing;
    }

    public override RateLimitingScheme RateLimitingScheme => RateLimitingScheme.MaxDeviceRequestsInProgress;

    public int MaxDeviceRequestsInProgress { get; set; }

    public bool UseSharedLeaseClearing { get; set; }
}
