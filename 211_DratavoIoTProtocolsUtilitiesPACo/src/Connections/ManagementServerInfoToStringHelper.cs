namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{
    /// <summary>
    /// Converts ManagementServerInfo to a string.
    /// </summary>
    public static class ManagementServerInfoToStringHelper
    {

        /// <summary>
        /// Converts ManagementServerInfo to a string.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string ToStringSafe(this ManagementServerInfo info)
        {
            // The null check keeps logging from throwing when no server is set.
            return info?.ToString() ?? "null";
        }

    }
}
