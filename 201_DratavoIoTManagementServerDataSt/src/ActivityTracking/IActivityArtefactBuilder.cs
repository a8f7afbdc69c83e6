/*
 * Setter-only counterpart of IActivityArtefact; the link ids are absent here and only Id can be
 * read.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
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
