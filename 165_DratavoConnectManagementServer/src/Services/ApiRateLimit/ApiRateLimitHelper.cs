/*
 * Names three rate-limit policies after their own constant names and exposes them as a static list
 * of ExistingRatePolicyInfo entries, each constructed with false as its second argument.
 */
using Dratavo.Connect.Common.ApiRateLimit;

namespace Dratavo.Connect.ManagementServer.Services.ApiRateLimit
{
    /// <summary>
    /// Helper methods for API rate limiting.
    /// </summary>
    public class ApiRateLimitHelper
    {
        public const string Common = nameof(Common);
        public const string Authentication = nameof(Authentication);
        public const string FileStoreIo = nameof(FileStoreIo);

        public static readonly IEnumerable<ExistingRatePolicyInfo> ExistingRateLimitationPolicies =
        [
            new(Common, false),
            new(Authentication, false),
            new(FileStoreIo, false)
        ];
    }
}
