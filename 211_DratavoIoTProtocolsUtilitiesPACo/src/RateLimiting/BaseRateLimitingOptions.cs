/*
 * Abstract rate-limiting settings where each subclass names its scheme; KnownType lets
 * data-contract serialization recognize the listed subclass.
 */
using System.Runtime.Serialization;

namespace Dratavo.IoT.Protocols.Utilities.PACommon.RateLimiting;

[KnownType(typeof(MaxDeviceRequestsInProgressRateLimitingOptions))]
public abstract class BaseRateLimitingOptions
{
    public abstract RateLimitingScheme RateLimitingScheme { get; }
}
