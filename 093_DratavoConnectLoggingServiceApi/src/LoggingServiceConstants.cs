/*
 * Holds the app config path for the self-hosted logging service and the request body size cap.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;
namespace Dratavo.Connect.LoggingService.Api
{
    /// <summary> Logging service constants. </summary>
    public class LoggingServiceConstants
    {
        public static string AppConfigPath = Paths.GetPathForAppConfigJson(ComponentType.LoggingService.ToString() + ".SelfHost");

        /// <summary>
        /// 2147483648 bytes is 2 GiB, one above int.MaxValue, so it needs a long.
        /// </summary>
        public const long MaxRequestBodySizeBytes = 2147483648;
    }
}
