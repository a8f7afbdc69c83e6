using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Properties
{
    /// <summary>
    /// Fetches one property from Connect and writes it to the device's stored state, using the
    /// caller's context so the write joins that transaction.
    /// </summary>
    public interface IConnectPropertyUpdaterService
    {
        /// <summary>
        /// Get connect property from Connect using the protocol stack and update
        /// the device's corresponding state property value from Connect.
        /// </summary>
        /// <param name="context">The parameter db context for database operations in a transaction.</param>
        /// <param name="device">The parameter device of device property.</param>
        /// <param name="propertyId"> The parameter device state property id.</param>
        void UpdateConnectProperty(ApplicationDbContext context, Device device, string propertyId);
    }
}
