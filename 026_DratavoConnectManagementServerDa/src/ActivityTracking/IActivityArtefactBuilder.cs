/*
 * Set-only counterpart of IActivityArtefact; only Id is readable, and the activity and parent
 * links are not settable here.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityArtefactBuilder
    {
        int Id { get; }

        ActivityArtefactTypes Type { set; }

        string Name { set; }

        string ExternalIdText { set; }

        long? ExternalId { set; }

        ExternalObjectTypes ExternalType { set; }

        DateTimeOffset? Time { set; }
    }
}
