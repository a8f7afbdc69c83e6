/*
 * Starts expiration tracking for a queue container, and is disposable.
 */
using System;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public interface IContainerExpirationLogic : IDisposable
    {
        void StartContainerExpirationTracking(ActionQueueContainer container);
    }
}
