using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// This service offers utility methods that consult an SQL database
    /// for PA-related information, that in a way, augments it.
    /// </summary>
    public interface IProtocolAdapterDatabaseUtilityService
    {
        /// <summary>
        /// Retrieves the DRATAVO HealthCheck Component Type code corresponding to a
        /// specific Protocol Adapter, given by its database row identifier.
        /// </summary>
        /// <param name="context">Db context instance to be used for this query.</param>
        /// <param name="protocolAdapterId">Database row identifier of the ProtocolAdapter entity to be queried.</param>
        /// <param name="satoProtocolId">SATO Protocol Id filter. Can be null or empty string.</param>
        /// <returns>The HealthCheck Component Type corresponding to the Protocol
        /// Adapter with row identifier <paramref name="protocolAdapterId"/>, filtered
        /// appropriately by <paramref name="satoProtocolId"/>.</returns>
        /// <remarks>
        /// If both <paramref name="protocolAdapterId"/> and <paramref name="satoProtocolId"/>
        /// are ruled out for what could be considered an Rest PA, then type would be <see cref="ComponentType.Protocol"/>.
        /// If both are ruled out for SATO PA, then type would be <see cref="ComponentType.Protocol"/>.
        /// 
        /// However, if only <paramref name="satoProtocolId"/> is ruled out (meaning it is null
        /// or an empty string), then it is assumed that the query intends to retrieve a REST PA.
        /// If this is false, then type would be <see cref="ComponentType.MqttPa"/>.
        /// 
        /// Similarly, if only <paramref name="protocolAdapterId"/> is ruled out (in other words, it holds a value of
        /// zero), then it is assumed that the query intends to retrieve a SATO PA. If this is false,
        /// then the type would be <see cref="ComponentType.MqttSatoPa"/>.
        /// </remarks>
        ComponentType GetProtocolAdapterComponentTypeFromId(ApplicationDbContext context,
            int protocolAdapterId,
            string satoProtocolId);
    }
}
