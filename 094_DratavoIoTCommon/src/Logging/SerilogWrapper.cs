/*
 * Adapts a Serilog logger to the ILogWrapper interface, forwarding each level to the matching
 * Serilog method. Plain string overloads pass straight through and leave filtering to Serilog,
 * while the interpolated-handler overloads check the level first and only then turn the handler
 * into a string.
 */
using Serilog;

using System;
using System.Runtime.CompilerServices;

namespace Dratavo.IoT.Common.Logging
{
	public class SerilogWrapper : ILogWrapper
	{
		private readonly ILogger internalLogger;
		public SerilogWrapper(ILogger internalLogger)
		{
			this.internalLogger = internalLogger;
		}

		public void Debug(string message) => internalLogger.Debug(message);
		/// <summary>
		/// The handler arrives already formatted; when Debug is off the text is dropped, and when
		/// it is on ToStringAndClear produces the message and releases the handler's buffer, so the
		/// handler must not be used again afterwards.
		/// </summary>
		public void Debug(DefaultInterpolatedStringHandler handler)
		{
			if (IsDebugEnabled)
			{
				internalLogger.Debug(handler.ToStringAndClear());
			}
		}
		/// <summary>
		/// Serilog takes the exception before the message, so the arguments are swapped when
		/// forwarding.
		/// </summary>
		public void Debug(string message, Exception ex) => internalLogger.Debug(ex, message);
		public void Debug(DefaultInterpolatedStringHandler handler, Exception ex)
		{
			if (IsDebugEnabled)
			{
				internalLogger.Debug(ex, handler.ToStringAndClear());
			}
		}

		public void Error(string message) => internalLogger.Error(message);
		public void Error(DefaultInterpolatedStringHandler handler)
		{
			if (IsErrorEnabled)
			{
				internalLogger.Error(handler.ToStringAndClear());
			}
		}
		public void Error(string message, Exception ex) => internalLogger.Error(ex, message);
		public void Error(DefaultInterpolatedStringHandler handler, Exception ex)
		{
			if (IsErrorEnabled)
			{
				internalLogger.Error(ex, handler.ToStringAndClear());
			}
		}

		public void Fatal(string message) => internalLogger.Fatal(message);
		public void Fatal(DefaultInterpolatedStringHandler handler)
		{
			if (IsFatalEnabled)
			{
				internalLogger.Fatal(handler.ToStringAndClear());
			}
		}
		public void Fatal(string message, Exception ex) => internalLogger.Fatal(ex, message);
		public void Fatal(DefaultInterpolatedStringHandler handler, Exception ex)
		{
			if (IsFatalEnabled)
			{
				internalLogger.Fatal(ex, handler.ToStringAndClear());
			}
		}

		/// <summary>
		/// Info and Warn map to Serilog's Information and Warning levels; Info has no exception
		/// overload here.
		/// </summary>
		public void Info(string message) => internalLogger.Information(message);
		public void Info(DefaultInterpolatedStringHandler handler)
		{
			if (IsInfoEnabled)
			{
				internalLogger.Information(handler.ToStringAndClear());
			}
		}

		public void Warn(string message) => internalLogger.Warning(message);
		public void Warn(DefaultInterpolatedStringHandler handler)
		{
			if (IsWarnEnabled)
			{
				internalLogger.Warning(handler.ToStringAndClear());
			}
		}
		public void Warn(string message, Exception ex) => internalLogger.Warning(ex, message);
		public void Warn(DefaultInterpolatedStringHandler handler, Exception ex)
		{
			if (IsWarnEnabled)
			{
				internalLogger.Warning(ex, handler.ToStringAndClear());
			}
		}

		/// <summary>
		/// Each property asks the wrapped logger on every access, so the answer follows its current
		/// level rather than a value cached here.
		/// </summary>
		public bool IsDebugEnabled => internalLogger.IsEnabled(Serilog.Events.LogEventLevel.Debug);
		public bool IsInfoEnabled => internalLogger.IsEnabled(Serilog.Events.LogEventLevel.Information);
		public bool IsWarnEnabled => internalLogger.IsEnabled(Serilog.Events.LogEventLevel.Warning);
		public bool IsErrorEnabled => internalLogger.IsEnabled(Serilog.Events.LogEventLevel.Error);
		public bool IsFatalEnabled => internalLogger.IsEnabled(Serilog.Events.LogEventLevel.Fatal);
	}
}
