namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{
    /// <summary>
    /// Converts ConnectionInfoto a string safly, can be useful in dubugging and logging.
    /// </summary>
    public static class ConnectionInfoToStringHelper
    {

        /// <summary>
        /// Converts ConnectionInfo to a string.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string ToStringSafe(this IConnectionInfo info)
        {
            // Returns a placeholder so that logging a null connection never throws.
            if (info == null)
            {
                return "undefined";
            }
            // Prints the address and port, for example "?:-1" for the default instance.
            return $"{info.ServerAddr}:{info.ServerPort}";
        }

    }
}
