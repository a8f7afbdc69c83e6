/*
 * Who or what started an activity, linked by ActivityId; unlike the other child records it has no
 * Id of its own.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityInitiator
    {
        Guid ActivityId { get; }
        ActivityInitiatorTypes Type { get; }
        string Name { get; }
        string ExternalIdText { get; }
        long? ExternalId { get; }
        ExternalObjectTypes ExternalType { get; }
    }
}
