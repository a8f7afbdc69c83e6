/*
 * Kinds of permission, numbered implicitly from Reports at 1, so each value depends on the names
 * above it; only a few members pin their value explicitly.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    public enum PermissionTypes
    {
        // Backward compatibility: Do not change this order
        Reports = 1,
        Protocols,
        UserSecurity,
        GlobalSettings,
        Administration,
        Notes,
        Assist,
        NetworkInventory,
        Groups,
        Devices,
        VisualizationEditing,
        FileModify,
        ConfigModify,
        DeviceCertificates,
        CATemplatesModify,
        DeviceActionNormal,
        DeviceActionCheckIn,
        DeviceActionProducesDataFile,
        DeviceActionDownloadFile,
        DeviceActionApplyConfiguration
            = 21, // WARNING: The numeric value 20 is intentionally skipped. And, must never be used in the future.
        /// <summary>
        /// Continues at 22 because the member before it is pinned to 21.
        /// </summary>
        DeviceActionCertificateGenerateDeployOrRenew,
        AccessToAllDeviceGroups,
        AccessToAllDeviceTypes,
        AutomaticGroupMapping,
        CloudLinkAgent,
        SavedSearches,
        
        /// <summary>
        /// The rule permissions run from 28 to 32, following SavedSearches at 27.
        /// </summary>
        AutomationRules,
        ActionRules,
        DataCollectionRules,
        EnrollmentRules,
        ComplianceRules,
        /// <summary>
        /// The explicit 33 equals the implicit next value after ComplianceRules at 32, so it
        /// changes nothing today but fixes the numbers that follow it.
        /// </summary>
        DeviceTypeDefinition = 33,
        SystemLogs,
        CertificateManagement,
        SystemHealth,
        CustomAttributes,
        /// <summary>
        /// The highest value, 38.
        /// </summary>
        NewDevices
    }
}
