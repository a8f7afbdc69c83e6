/*
 * Lists the rate-limiting schemes; None, value 0, is the enum's default.
 */
namespace Dratavo.IoT.Protocols.Utilities.PACommon.RateLimiting;

public enum RateLimitingScheme
{
    None,
    MaxDeviceRequestsInProgress
}
