/*
 * Permission areas with explicit values from 1 to 38; 0 has no name, and no member uses 20. These
 * values name areas and are not bit flags, unlike FunctionPermissions.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public enum PermissionTypes
    {
        Reports = 1,
        Protocols = 2,
        UserSecurity = 3,
        GlobalSettings = 4,
        Administration = 5,
        Notes = 6,
        Assist = 7,
        NetworkInventory = 8,
        Groups = 9,
        Devices = 10,
        VisualizationEditing = 11,
        FileModify = 12,
        ConfigModify = 13,
        DeviceCertificates = 14,
        CATemplatesModify = 15,
        /// <summary>
        /// The device action permissions run from 16 to 22, skipping 20.
        /// </summary>
        DeviceActionNormal = 16,
        DeviceActionCheckIn = 17,
        DeviceActionProducesDataFile = 18,
        DeviceActionDownloadFile = 19,
        DeviceActionApplyConfiguration = 21,
        DeviceActionCertificateGenerateDeployOrRenew = 22,
        /// <summary>
        /// Access to all device groups and to all device types are separate areas, 23 and 24.
        /// </summary>
        AccessToAllDeviceGroups = 23,
        AccessToAllDeviceTypes = 24,
        AutomaticGroupMapping = 25,
        CloudLinkAgent = 26,
        SavedSearches = 27,
        AutomationRules = 28,
        ActionRules = 29,
        DataCollectionRules = 30,
        EnrollmentRules = 31,
        ComplianceRules = 32,
        DeviceTypeDefinition = 33,
        SystemLogs = 34,
        CertificateManagement = 35,
        SystemHealth = 36,
        CustomAttributes = 37,
        NewDevices = 38,
    }
}
