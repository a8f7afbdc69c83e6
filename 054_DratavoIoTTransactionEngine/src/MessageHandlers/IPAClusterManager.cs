using System.Collections.Generic;
using Dratavo.IoT.Common.Clusterization;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    /// <summary>
    /// Contract for cluster PA lookups. A cluster PA is the anchor ID and its members are physical
    /// PAs. IsClusterPA has string and int overloads for the same ID. GetProtocolAdapterClusterRole
    /// throws for a PA that is not a cluster PA.
    /// GetNextAvailableLowestWeightPhysicalProtocolAdapter returns null when no member list is
    /// cached. ModifyPAWeight adds the value and clamps the result at 0, so weights never go
    /// negative. TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId returns false when the
    /// physical PA has no cached cluster. ProtocolAdapterUsesAssignedDevices is false for cluster
    /// PAs.
    /// </summary>
    public interface IPAClusterManager
    {
        /// <summary>
        /// Returns true if the supplied protocol adapter ID is a cluster PA member.
        /// </summary>
        /// <param name="protocolAdapterId"></param>
        /// <returns></returns>
        bool IsClusterMember(string protocolAdapterId);

        /// <summary>
        /// Returns true if the supplied protocol adapter ID is a cluster PA anchor.
        /// </summary>
        /// <param name="protocolAdapterId"></param>
        /// <returns></returns>
        bool IsClusterPA(string protocolAdapterId);

        /// <summary>
        /// Returns true if the supplied protocol adapter ID is a cluster PA anchor.
        /// </summary>
        /// <param name="protocolAdapterId"></param>
        /// <returns></returns>
        bool IsClusterPA(int protocolAdapterId);

        /// <summary>
        /// Returns true if the PA can manage devices. Returns false if the PA is a cluster PA.
        /// </summary>
        /// <param name="protocolAdapterId"></param>
        /// <returns></returns>
        bool ProtocolAdapterUsesAssignedDevices(string protocolAdapterId);

        /// <summary>
        /// Gets cluster PA role for a given message aggregator PA.
        /// Throws exception if the supplied PA isn't a cluster PA
        /// </summary>
        /// <param name="protocolAdapterId"></param>
        /// <returns></returns>
        ProtocolAdapterClusterRole GetProtocolAdapterClusterRole(string protocolAdapterId);

        /// <summary>
        /// Tries to get the next available lowest weight physical protocol adapter for a given cluster PA ID.
        /// Returns null if no cluster member list can be found for the supplied cluster PA ID.
        /// </summary>
        /// <param name="clusterProtocolAdapterId"></param>
        /// <returns></returns>
        IEnumerable<string> GetNextAvailableLowestWeightPhysicalProtocolAdapter(string clusterProtocolAdapterId);

        /// <summary>
        /// Tries to get corresponding cluster protocol adapter ID given a physical protocol adapter ID.
        /// Returns false if there is no corresponding cluster protocol adapter ID in the cache.
        /// </summary>
        /// <param name="physicalPaInternalId"></param>
        /// <param name="clusterPaInternalId"></param>
        /// <returns></returns>
        bool TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(string physicalPaInternalId, out string clusterPaInternalId);

        /// <summary>
        /// Gets the current weight of a given PA.
        /// </summary>
        /// <param name="physicalProtocolAdapterId"></param>
        /// <returns></returns>
        long GetCurrentPAWeight(string physicalProtocolAdapterId);

        /// <summary>
        /// Modifies the weight in cache of a given PA with the supplied value.
        /// If it goes below 0, it will set the value to 0.
        /// </summary>
        /// <param name="physicalProtocolAdapterId"></param>
        /// <param name="value"></param>
        void ModifyPAWeight(string physicalProtocolAdapterId, long value);

        /// <summary>
        /// Gets the members of a given cluster PA if found in cache.
        /// </summary>
        /// <param name="clusterProtocolAdapterId"></param>
        /// <returns></returns>
        IEnumerable<string> GetClusterMemberInternalIds(string clusterProtocolAdapterId);

        /// <summary>
        /// Gets the last requestId given, from all the possible requests in cache for all PAs.
        /// </summary>
        /// <returns></returns>
        uint GetNextRequestId();

        /// <summary>
        /// Checks that the given actionId can be submitted on a cluster PA
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        bool ActionAddressableToClusterPA(string actionId);
    }
}
