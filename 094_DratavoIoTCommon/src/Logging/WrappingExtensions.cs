/*
 * Turns either a Serilog logger or a Microsoft.Extensions.Logging logger into an ILogWrapper,
 * choosing SerilogWrapper or LoggerWrapper by the logger's type; the factory helpers create a
 * logger for a type and wrap it.
 */
using Microsoft.Extensions.Logging;

using Serilog;

using System;

namespace Dratavo.IoT.Common.Logging
{
	public static class WrappingExtensions
	{
		public static ILogWrapper Wrap(this Serilog.ILogger logger) => new SerilogWrapper(logger);
		public static ILogWrapper Wrap(this Microsoft.Extensions.Logging.ILogger logger) => new LoggerWrapper(logger);

		public static ILogWrapper CreateLogWrapper<T>(this ILoggerFactory loggerFactory) => loggerFactory.CreateLogger<T>().Wrap();
		public static ILogWrapper CreateLogWrapper(this ILoggerFactory loggerFactory, Type type) => loggerFactory.CreateLogger(type).Wrap();
	}
}
