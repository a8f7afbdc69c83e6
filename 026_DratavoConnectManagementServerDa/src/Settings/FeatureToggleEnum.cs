/*
 * Feature toggle ids with explicit values 0 to 7; RegistryService is 0, so it is also the default
 * value.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    public enum FeatureToggleEnum
    {
        RegistryService = 0,
        VisualizationEdit = 1,
        AddToGroupRulesModified = 2,
        NetworkInventoryService = 3,
        DisableRuleEngine2 = 4,
        ExtraIDPLogging = 5,
        Telemetry = 6,
        TestController = 7,
    }
}
