using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.FileStoreModels;

namespace Dratavo.Connect.FileStoreService.Options;

/// <summary>
/// Settings written to the ApplicationConfigs table when their key is missing there.
/// </summary>
public static class FileStoreOptionsDefault
{
    public static readonly Dictionary<string, string> Configs = new()
    {
        [FileStoreCommonConstants.RootFolderConfigName] = FileStoreCommonConstants.RootFolderNameDefault,
        [FileStoreCommonConstants.HttpsPortConfigName] = FileStoreCommonConstants.DefaultHttpsPort.ToString(),
        [FileStoreCommonConstants.HttpPortConfigName] = FileStoreCommonConstants.DefaultHttpPort.ToString(),
        [FileStoreCommonConstants.UseCertificateFromTrustStore] = "false",
        ["KeepAlive"] = "130",
        // The two policies the controllers name: Common for every call, FileStoreIo for file transfers.
        ["apiRateLimit"] = """{"LogDetectedIPs":false,"LimitersChains":{"Common":{"Limiters":[{"TypeId":"FixedWindowRateLimiter","RequestsProcessingThreshold":20000,"WindowDurationMs":10000,"MaxQueuedPendingRequests":20000}]},"FileStoreIo":{"Limiters":[{"TypeId":"ConcurrencyLimiter","RequestsProcessingThreshold":10000,"MaxQueuedPendingRequests":20000}]}}}""",
    };
}
