/*
 * Priority queue for single-threaded use, with one FIFO Queue per Priorities member stored at
 * index (value - 1). Dequeue and TryPeek scan from index 0 upward, so Highest is served before
 * Normal and Normal before Maintenance, while order within one priority is first in, first out.
 * ItemsCount tracks the total across all queues. Any priority value outside the defined range is
 * stored as PriorityDefault.Value.
 */
using System;
using System.Collections.Generic;

using Serilog;

using Dratavo.IoT.Common.Diagnostics;

namespace Dratavo.IoT.Common.ProcessingPriorities;

/// <summary>
/// A default instance has Priority 0, which is no defined member; the queue returns such an
/// instance when it has nothing to give.
/// </summary>
public struct PriorityQueueItem<TItem>
{
    public TItem Item;
    public Priorities Priority;

    public PriorityQueueItem(TItem item, Priorities priority)
    {
        Item = item;
        Priority = priority;
    }
}

public class PriorityQueueThreadNotSafe<T>
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly Queue<T>[] queues;

    public int ItemsCount
    {
        get;
        private set;
    }

    public bool Any => ItemsCount > 0;

    public PriorityQueueThreadNotSafe()
    {
        // The array size is the member count, three here, which assumes the values run 1..n
        // without gaps for ToIndex to fit.
        var priorities = Enum.GetValues(typeof(Priorities));
        queues = new Queue<T>[priorities.Length];
        foreach (Priorities priority in priorities)
        {
            int index = ToIndex(priority);
            queues[index] = new Queue<T>();
        }
    }

    public void Enqueue(T item, Priorities priority)
    {
        var index = ToIndex(priority);
        queues[index].Enqueue(item);
        ItemsCount++;
    }

    public virtual bool TryPeek(out PriorityQueueItem<T> resultItem)
    {
        // Checking the count first skips the scan when the queue is empty.
        if (ItemsCount == 0)
        {
            resultItem = new PriorityQueueItem<T>();
            return false;
        }
        for (var i = 0; i < queues.Length; i++)
        {
            if (queues[i].TryPeek(out var item))
            {
                var priority = FromIndex(i);
                resultItem = new PriorityQueueItem<T>(item, priority);
                return true;
            }
        }
        resultItem = new PriorityQueueItem<T>();
        return false;
    }

    /// <summary>
    /// If that priority's queue is empty, this returns default(T) and leaves ItemsCount unchanged,
    /// which callers cannot tell apart from a stored default value.
    /// </summary>
    public T Dequeue(Priorities priority)
    {
        var index = ToIndex(priority);
        if (queues[index].TryDequeue(out var item))
        {
            ItemsCount--;
            return item;
        }
        return default;
    }

    public PriorityQueueItem<T> Dequeue()
    {
        for (var i = 0; i < queues.Length; i++)
        {
            if (queues[i].TryDequeue(out var item))
            {
                var priority = FromIndex(i);
                ItemsCount--;
                return new PriorityQueueItem<T>(item, priority);
            }
        }
        // Reached only when every queue is empty, so the result has Priority 0 and a default Item.
        return new PriorityQueueItem<T>();
    }

    /// <summary>
    /// Size reports each queue's full count, but only its first 10 items, in dequeue order, get an
    /// item report built by the callback.
    /// </summary>
    public DiagnosticReport GetDiagnosticReport(Func<int, T, DiagnosticReport> itemReportBuilder)
    {
        const int queueItemsInReportLimit = 10;

        var queueReport = new DiagnosticReport("PriorityQueue");
        queueReport.Properties["Size"] = ItemsCount;
        foreach (Priorities priority in Enum.GetValues(typeof(Priorities)))
        {
            var priorityReport = new DiagnosticReport($"Queue_{priority}");
            queueReport.InnerReports.Add(priorityReport);
            var index = ToIndex(priority);
            var queue = queues[index];
            priorityReport.Properties["Priority"] = priority;
            priorityReport.Properties["Size"] = queue.Count;

            var i = 0;
            foreach (var item in queue)
            {
                if (i == queueItemsInReportLimit)
                {
                    break;
                }

                var itemReport = itemReportBuilder(i, item);
                priorityReport.InnerReports.Add(itemReport);
                i++;
            }
        }
        return queueReport;
    }

    private int ToIndex(Priorities priority)
    {
        // The byte value minus one is an int, so (Priorities)0 gives -1 and (Priorities)7 gives 6;
        // both fall outside 0..2 and map to Maintenance at index 2.
        var index = (byte)priority - 1;
        if ((index < 0) || (index >= queues.Length))
        {
            Log.Debug("Unknown priority value {Priority} was changed to default {Value}", (int)(byte)priority, (int)(byte)PriorityDefault.Value);
            index = (byte)PriorityDefault.Value - 1;
        }
        return index;
    }

    /// <summary>
    /// Inverse of ToIndex: index 0 becomes Highest (1).
    /// </summary>
    private Priorities FromIndex(int index) {  return (Priorities)(byte)(index + 1); }
}
