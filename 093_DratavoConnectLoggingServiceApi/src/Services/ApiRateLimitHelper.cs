/*
 * Lists the rate-limit policies this API knows: one entry, named by the Common constant and
 * created with false as its second argument.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.ApiRateLimit;

namespace Dratavo.Connect.LoggingService.Api.Services
{
    public class ApiRateLimitHelper
    {
        public const string Common = "Common";

        public static readonly IEnumerable<ExistingRatePolicyInfo> ExistingRateLimitationPolicies = new ExistingRatePolicyInfo[]
        {
            new(Common, false)
        };
    }
}
