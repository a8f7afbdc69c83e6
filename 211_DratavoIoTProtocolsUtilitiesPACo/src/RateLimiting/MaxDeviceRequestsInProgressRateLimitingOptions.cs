/*
 * Settings for the scheme that caps requests in progress per device; the scheme property always
 * returns that value.
 */
namespace Dratavo.IoT.Protocols.Utilities.PACommon.RateLimiting;

public class MaxDeviceRequestsInProgressRateLimitingOptions : BaseRateLimitingOptions
{
    /// <summary>
    /// Being private, this empty constructor leaves callers only the two-argument one.
    /// </summary>
    private MaxDeviceRequestsInProgressRateLimitingOptions()
    {
    }

    /// <summary>
    /// Stores both values exactly as given, with no range check on the count.
    /// </summary>
    public MaxDeviceRequestsInProgressRateLimitingOptions(int maxDeviceRequestsInProgress, bool useSharedLeaseClearing)
    {
        MaxDeviceRequestsInProgress = maxDeviceRequestsInProgress;
        UseSharedLeaseClearing = useSharedLeaseClearing;
    }

    public override RateLimitingScheme RateLimitingScheme => RateLimitingScheme.MaxDeviceRequestsInProgress;

    public int MaxDeviceRequestsInProgress { get; set; }

    public bool UseSharedLeaseClearing { get; set; }
}
