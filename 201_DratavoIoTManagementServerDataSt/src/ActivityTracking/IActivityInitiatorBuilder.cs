/*
 * Setter-only counterpart to IActivityInitiator; its only readable member is the owning ActivityId
 * Guid.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityInitiatorBuilder
    {
        Guid ActivityId { get; }

        ActivityInitiatorTypes Type { set; }
        string Name { set; }
        string ExternalIdText { set; }
        long? ExternalId { set; }
        ExternalObjectTypes ExternalType { set; }
    }
}
