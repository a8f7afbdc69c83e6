/*
 * Feature switches numbered from zero in declaration order, so inserting a member renumbers every
 * member after it.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public enum FeatureToggleEnum
    {
        RegistryService,
        VisualizationEdit,
        AddToGroupRulesModified,
        NetworkInventoryService,
        DisableRuleEngine2,
        ExtraIDPLogging,
        Telemetry,
        TestController
    };
}
