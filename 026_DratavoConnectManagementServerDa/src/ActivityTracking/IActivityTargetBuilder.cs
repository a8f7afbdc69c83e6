/*
 * Set-only counterpart of IActivityTarget for type, names and external reference; only Id can be
 * read back, and the counters are not settable here.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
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
