/*
 * Holds the upload size cap and the config path built from the LoggingService component name plus
 * ".SelfHost".
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.LoggingService.Api
{
    public class LoggingServiceConstants
    {
        /// <summary>
        /// 2^31 bytes, one more than int.MaxValue, so it needs a long.
        /// </summary>
        public const long MaxRequestBodySizeBytes = 2147483648; //2GB

        public static string AppConfigPath = Paths.GetPathForAppConfigJson($"{ComponentType.LoggingService}.SelfHost");
    }
}
