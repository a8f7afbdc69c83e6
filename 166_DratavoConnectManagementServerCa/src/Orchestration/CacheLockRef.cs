/*
 * Wraps an unlock action as a disposable lock handle: the first Dispose runs the action and clears
 * it, so any later Dispose does nothing.
 */
using System;


namespace Dratavo.Connect.ManagementServer.Cache.Orchestration;

public class CacheLockRef: ICacheLockRef
{
    private Action unlockHandler;

    public CacheLockRef(Action unlockHandler)
    {
        this.unlockHandler = unlockHandler;
    }

    public void Dispose()
    {
        if (unlockHandler is not null)
        {
            unlockHandler();
            unlockHandler = null;
        }
    }
}
