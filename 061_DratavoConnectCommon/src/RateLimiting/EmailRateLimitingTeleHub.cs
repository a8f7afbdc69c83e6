namespace Dratavo.Connect.Common.RateLimiting
{
    /// <summary>
    /// Telemetry hub that reports e-mail rate limiting under the id EmailRateLimiting.
    /// </summary>
    public class EmailRateLimitingTeleHub : RateLimitingTeleHub
    {
        /// <summary>
        /// The hub static id.
        /// </summary>
        public const string SpecificHubId = "EmailRateLimiting";

        public override string Id { get; } = SpecificHubId;
    }
}
