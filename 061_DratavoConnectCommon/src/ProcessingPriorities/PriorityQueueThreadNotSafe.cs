/*
 * Keeps one FIFO queue per Priorities value. The parameterless Dequeue and TryPeek both serve the
 * lowest non-empty array index first. ToIndex maps a priority to its slot by subtracting 1 from
 * its byte value, and FromIndex reverses this for the items it returns. ItemsCount is raised on
 * every enqueue and lowered on every successful dequeue. The class does no locking itself;
 * SingleReaderBlockingPriorityQueue wraps it in a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Dratavo.Connect.Common.Diagnostics;
using Serilog;

namespace Dratavo.Connect.Common.ProcessingPriorities
{
    /// <summary>
    /// Represents a priority queue that is not thread-safe, keeping one queue per priority.
    /// </summary>
    public class PriorityQueueThreadNotSafe<T>
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Queue<T>[] queues;
        public int ItemsCount { get; private set; }
        public bool Any => ItemsCount > 0;

        public PriorityQueueThreadNotSafe()
        {
            // The array gets one slot per declared value, and each slot is filled through ToIndex,
            // so a value outside 1..N shares the default priority's queue.
            var priorities = System.Enum.GetValues(typeof(Priorities));
            // intentionally shifting enum values by 1
            queues = new Queue<T>[priorities.Length];

            foreach (Priorities priority in priorities)
            {
                var index = ToIndex(priority);
                queues[index] = new Queue<T>();
            }
        }

        public void Enqueue(T item, Priorities priority)
        {
            var queueIndex = ToIndex(priority);
            queues[queueIndex].Enqueue(item);
            ItemsCount++;
        }

        /// <summary>
        /// Try to get and remember if item exist within queue    
        /// </summary>
        public virtual bool TryPeek(out PriorityQueueItem<T> resultItem)
        {
            // ItemsCount lets an empty queue answer at once, without scanning the per-priority
            // queues.
            if (ItemsCount == 0)
            {
                resultItem = default;
                return false;
            }

            // The scan starts at index 0, so the priority with the smallest byte value wins; the
            // item stays in its queue.
            for (var i = 0; i < queues.Length; i++)
            {
                if (queues[i].TryPeek(out var item))
                {
                    var itemPriority = FromIndex(i);
                    resultItem = new PriorityQueueItem<T>(item, itemPriority);
                    return true;
                }
            }

            resultItem = default;
            return false;
        }

        /// <summary>
        /// Takes only from the named priority's queue. If that queue is empty, it returns
        /// default(T) and leaves ItemsCount unchanged.
        /// </summary>
        public T Dequeue(Priorities priority)
        { 
            var queueIndex = ToIndex(priority);
            if (queues[queueIndex].TryDequeue(out var item))
            {
                ItemsCount--;
                return item;
            }

            return default;
        }

        /// <summary>
        /// Dequeue an item and priority if exist within queue 
        /// </summary>
        public PriorityQueueItem<T> Dequeue()
        {
            for (var i = 0; i < queues.Length; i++)
            {
                if (queues[i].TryDequeue(out var item))
                {
                    var itemPriority = FromIndex(i);
                    ItemsCount--;
                    return new PriorityQueueItem<T>(item, itemPriority);
                }
            }

            // Reached only when every queue is empty, so callers get a default PriorityQueueItem
            // rather than an exception.
            return default;
        }

        public DiagnosticReport GetDiagnosticReport(
            Func<int, T, DiagnosticReport> itemReportBuilder)
        {
            var report = new DiagnosticReport("PriorityQueue");
            // Size reports the full count, but at most 10 items per priority are passed to
            // itemReportBuilder, each with its position 0 to 9.
            report.Properties["Size"] = ItemsCount;

            foreach (var priority in System.Enum.GetValues(typeof(Priorities)).Cast<Priorities>())
            {
                var queueReport = new DiagnosticReport($"Queue_{priority}");
                report.InnerReports.Add(queueReport);
                var queueIndex = ToIndex(priority);
                var queue = queues[queueIndex];

                queueReport.Properties["Priority"] = priority;
                queueReport.Properties["Size"] = queue.Count;

                var index = 0;

                foreach (var item in queue)
                {
                    if (index == 10)
                    {
                        break;
                    }

                    var itemReport = itemReportBuilder(index, item);
                    queueReport.InnerReports.Add(itemReport);
                    index++;
                }
            }

            return report;
        }

        private int ToIndex(Priorities priority)
        {
            //to avoid 0 index array
            var index = (byte)priority - 1;

            // A byte value of 0 gives -1, and a value beyond the array length gives an index past
            // the end. Both go to PriorityDefault.Value's slot and are logged at debug level.
            if (index < 0 || index >= queues.Length)
            {
                Log.Debug("Unknown priority value {Priority} was changed to default {Value}", (int)(byte)priority, (int)(byte)PriorityDefault.Value);
                index = (byte)PriorityDefault.Value - 1;
            }

            return index;
        }
        
        /// <summary>
        /// Inverse of ToIndex for in-range slots: index 0 becomes the value whose byte is 1.
        /// </summary>
        private Priorities FromIndex(int index)
        {
            // skip default priority
            return (Priorities)(byte)(index + 1);
        }
    }
}
