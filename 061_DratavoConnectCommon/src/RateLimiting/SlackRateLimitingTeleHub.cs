namespace Dratavo.Connect.Common.RateLimiting
{
    /// <summary>
    /// Telemetry hub that reports Slack rate limiting under the id SlackRateLimiting.
    /// </summary>
    public class SlackRateLimitingTeleHub : RateLimitingTeleHub
    {
        /// <summary>
        /// The hub static id.
        /// </summary>
        public const string SpecificHubId = "SlackRateLimiting";

        public override string Id { get; } = SpecificHubId;
    }
}
