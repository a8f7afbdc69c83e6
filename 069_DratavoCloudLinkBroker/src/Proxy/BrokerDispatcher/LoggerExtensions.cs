/*
 * Trace-level helpers that log a method name on entry, either alone or with name/value argument
 * pairs.
 */
using Microsoft.Extensions.Logging;

namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher;

public static class LoggerExtensions
{
    public static void LogMethodEntry(this ILogger logger, string methodName)
    {
        logger.LogTrace("Invoking [{methodName}] with no arguments.", methodName);
    }

    /// <summary>
    /// The whole tuple array fills the single {args} placeholder.
    /// </summary>
    public static void LogMethodEntry(this ILogger logger, string methodName, params (string name, string value)[] args)
    {
        logger.LogTrace("Invoking [{methodName}] with arguments [{args}]", methodName, args);
    }
}
