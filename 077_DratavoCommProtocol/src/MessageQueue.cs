using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Received messages waiting to be processed, taken by priority by a set of worker threads.
    /// Workers run with a synchronization context that queues continuations of asynchronous message
    /// processing back here as local task messages.
    /// </summary>
    public sealed class MessageQueue
    {
        private const int IdleTimeoutMilliseconds = 10000;

        internal readonly SynchronizationContext _context;
        private readonly Func<Message, Task> process;
        private readonly ConcurrentPriorityQueue<Message> queue = new ConcurrentPriorityQueue<Message>();
        private CancellationTokenSource cancellation = new CancellationTokenSource();
        private int threads;
        private int idle;
        private int waiters;

        internal MessageQueue(Func<Message, Task> process)
        {
            this.process = process;
            _context = new MessageSynchronizationContext(new MessageTaskScheduler(this));
        }

        /// <summary>
        /// Workers kept even when idle.
        /// </summary>
        public int MinThreads { get; set; } = 1;

        /// <summary>
        /// Workers started while all others are busy.
        /// </summary>
        public int MaxThreads { get; set; } = Environment.ProcessorCount;

        /// <summary>
        /// Extra workers allowed beyond <see cref="MaxThreads"/> while workers block waiting for
        /// replies.
        /// </summary>
        public int MaxBurstThreads { get; set; } = Environment.ProcessorCount;

        public MessageQueueMetrics Metrics { get; } = new MessageQueueMetrics();

        /// <summary>
        /// Cancelled when the queue stops.
        /// </summary>
        public CancellationToken Cancellation => cancellation.Token;

        public void Start()
        {
            if (cancellation.IsCancellationRequested)
            {
                cancellation = new CancellationTokenSource();
            }
            Metrics.Start();
            for (int i = Volatile.Read(ref threads); i < Math.Max(1, MinThreads); i++)
            {
                StartWorker();
            }
        }

        public void Stop()
        {
            cancellation.Cancel();
            queue.Clear();
            Metrics.Stop();
        }

        /// <summary>
        /// Queues a message; false when the queue refused it.
        /// </summary>
        public bool Enqueue(Message message)
        {
            if (!queue.Enqueue(message))
            {
                Log.Error($"MessageQueue: message dropped: {message}");
                return false;
            }
            UpdateQueueMetrics();
            int limit = MaxThreads + Math.Min(Volatile.Read(ref waiters), MaxBurstThreads);
            if (!cancellation.IsCancellationRequested && Volatile.Read(ref idle) == 0 && Volatile.Read(ref threads) < limit)
            {
                StartWorker();
            }
            return true;
        }

        /// <summary>
        /// A worker is about to block until a reply arrives.
        /// </summary>
        public void IncrementWaiter()
        {
            Interlocked.Increment(ref waiters);
        }

        public void DecrementWaiter()
        {
            Interlocked.Decrement(ref waiters);
        }

        private void StartWorker()
        {
            Interlocked.Increment(ref threads);
            Metrics.Threads = Volatile.Read(ref threads);
            new Thread(WorkerLoop) { IsBackground = true, Name = "Comm message queue" }.Start(cancellation.Token);
        }

        private void WorkerLoop(object state)
        {
            var token = (CancellationToken)state;
            SynchronizationContext.SetSynchronizationContext(_context);
            try
            {
                while (!token.IsCancellationRequested)
                {
                    Message message;
                    bool taken;
                    Interlocked.Increment(ref idle);
                    try
                    {
                        taken = queue.Dequeue(out message, IdleTimeoutMilliseconds, token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    finally
                    {
                        Interlocked.Decrement(ref idle);
                    }

                    if (!taken)
                    {
                        // idle workers above the minimum end
                        int current = Volatile.Read(ref threads);
                        if (current > MinThreads && Interlocked.CompareExchange(ref threads, current - 1, current) == current)
                        {
                            Metrics.Threads = current - 1;
                            return;
                        }
                        continue;
                    }
                    UpdateQueueMetrics();
                    Execute(message);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"MessageQueue: worker failed: {ex}");
            }
            Interlocked.Decrement(ref threads);
            Metrics.Threads = Volatile.Read(ref threads);
        }

        private void Execute(Message message)
        {
            Metrics.OnBeginProcessing(message);
            var watch = Stopwatch.StartNew();
            try
            {
                var task = process(message);
                if (!task.IsCompleted)
                {
                    task.ContinueWith(t => Log.Error($"MessageQueue: error processing {message}: {t.Exception}"), TaskContinuationOptions.OnlyOnFaulted);
                }
                else if (task.IsFaulted)
                {
                    Log.Error($"MessageQueue: error processing {message}: {task.Exception}");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"MessageQueue: error processing {message}: {ex}");
            }
            Metrics.OnEndProcessing(message, watch.ElapsedMilliseconds);
        }

        private void UpdateQueueMetrics()
        {
            if (Metrics.Enabled)
            {
                Metrics.HighQueue = queue.GetCount((int)MessageHeader.MessagePriority.High);
                Metrics.MediumQueue = queue.GetCount((int)MessageHeader.MessagePriority.Medium);
                Metrics.IntermediateQueue = queue.GetCount((int)MessageHeader.MessagePriority.Intermediate);
            }
        }
    }
}
