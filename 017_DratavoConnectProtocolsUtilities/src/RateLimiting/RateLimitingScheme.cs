namespace Dratavo.Connect.Protocols.Utilities.PACommon.RateLimiting
{
    /// <summary>
    /// Type of rate limiting scheme, eg. "None", "MaxDeviceRequestsInProgress", etc.
    /// </summary>
    public enum RateLimitingScheme
    {
        None,
        MaxDeviceRequestsInProgress
    }
}
