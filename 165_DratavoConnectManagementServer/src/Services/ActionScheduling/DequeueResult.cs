using System;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// A simple representation of item in action queues.
    /// </summary>
    /// <param name="Container">Action queue item reference.</param>
    /// <param name="AvailableResourceCapacity">Value of resource capacity which action queue item requires for execution.</param>
    public record struct DequeueResult(ActionQueueContainer Container, int? AvailableResourceCapacity)
    {
    }
}
