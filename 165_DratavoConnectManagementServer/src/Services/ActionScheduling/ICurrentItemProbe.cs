/*
 * Exposes what probing the current item found, its priority, wait event and required general
 * capacity, and lets the item be dequeued.
 */
using Dratavo.Connect.Common.ProcessingPriorities;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface ICurrentItemProbe
{
    ProbeResults Result { get; }
    Priorities Priority { get; }
    WaitEventBase WaitEvent { get; }
    long RequiredGeneralCapacity { get; }
    DequeueResult Dequeue();
}
