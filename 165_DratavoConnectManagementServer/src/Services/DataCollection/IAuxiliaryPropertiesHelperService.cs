using Dratavo.Connect.ManagementServer.DataStructures.HistoricalData;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection;

/// <summary>
/// Helper service for adding auxiliary and synthetic properties to historical data entries.
/// </summary>
public interface IAuxiliaryPropertiesHelperService
{
    /// <summary>
    /// Derive synthetic properties from a data entry and add them to the property views list.
    /// </summary>
    void AddSyntheticPropertiesToPropertyView(DataModel entry, List<PropertyLiteView> propertyLiteViews);
}
