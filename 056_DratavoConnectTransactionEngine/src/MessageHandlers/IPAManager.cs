using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.TransactionEngine.Messages;
using System.Collections.Generic;

namespace Dratavo.Connect.TransactionEngine.MessageHandlers
{
    /// <summary>
    /// TransactionEngine cluster manager interface
    /// </summary>
    public interface IPAClusterManager
    {
        /// <summary>
        /// Queries and adjusts adapter cluster membership, weights and request IDs by adapter ID.
        /// </summary>
        public bool IsClusterMember(string protocolAdapterId);

        /// <summary>
        /// Determines whether a protocol adapter is a cluster protocol adapter
        /// </summary>
        bool IsClusterPA(string protocolAdapterId);

        /// <summary>
        /// Determines whether a protocol adapter is a cluster protocol adapter
        /// </summary>
        bool IsClusterPA(int protocolAdapterId);

        /// <summary>
        /// This property is used by SR. If the PA has this property and is a cluster PA,
        /// then it works by assigning devices defined in the device list source files (device-settings-and-application-seed.txt or DeviceListSourceTable)
        /// </summary>
        bool ProtocolAdapterUsesAssignedDevices(string protocolAdapterId);

        /// <summary>
        /// Return the cluster role of the protocol adapter
        /// </summary>
        ProtocolAdapterClusterRole GetProtocolAdapterClusterRole(string protocolAdapterId);

        /// <summary>
        /// The name describes the selection: lowest-weight available physical members of the
        /// cluster.
        /// </summary>
        IEnumerable<string> GetNextAvailableLowestWeightPhysicalProtocolAdapter(string clusterProtocolAdapterId);

        /// <summary>
        /// Return the clusterPA of the protocol adapter's cluster if the protocol adapter is in a cluster
        /// </summary>
        bool TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(string physicalPaInternalId, out string clusterPaInternalId);

        long GetCurrentPAWeight(string physicalProtocolAdapterId);

        /// <summary>
        /// Changes the member's weight by value, which affects the member selection above.
        /// </summary>
        void ModifyPAWeight(string physicalProtocolAdapterId, long value);

        IEnumerable<string> GetClusterMemberInternalIds(string clusterProtocolAdapterId);
        
        /// <summary>
        /// Request IDs are unsigned and shared across all callers of this manager.
        /// </summary>
        uint GetNextRequestId();

        bool ActionAddressableToClusterPA(string actionId);
    }
    
    

    /// <summary>
    /// Read-only view of a connected adapter, used to build the disconnect notification.
    /// </summary>
    internal interface IPAHandler
    {
        public bool Connected { get; }
        public string Id { get; }
        public string PaIp { get; }
        public string PaType { get; }
        public string Version { get; }
        public string? RuntimeIdentifier { get; }
        public string? PaPurpose { get; }
    }
}
