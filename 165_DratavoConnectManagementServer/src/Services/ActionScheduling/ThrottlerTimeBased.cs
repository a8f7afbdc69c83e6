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

      // One-shot timer, because the period is Infinite.
      var delayTimer = new Timer(TimerTickHandler, myId, delayMs, Timeout.Infinite);

      Interlocked.Exchange(ref currentDelayTimer, delayTimer);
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
      // Drop the reference to the timer that has just fired.
      Interlocked.Exchange(ref currentDelayTimer, null);

      // A stale timer does nothing
      if ((long)myId == Interlocked.Read(ref timerId))
      {
        // Release the thread
        resumeProcessingHandler.Invoke();
      }
    }

    // ---------------
  }
}
