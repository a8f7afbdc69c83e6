using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.ManagementServer.Services.Properties
{
    /// <summary>
    /// Reads properties from the Connect server rather than from the database: no member takes a
    /// database context. A Not Found status from the server becomes a NotFoundException.
    /// GetConnectProfilePropertyList takes no device, so it covers the whole server, while the
    /// other members work per device. GetStateValueFromPropertyId documents no exception.
    /// </summary>
    public interface IConnectPropertyReaderService
    {
        /// <summary>
        /// Generate the collection of Connect profile property through connecting to the specified Connect.
        /// </summary>
        /// <returns>Return the collection of Connect profile property, all of 
        /// which are corresponding to the specified Connect server.</returns>
        /// <exception cref="NotFoundException">Thrown when the specified Connect server returns Not Found status code. </exception>
        IList<ProfileProperty> GetConnectProfilePropertyList();

        /// <summary>
        /// Generate the collection of Connect state property through connecting to the specified Connect.
        /// </summary>
        /// <param name="device">The parameter target device.</param>
        /// <exception cref="NotFoundException">Thrown when the specified Connect server returns Not Found status code. </exception>
        /// <returns>Return the collection of Connect state property, all of which belong to the target device.</returns>
        IList<StateProperty> GetConnectStateProperty(Device device);

        /// <summary>
        /// Generate the full state of Connect state property of the target device through connecting to the Connect server.
        /// </summary>
        /// <param name="device">The parameter target device.</param>
        /// <exception cref="NotFoundException">
        /// Thrown when the specified Connect server returns Not Found status code. </exception>
        StateLite GetConnectPropertyFullState(Device device);

        /// <summary>
        /// Get the property value by property id from Connect through a target device.
        /// </summary>
        /// <param name="propertyId">The parameter target property id.</param>
        /// <param name="device">The parameter target device.</param>
        /// <returns>Return the value of the target property.</returns>
        string GetStateValueFromPropertyId(string propertyId, Device device);
    }
}
