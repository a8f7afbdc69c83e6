/*
 * Lets a tracker attach its disposal handler to a callback. The nested tracker base can write the
 * callback's protected field, which is volatile so that other threads see the latest handler.
 */
namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

using System;

public abstract class ActionResultCallbackBase
{
    protected volatile Action<uint> UnderlyingTrackerCallbackDisposedHandler;

    protected ActionResultCallbackBase()
    { }

    public abstract class ActionTrackerBase
    {
        protected abstract void CallbackDisposedHandler(uint callbackId);

        protected void LinkResultHandler(ActionResultCallbackBase firingCallback)
        {
            firingCallback.UnderlyingTrackerCallbackDisposedHandler = CallbackDisposedHandler;
        }
    }
}
