/*
 * Read-only view of a device: identity, type and protocol links, approval and deletion flags,
 * status, connection and compliance state, and timestamps. Devices can be ordered against each
 * other through IComparable<IDevice>. ProtocolId is required while the adapter, instance and
 * device type ids are nullable, and DiscoverDate is the only timestamp that is not nullable.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public interface IDevice : IComparable<IDevice>
    {
        int Id { get; }
        string Name { get; }
        string Description { get; }
        int? DeviceTypeId { get; }
        int? ProtocolAdapterId { get; }
        int ProtocolId { get; }
        int? ProtocolInstanceId { get; }
        string InternalId { get; }
        bool Approved { get; }
        bool Deleted { get; }
        DateTimeOffset? ApprovalDate { get; }
        DateTimeOffset? LastUpdate { get; }
        DateTimeOffset DiscoverDate { get; }
        DeviceStatus Status { get; }
        string Fingerprint { get; }
        string ActiveIpAddress { get; }
        DateTimeOffset? LastSeenTime { get; }
        ConnectionStatus ConnectionStatus { get; }
        DateTimeOffset? LastConnectionCheckTime { get; }
        DateTimeOffset? LastConnectionUpdateTime { get; }
        ComplianceStatus ComplianceStatus { get; }
        int? RemoteControlPaId { get; }
        bool NewFirmwareAvailable { get; }
        bool UnenrolledManually { get; }
    }
}
