/*
 * Set-only counterpart of IActivityInitiator; the owning activity is exposed as the readable
 * ActivityId, since the initiator has no own Id.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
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
