using Serilog;

using Dratavo.IoT.Common.Extensions;

using System;
using System.Collections.Generic;
using System.Threading;

namespace Dratavo.IoT.Common.Logging
{
	/// <summary>
	/// Groups identical error messages and logs each one once per window with its repeat count,
	/// instead of once per occurrence. The message text is the grouping key.
	/// </summary>
	public class ThrottledErrorLogger
	{
		private int delaySec;
		private Timer cleanupTimer;
		private ILogger logger;

		private Dictionary<string, MessageInfo> logHistory =
			new Dictionary<string, MessageInfo>();
		private object locker = new object();

		/// <summary>
		/// delaySec is the window length; with the default of 60, the timer fires every 61000 ms.
		/// </summary>
		public ThrottledErrorLogger(ILogger logger, int delaySec = 60)
		{
			this.logger = logger;
			this.delaySec = delaySec;
		}

		public void TryReportError(string message)
		{
			lock (locker)
			{
				// add a new record or retrieve the existing one and increase counter to level up
				MessageInfo record = logHistory.GetOrAdd(message, i => new MessageInfo());

				record.Count++;

				// Window is started immediately at failure (when no level ups have happened) and
				// will last else for 'delaySec' seconds. During that window, all the failures
				// will be level up. Once window is over, logger moves to log all of the recorded warnings
				// and start over.
				// This algorithm will allow to catch repeating messages up to delaySec seconds. Then, logger will forget about
				// all the repetitions count and will log that error again with new counter.
				if (cleanupTimer is null)
				{
					// One timer serves all messages and fires every delaySec+1 seconds. Each
					// message's window starts when that message is first recorded, so it is
					// reported on the first tick after delaySec has passed, which can be up to
					// almost two intervals later.
					cleanupTimer = new Timer(CleanupTimerHandler,
						null,
						1000 * (1 + delaySec),
						1000 * (1 + delaySec));
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread; it takes the same lock as TryReportError so counts cannot
		/// change while entries are reported.
		/// </summary>
		private void CleanupTimerHandler(object state)
		{
			try
			{
				lock (locker)
				{
					DateTimeOffset now = DateTimeOffset.UtcNow;
					DateTimeOffset border = now.AddSeconds(-1 * delaySec);

					foreach (var item in logHistory)
					{
						if (item.Value.StartWindowTime <= border)
						{
							logger.Error("{err} (happened {n} times during last {x} second)", item.Key, item.Value.Count, (int)(now - item.Value.StartWindowTime).TotalSeconds);
							// Removing from the dictionary while enumerating it is allowed on .NET
							// Core 3.0 and later.
							logHistory.Remove(item.Key);
						}
					}

					// Stops the timer once nothing is pending; the next error creates a new one.
					if (logHistory.Count == 0)
					{
						cleanupTimer.Dispose();
						cleanupTimer = null;
					}
				}
			}
			catch (Exception ex)
			{
				// Clears outside the lock and drops pending counts without reporting them, so the
				// next occurrences start new windows.
				logHistory.Clear();

				logger.Error(ex, "Failed to process cleanup handler of throttled error logger");
			}
		}

		/// <summary>
		/// The window starts when the entry is created, that is, at the first occurrence of the
		/// message.
		/// </summary>
		private class MessageInfo
		{
			public long Count;
			public DateTimeOffset StartWindowTime = DateTimeOffset.UtcNow;
		}
	}
}
