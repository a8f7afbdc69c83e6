/*
 * Adapts Serilog and Microsoft.Extensions.Logging loggers to ILogWrapper, so code that takes an
 * ILogWrapper can log through either library.
 */
using System;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;

namespace Dratavo.Connect.Common.Logging;

/// <summary>
/// Contains extension methods that wrap Serilog and Microsoft loggers in an ILogWrapper.
/// </summary>
public static class WrappingExtensions
{
    public static ILogWrapper Wrap(this Serilog.ILogger logger)
    {
        return new SerilogWrapper(logger);
    }

    public static ILogWrapper Wrap(this Microsoft.Extensions.Logging.ILogger logger)
    {
        return new LoggerWrapper(logger);
    }

    public static ILogWrapper CreateLogWrapper<T>(this ILoggerFactory loggerFactory)
    {
        // CreateLogger<T> names the logger's category after T, and the wrapper then forwards to
        // that logger.
        return loggerFactory.CreateLogger<T>().Wrap();
    }

    public static ILogWrapper CreateLogWrapper(this ILoggerFactory loggerFactory, Type type)
    {
        return loggerFactory.CreateLogger(type).Wrap();
    }
}
