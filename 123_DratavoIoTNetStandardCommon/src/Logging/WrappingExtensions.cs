using Microsoft.Extensions.Logging;

namespace Dratavo.IoT.NetStandardCommon.Logging
{
    public static class WrappingExtensions
    {
        public static ILogWrapper Wrap(this log4net.ILog logger) => new Log4NetWrapper(logger);

        public static ILogWrapper Wrap(this NLog.ILogger logger) => new NLogWrapper(logger);
        public static ILogWrapper Wrap(this Microsoft.Extensions.Logging.ILogger logger) => new LoggerWrapper(logger);

        public static ILogWrapper CreateLogWrapper<T>(this ILoggerFactory loggerFactory) => loggerFactory.CreateLogger<T>().Wrap();

        public static ILogWrapper CreateLogWrapper(this ILoggerFactory loggerFactory, System.Type type) => loggerFactory.CreateLogger(type).Wrap();
    }
}
