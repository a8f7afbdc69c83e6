/*
 * Logs each full garbage collection from a background thread. Start registers for full-GC
 * notifications and starts the thread, which waits for a collection to approach and then to
 * complete, logging the time taken and the change in total memory. Stop sets the shared stop flag
 * and cancels the notification so the waits return, then escalates from join to interrupt to
 * abort. The thread is created once in the constructor, so an instance can be started only once.
 */
using log4net;
using System;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Diagnostics;

namespace Dratavo.IoT.NetStandardCommon.Diagnostics
{
    public class GCMonitor
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Thread _gcWatchThread;
        protected bool _bStop;

        public GCMonitor()
        {
            this._gcWatchThread = new Thread(new ThreadStart(this.WaitForFullGCProcThread));
            this._gcWatchThread.Name = "GCMonitor";
            // Background, so a monitor that is never stopped does not keep the process alive.
            this._gcWatchThread.IsBackground = true;
        }

        public void Start()
        {
            this._bStop = false;
            try
            {
                int maxGenThreshold = 50;
                int largeObjHeapThreshold = 50;
                // The runtime requires both thresholds to lie between 1 and 99 inclusive.
                GC.RegisterForFullGCNotification( maxGenThreshold, largeObjHeapThreshold );
                Log.Debug( $"Registered for GC notification. maxGenThreshold={maxGenThreshold}, largeObjHeapThreshold={largeObjHeapThreshold}, GCSettings.IsServerGC={GCSettings.IsServerGC}, GCSettings.LatencyMode={GCSettings.LatencyMode}" );
                this._gcWatchThread.Start();
            }
            catch ( InvalidOperationException e )
            {
                Log.Error( "GC Notifications are not supported while concurrent GC is enabled." +e.Message );
            }
        }

        public void Stop()
        {
            this._bStop = true;
            // A thread that never started, including when Start failed, has nothing to cancel or
            // join.
            if ((this._gcWatchThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
            {
                return;
            }
            // Canceling makes a pending WaitForFullGCApproach or WaitForFullGCComplete call return
            // Canceled, which ends the loop.
            GC.CancelFullGCNotification();

            // Waits up to 5 seconds, then interrupts and waits 5 more before aborting.
            if (!this._gcWatchThread.Join(5000))
            {
                this._gcWatchThread.Interrupt();
                if (!this._gcWatchThread.Join(5000))
                {
                    this._gcWatchThread.Abort();
                }
            }
        }

        public void WaitForFullGCProcThread()
        {
            long memBeforeGC = 0;
            long memAfterGC = 0;
            Stopwatch sw = new Stopwatch();
            while (!this._bStop)
            {
                GCNotificationStatus status = GC.WaitForFullGCApproach();
                if (status == GCNotificationStatus.Succeeded)
                {
                    sw.Restart();
                    memBeforeGC = GC.GetTotalMemory(false);
                    Log.Debug("GC Imminent");
                }
                else if (status == GCNotificationStatus.Canceled)
                {
                    Log.Debug("GC Monitor Cancelled");
                    _bStop = true;
                    return;
                }
                // Runs even when the approach wait did not succeed, in which case memBeforeGC
                // still holds the previous reading.
                status = GC.WaitForFullGCComplete();
                if (status == GCNotificationStatus.Succeeded)
                {
                    sw.Stop();
                    memAfterGC = GC.GetTotalMemory(false);
                    Log.Debug( $"GC Complete. memory now:{memAfterGC} memory before:{memBeforeGC} diff:{memBeforeGC - memAfterGC} took {sw.ElapsedMilliseconds} ms" );
                    // Carries the post-collection figure forward as the baseline if the next
                    // approach wait does not succeed; e.g. 120 MB before and 80 MB after logs a
                    // diff of 40 MB.
                    memBeforeGC = memAfterGC;
                }
                else if (status == GCNotificationStatus.Canceled)
                {
                    Log.Debug("GC Monitor Cancelled");
                    _bStop = true;
                    return;
                }
            }
        }
    }
}
