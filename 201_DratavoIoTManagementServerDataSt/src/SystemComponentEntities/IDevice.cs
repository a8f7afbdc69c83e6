/*
 * Read-only view of a device record. It covers identity and protocol links, approval and deletion
 * flags, discovery and update times, health status, connection and compliance state, remote
 * control, and firmware availability. The adapter and instance ids are nullable while ProtocolId
 * is a plain int, and DiscoverDate is the only timestamp that can never be null.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public interface IDevice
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
        /// <summary>
        /// Uses the ConnectionStatus enum, whose zero value is Unknown.
        /// </summary>
        ConnectionStatus ConnectionStatus { get; }

        DateTimeOffset? LastConnectionCheckTime { get; }
        DateTimeOffset? LastConnectionUpdateTime { get; }

        ComplianceStatus ComplianceStatus { get; }

        int? RemoteControlPaId { get; }
        bool NewFirmwareAvailable { get; }
    }
}
