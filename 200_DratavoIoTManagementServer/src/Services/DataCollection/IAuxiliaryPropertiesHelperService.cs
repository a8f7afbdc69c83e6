using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.Data;
using Dratavo.IoT.ManagementServer.DataStructures.HistoricalData;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.DataCollection;

/// <summary>
/// Adds properties that are derived locally to data views.
/// </summary>
public interface IAuxiliaryPropertiesHelperService
{
    /// <summary>
    /// Adds synthetic properties such as browser's deviceID etc. into a given propertyView
    /// </summary>
    /// <param name="entry">A HistoricalData view entry containing state values for synthetic properties</param>
    /// <param name="propertyLiteViews">List of new PropertyLite views with synthetic properties</param>
    void AddSyntheticPropertiesToPropertyView(DataModel entry,
        List<PropertyLiteView> propertyLiteViews);
}
