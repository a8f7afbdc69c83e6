/*
 * Names the "Common" rate limit policy used by the webhook controllers' EnableRateLimiting
 * attributes, and lists it as an existing policy with its flag false.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.ApiRateLimit;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Webhook.ApiRateLimit
{
    public class ApiRateLimitHelper
    {
        public const string Common = nameof(Common);

        public static readonly IEnumerable<ExistingRatePolicyInfo> ExistingRateLimitationPolicies = [
            new ExistingRatePolicyInfo(Common, false),
        ];
    }
}
