/*
 * Read-only description of who or what started an activity, keyed only by the activity Guid and
 * carrying no Id of its own.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityInitiator
    {
        Guid ActivityId { get; }
        ActivityInitiatorTypes Type { get; }
        string Name { get; }
        string ExternalIdText { get; }
        long? ExternalId { get;  }
        ExternalObjectTypes ExternalType { get; }
    }
}
