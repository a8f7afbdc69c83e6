/*
 * Logs full garbage collections from a dedicated background thread. Start registers for full-GC
 * notifications and starts the thread, which alternates between waiting for an approaching
 * collection and waiting for it to complete, logging heap size before and after and the time
 * taken. Stop cancels the notifications so the blocked waits return Canceled and the loop exits,
 * then joins the thread, escalating if it does not finish.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime;
using System.Threading;

using Serilog;

namespace Dratavo.Connect.Common.Diagnostics
{
    public class GCMonitor
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private Thread _gcWatchThread;
        protected bool _bStop;

        public GCMonitor()
        {
            // The thread is created once here, so an instance supports a single Start.
            _gcWatchThread = new Thread(WaitForFullGCProcThread);
            _gcWatchThread.Name = "GCMonitor";
            _gcWatchThread.IsBackground = true;
        }

        public void Start()
        {
            _bStop = false;
            try
            {
                int maxGenerationThreshold = 50;
                int largeObjectHeapThreshold = 50;
                GC.RegisterForFullGCNotification(maxGenerationThreshold, largeObjectHeapThreshold);

                Log.Debug(
                    "Registered for GC notification. maxGenThreshold={MaxGenThresh}, largeObjHeapThreshold={LargeObjThresh}, GCSettings.IsServerGC={IsServerGc}, GCSettings.LatencyMode={GcLatencyMode}",
                    maxGenerationThreshold,
                    largeObjectHeapThreshold,
                    GCSettings.IsServerGC,
                    GCSettings.LatencyMode);

                _gcWatchThread.Start();
            }
            catch (InvalidOperationException ex)
            {
                // Registration throws before the thread is started, so the thread stays unstarted
                // and Stop later returns early.
                Log.Error("GC Notifications are not supported while concurrent GC is enabled." + ex.Message);
            }
        }

        public void Stop()
        {
            _bStop = true;
            // If the thread never started, there is nothing to cancel or join.
            if ((_gcWatchThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
            {
                return;
            }
            // Cancelling makes WaitForFullGCApproach or WaitForFullGCComplete return Canceled,
            // which is what lets the blocked loop see the stop.
            GC.CancelFullGCNotification();

            // if the thread does not return in specified timeout we are going to try to interrupt the thread
            // if the thread fails to respond we are going to use Abort to senf thread exception
            if (!_gcWatchThread.Join(5000))
            {
                _gcWatchThread.Interrupt();
                if (!_gcWatchThread.Join(5000))
                {
                    _gcWatchThread.Abort();
                }
            }
        }

        public void WaitForFullGCProcThread()
        {
            long lastKnownGcMemory = 0;
            long current;
            Stopwatch sw = new Stopwatch();
            while (!_bStop)
            {
                // check for a notification of an approaching collection.
                GCNotificationStatus s = GC.WaitForFullGCApproach();
                if (s == GCNotificationStatus.Succeeded)
                {
                    sw.Restart();
                    // GetTotalMemory(false) samples without forcing a collection, so this is the
                    // heap size just before the imminent GC.
                    lastKnownGcMemory = GC.GetTotalMemory(false);
                    Log.Debug("GC Imminent");
                }
                else if (s == GCNotificationStatus.Canceled)
                {
                    Log.Debug("GC Monitor Cancelled");
                    _bStop = true;
                    return;
                }

                // check for a notification of a completed collection.
                s = GC.WaitForFullGCComplete();
                if (s == GCNotificationStatus.Succeeded)
                {
                    sw.Stop();
                    current = GC.GetTotalMemory(false);
                    // The diff is before minus after, so freed memory shows as positive: 800000000
                    // before and 500000000 after logs 300000000.
                    Log.Debug("GC Complete. memory now:{MemAfter} memory before:{MemBefore} diff:{L} took {SwElapsedMilliseconds} ms",
                        current,
                        lastKnownGcMemory,
                        lastKnownGcMemory - current,
                        sw.ElapsedMilliseconds);
                    // This becomes the baseline for the next diff if the next approach wait does
                    // not succeed and so does not resample.
                    lastKnownGcMemory = current;
                }
                else if (s == GCNotificationStatus.Canceled)
                {
                    Log.Debug("GC Monitor Cancelled");
                    _bStop = true;
                    return;
                }
            }
        }
    }
}
