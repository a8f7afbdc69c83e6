/*
 * Collects partition ids for rejected requests and, if enabled, for every request seen, then logs
 * each kind in one batch about a minute after the first report. Each report adds its id to a
 * capped set under a lock. The first report after an idle period starts a one-shot timer. When the
 * timer fires, the handler swaps both sets for empty ones, disposes the timer and clears the
 * started flag, so the next report opens a new cycle. It then writes the log entries outside the
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;

namespace Dratavo.Connect.Common.ApiRateLimit 
{
	public class DelayedPartitionInfoReporter : IDelayedPartitionInfoReporter
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

		/// <summary>
		/// Each set stops growing at 25 distinct ids, so the count written to the log is the number
		/// of distinct ids kept and is never above 25.
		/// </summary>
		private const int MaxPartitionsToLog = 25;
		/// <summary>
		/// Delay of 60 000 ms from the first report in a cycle to the batch log.
		/// </summary>
		private const int ReportDelayMs = 60 * 1000;

		private HashSet<string> droppedPartitions = new();
		/// <summary>
		/// Stays empty when the constructor flag is false, because ReportPartitionDetected returns
		/// early.
		/// </summary>
		private HashSet<string> detectedPartitions = new();
		private object syncObj = new();
		private bool logDetectedPartitions;

		private bool timerStarted = false;
		private System.Threading.Timer? reportTimer;

		public DelayedPartitionInfoReporter(bool logDetectedPartitions)
		{
			this.logDetectedPartitions = logDetectedPartitions;
		}

		public void ReportConnectionDropped(string partitionId)
		{
			AddToCollectionInternal(partitionId, droppedPartitions);
		}

		public void ReportPartitionDetected(string partitionId)
		{
			if(!logDetectedPartitions)
				return;

			AddToCollectionInternal(partitionId, detectedPartitions);
		}

		private void AddToCollectionInternal(string partitionId, HashSet<string> collection)
		{
			lock (syncObj)
			{
				// Once a set holds 25 ids, further ids are dropped, but a timer is still started
				// below. A duplicate id does not change the set.
				if (collection.Count < MaxPartitionsToLog)
				{
					collection.Add(partitionId);
				}
				// Only one timer exists per cycle; the flag is reset only by ReportTimerHandler.
				if (!timerStarted)
				{
					timerStarted = true;
					// A period of Timeout.Infinite makes the callback run once, after
					// ReportDelayMs.
					reportTimer = new System.Threading.Timer(ReportTimerHandler, null, ReportDelayMs, System.Threading.Timeout.Infinite);
				}
			}
		}

		private void ReportTimerHandler(object? state)
		{
			HashSet<string> droppedPartitionsLocal;
			HashSet<string>? detectedPartitionsLocal = null;
			// The swap happens under the same lock the reporters use, so an id reported during
			// logging lands in the new set and starts the next cycle's timer.
			lock (syncObj)
			{
				droppedPartitionsLocal = this.droppedPartitions;
				droppedPartitions = new HashSet<string>();
				if (logDetectedPartitions)
				{
					detectedPartitionsLocal = this.detectedPartitions;
					detectedPartitions = new HashSet<string>();
				}
				timerStarted = false;
				reportTimer!.Dispose();
				reportTimer = null;
			}

				// Logging runs on the local copies after the lock is released, so reporters are
				// not blocked while the log entries are written.
				if (droppedPartitionsLocal.Any())
		    {
			    Log.Error("During last {ReportDelayMs} ms it was dropped {droppedConnectionsLocalCount} connections. First {MaxDroppedPartitionsToLog} partitions are {@droppedPartitionsLocal}", ReportDelayMs, droppedPartitionsLocal.Count, MaxPartitionsToLog, droppedPartitionsLocal);
				}
				if (logDetectedPartitions 
						&& detectedPartitionsLocal != null 
						&& detectedPartitionsLocal.Any())
		    {
			    Log.Information("During last {ReportDelayMs} ms it was detected {detectedPartitionsLocalCount} connections. First {MaxDroppedPartitionsToLog} partitions are {@detectedPartitionsLocal}", ReportDelayMs, detectedPartitionsLocal.Count, MaxPartitionsToLog, detectedPartitionsLocal);
				}
		}
	}
}
