/*
 * Lets a tracker derived from the nested base give a callback its own disposal handler, so the
 * callback can later report its id back to that tracker.
 */
namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

public abstract class ActionResultCallbackBase
{
    /// <summary>
    /// Volatile, so a handler assigned on one thread is seen by other threads.
    /// </summary>
    protected volatile Action<uint> UnderlyingTrackerCallbackDisposedHandler;

    public abstract class ActionTrackerBase
    {
        protected abstract void CallbackDisposedHandler(uint callbackId);

        protected void LinkResultHandler(ActionResultCallbackBase firingCallback)
        {
            firingCallback.UnderlyingTrackerCallbackDisposedHandler = CallbackDisposedHandler;
        }
    }
}
