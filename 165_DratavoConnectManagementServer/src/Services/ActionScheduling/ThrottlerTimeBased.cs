using System;
using System.Threading;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
  public class ThrottlerTimeBased
  {
    // -----
    private Action resumeProcessingHandler;
    /// <summary>
    /// Generation counter. Every start or cancel bumps it, so callbacks from older timers see a
    /// mismatch.
    /// </summary>
    private long timerId;
    private Timer currentDelayTimer;

    // ---------------
    public bool DelayInProgress
      => Interlocked.CompareExchange(ref currentDelayTimer, null, null) != null;

    // ---------------
    public ThrottlerTimeBased(Action resumeProcessingHandler)
    {
      this.resumeProcessingHandler = resumeProcessingHandler;
    }

    /// <summary>
    /// Starts a delay and resumes processing once the time is out.
    /// </summary>
    public void StartDelay(int delayMs)
    {
      // Retire any running delay first. The new timer carries the fresh generation id.
      var myId = CancelActiveDelayInternal();

      // One-shot timer, because the period is Infinite. It is started only once stored, so a short
      // delay cannot fire before its reference is set.
      var delayTimer = new Timer(TimerTickHandler, myId, Timeout.Infinite, Timeout.Infinite);

      Interlocked.Exchange(ref currentDelayTimer, delayTimer);
      delayTimer.Change(delayMs, Timeout.Infinite);
    }

    // ---------------
    public void CancelActiveDelay()
    {
      CancelActiveDelayInternal();
    }

    // ---------------
    public long CancelActiveDelayInternal()
    {
      // The counter is bumped before the old timer is disposed, so a callback already running for
      // it finds a newer id and does not resume.
      var myTimerId = Interlocked.Increment(ref timerId);

      var localCurrentDelayTimer = Interlocked.Exchange(ref currentDelayTimer, null);

      localCurrentDelayTimer?.Dispose();

      return myTimerId;
    }

    // ---------------
    private void TimerTickHandler(object myId)
    {
      // Read before the id check: a newer delay bumps the id before it swaps the reference, so
      // while the id still matches, this is the timer that has just fired.
      var localCurrentDelayTimer = Interlocked.CompareExchange(ref currentDelayTimer, null, null);

      // A stale timer does nothing
      if ((long)myId == Interlocked.Read(ref timerId))
      {
        // Drop the reference to the timer that has just fired, unless a newer delay replaced it.
        Interlocked.CompareExchange(ref currentDelayTimer, null, localCurrentDelayTimer);

        // Release the thread
        resumeProcessingHandler.Invoke();
      }
    }

    // ---------------
  }
}
