/*
 * A self-starting pool of worker threads takes messages from one shared blocking queue and passes
 * PA-type messages to PAManager.ProcessMessage. The static constructor sets the pool bounds from
 * the processor count, starts a dispatcher thread and then the minimum number of workers.
 * EnqueueMessage adds to the queue and pulses NotificationLock, which wakes the dispatcher so it
 * can add workers when every existing one is busy. A worker that waits a full timeout with no
 * message exits only while the pool is above its minimum. Stop cancels the shared token, ending
 * waiting workers and the dispatcher loop.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dratavo.IoT.TransactionEngine.Communication.CPAServices;
using Dratavo.IoT.TransactionEngine.Messages;
using Dratavo.IoT.TransactionEngine.MQTT;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    internal static class ThreadDispatcher
    {
        /// <summary>
        /// One-shot token shared by every worker's TryTake and the dispatcher loop; it is never
        /// recreated.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new CancellationTokenSource();

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly int MaxNumThreads;
        private static readonly int MinNumThreads;
        /// <summary>
        /// Monitor used only for the dispatcher's Wait and the Pulse calls in Stop and
        /// EnqueueMessage.
        /// </summary>
        private static readonly object NotificationLock = new object();

        // Max number of threads as a factor of no of processors
        private const int MaxThreadsFactor = 16;

        /// <summary>
        /// 180000 ms is three minutes of idle waiting before a worker checks whether it may exit.
        /// </summary>
        private const int MessageWaitTimeout = 180000; // msec

        private static readonly BlockingCollection<BaseMessage> Queue = new BlockingCollection<BaseMessage>();
        private static readonly object SyncObj = new object();
        /// <summary>
        /// Workers are added and removed under SyncObj.
        /// </summary>
        private static readonly HashSet<Thread> WorkerThreadPool = new HashSet<Thread>();
        /// <summary>
        /// Number of workers currently processing a message, changed only through Interlocked.
        /// </summary>
        private static int workingThreadCount;

        static ThreadDispatcher()
        {
            MinNumThreads = Environment.ProcessorCount;
            // For example, 4 processors give a minimum of 4 and a maximum of 64 threads.
            MaxNumThreads = MinNumThreads * MaxThreadsFactor;
            workingThreadCount = 0;

            Log.Debug(string.Format("Min Threads: {0}  Max Threads: {1}", MinNumThreads, MaxNumThreads));

            // Running Start here means the first use of any member, such as EnqueueMessage, brings
            // up the dispatcher and workers.
            Start();
        }

        private static void Start()
        {
            CreateDispatcher();

            while (WorkerThreadPool.Count < MinNumThreads)
            {
                AddWorkerThread();
            }
        }

        internal static void Stop()
        {
            // Cancel comes before the pulse so the woken dispatcher sees IsCancellationRequested;
            // without the pulse it stays blocked in Monitor.Wait.
            Cts.Cancel();

            // End dispatcher thread.
            lock (NotificationLock)
            {
                Monitor.Pulse(NotificationLock);
            }
        }

        private static void AddWorkerThread()
        {
            var t = new Thread(() =>
            {
                while (true)
                {
                    BaseMessage msg;

                    // Dequeue the next message
                    try
                    {
                        // On timeout TryTake returns false and leaves msg null.
                        Queue.TryTake(out msg, MessageWaitTimeout, Cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // thread pool cancelled;
                        Log.Debug(string.Format("OperationCanceledException  {0}", Queue.Count));
                        break;
                    }
                    catch (ObjectDisposedException)
                    {
                        // thread pool cancelled;
                        Log.Debug(string.Format("ObjectDisposedException  {0}", Queue.Count));
                        break;

                    }
                    catch (Exception )
                    {
                        Log.Debug(string.Format("Generic exception  {0}", Queue.Count));
                        break;
                    }

                    // A null msg means the full timeout passed without a message.
                    if (msg == null)
                    {
                        // timed out waiting, end thread 
                        lock (SyncObj)
                        {
                            // With a minimum of 4 and 6 threads, two timed-out workers leave and
                            // the others keep looping.
                            if (WorkerThreadPool.Count > MinNumThreads)
                            {
                                // remove current thread from pool, this thread will exit
                                WorkerThreadPool.Remove(Thread.CurrentThread);
                                break;
                            }
                        }
                        continue;
                    }

                    // The worker counts as busy while handling; messages of other types are taken
                    // off the queue without processing here.
                    Interlocked.Increment(ref workingThreadCount);

                    if (msg.Type == MessageType.PAMessage)
                    {
                        PAManager.ProcessMessage(msg);
                    }

                    Interlocked.Decrement(ref workingThreadCount);
                }
                Log.Debug("Worker thread exited");
            });

            // Added to the set before starting so the thread's own later Remove finds it.
            lock (SyncObj)
            {
                WorkerThreadPool.Add(t);
            }
            t.Start();
            Log.Debug("Worker thread added");
        }

        private static void CreateDispatcher()
        {
            var t = new Thread(() =>
            {
                lock (NotificationLock)
                {
                    while (!Cts.IsCancellationRequested)
                    {
                        // Wait releases NotificationLock while blocked and takes it back on wake;
                        // a pulse sent while the dispatcher is not waiting is not remembered.
                        Monitor.Wait(NotificationLock);

                        // Scaling happens only when all pool threads are busy and below the
                        // maximum: 4 threads with 4 working proceeds, 3 working skips.
                        if (workingThreadCount >= MaxNumThreads || workingThreadCount != WorkerThreadPool.Count) continue;

                        int totalMessageCount = Queue.Count;
                        Log.Debug(string.Format("totalMessageCount{0}", totalMessageCount));

                        int numMsgsAddNewWorker = Queue.Count;
                        Log.Debug(string.Format("numMsgsAddNewWorker{0}", numMsgsAddNewWorker));


                        // Both counts come from Queue.Count, so unless the queue changes between
                        // the reads the quotient is 1, and it is 0 when empty.
                        int numWorkers = numMsgsAddNewWorker != 0
                            ? totalMessageCount / numMsgsAddNewWorker
                            : numMsgsAddNewWorker;

                        numWorkers = Math.Min(MaxNumThreads - workingThreadCount, numWorkers);
                        if (numWorkers <= 0)
                        {
                            // Any non-positive result still adds exactly one worker.
                            numWorkers = 1;
                        }

                        Log.Debug($"Message count {totalMessageCount}, Total threads {WorkerThreadPool.Count}, Workers {workingThreadCount}");

                        while (numWorkers-- > 0)
                        {
                            AddWorkerThread();
                        }
                    }
                }

                Log.Debug("Dispatcher thread exiting");
            });

            t.Start();
            Log.Debug("Dispatcher thread created");
        }

        public static void EnqueueMessage(BasePAMessage msg)
        {
            // Adding before the pulse lets the woken dispatcher see the new message.
            Queue.Add(msg);

            lock (NotificationLock)
            {
                // Notify dispatcher thread of new messages
                Monitor.Pulse(NotificationLock);
            }
        }
    }
}
