/*
 * Setter-only counterpart to IActivityTarget covering identity fields only; its execution and
 * artefact counters cannot be written through it.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityTargetBuilder
    {
        int Id { get; }

        ActivityTargetTypes Type { set; }
        string Name { set; }
        string ExternalIdText { set; }
        long? ExternalId { set; }
        ExternalObjectTypes ExternalType { set; }

    }
}
