namespace Dratavo.Connect.Common.RateLimiting
{
    /// <summary>
    /// Telemetry hub that reports SMS rate limiting under the id SmsRateLimiting.
    /// </summary>
    public class SmsRateLimitingTeleHub : RateLimitingTeleHub
    {
        /// <summary>
        /// The hub static id.
        /// </summary>
        public const string SpecificHubId = "SmsRateLimiting";

        public override string Id { get; } = SpecificHubId;
    }
}
