/*
 * Contract for device auto-naming macros: listing every macro, narrowing them by device-type
 * properties with per-type exclusions, and substituting macros in a device name.
 */
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.ManagementServer.Services
{
    public interface IAutoNamingService
    {
        List<string> GetAllMacros();

        /// <summary>
        /// Both dictionaries share int keys; one maps to included property views, the other to
        /// excluded property names.
        /// </summary>
        List<string> GetMacrosByDeviceTypeProperties(ApplicationDbContext context,
            Dictionary<int, IEnumerable<ProfilePropertyView>> deviceTypeProperties,
            Dictionary<int, IEnumerable<string>> deviceTypeExcludedProperties);

        string ReplaceAutoNamingMacros(string macrodDeviceName, Device device, StateLite stateLite = null);
    }
}
