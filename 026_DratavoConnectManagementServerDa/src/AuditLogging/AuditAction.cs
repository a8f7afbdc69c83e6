/*
 * Codes for audited operations, grouped in blocks that start at multiples of 20 from 100, with the
 * members after each block start numbered implicitly one by one. For example RuleCreate is 100,
 * RuleActiveToggle is 103 and UserForceLogout is 433. Login and device actions form a first block
 * running from 1 to 16.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.AuditLogging
{
    public enum AuditAction
    {
        /// <summary>
        /// Unknown is 0, so LoginSuccess is 1 and the block counts up from there.
        /// </summary>
        Unknown = 0,
        LoginSuccess,
        LoginAttempt,
        Logout,
        DeviceAction,
        DeviceUpdateProperties,
        DeviceAddToGroup,
        DeviceRemoveFromGroup,
        DeviceGenerateCertificate,
        DeviceDeployCertificate,
        DeviceGroupAction,
        DeviceUnenroll,
        DeviceUpdate,
        DeviceRemoteControlAction,
        DevicesEnroll,
        DeviceHardDelete,
        /// <summary>
        /// This is 16; values 17 to 99 are free in this block.
        /// </summary>
        DeviceDeleteCertificate,

        /// <summary>
        /// Inserting a member inside a block renumbers every later member of that block. A block
        /// growing past twenty members would reuse the next block's start, since C# allows
        /// duplicate enum values: a twenty-first rule member would equal GroupCreate at 120.
        /// </summary>
        RuleCreate = 100,
        RuleUpdate,
        RuleDelete,
        RuleActiveToggle,

        GroupCreate = 120,
        GroupUpdate,
        GroupDelete,

        DeviceNoteCreate = 140,
        DeviceNoteUpdate,
        DeviceNoteDelete,

        GroupNoteCreate = 160,
        GroupNoteUpdate,
        GroupNoteDelete,

        XsightTicketCreate = 180,
        XsightTicketStatusUpdate,

        SecurityRoleCreate = 200,
        SecurityRoleUpdate,
        SecurityRoleDelete,
        SecurityRoleRename,
        SecurityRolePermissionsUpdate,
        SecurityRoleDeviceGroupsUpdate,
        SecurityRoleDeviceTypesUpdate,

        CanvasCreate = 220,
        CanvasUpdate,
        CanvasDelete,

        GroupMappingCreate = 240,
        GroupMappingUpdate,
        GroupMappingDelete,
        GroupMappingActiveToggle,

        DeviceTypeActiveToggle = 260,
        DeviceTypeDefinitionImported,

        SystemRootCertificateImport = 280,
        SystemComponentsCertificateUpdate,
        SystemComponentsCertificateDeploy,
        SystemRootCertificateActivate,
        SystemRootCertificateDelete,
        SystemRootCertificateGenerate,

        CaCertTemplateCreate = 300,
        CaCertTemplateUpdate,
        CaCertTemplateDelete,

        CertTemplateCreate = 320,
        CertTemplateUpdate,
        CertTemplateDelete,

        StoredPropertyCreate = 340,
        StoredPropertyUpdate,
        StoredPropertyDelete,
        BulkImportStoredPropertyValues,
        BulkImportStoredPropertyGroupValues,

        ProtocolAdapterRename = 360,
        ProtocolAdapterDelete,
        ProtocolAdapterAction,
        ProtocolAdapterRemoteUpdate,

        ProtocolInstanceRename = 380,
        ProtocolInstanceRegister,
        ProtocolInstanceUnregister,
        ProtocolAction,

        /// <summary>
        /// Eight network inventory codes, 400 to 407.
        /// </summary>
        NetworkInventorySearch = 400,
        NetworkInventoryReportCreate,
        NetworkInventoryReportUpdate,
        NetworkInventoryReportDelete,
        NetworkInventoryExport,
        NetworkInventoryDeviceUpdate,
        NetworkInventoryDeviceDelete,
        NetworkInventoryDeviceDeleteFromReport,

        /// <summary>
        /// The fullest block, running from 420 to 433.
        /// </summary>
        UserCreate = 420,
        UserUpdate,
        UserRoleUpdate,
        UserDisable,
        UserAnonymize,
        UserPasswordChange,
        GroupRoleUpdate,
        UserUnlock,
        UserGroupImport,
        UserGroupDelete,
        UserPasswordResetRequested,
        UserPasswordResetConfirmed,
        UserPasswordReset,
        UserForceLogout,

        FsFileUpload = 440,
        FsFileDownload,
        FsRootDownload,
        FsFilesDelete,
        FsFileExpiryUpdate,
        FsFilesSendToDevice,

        ActionConfigurationCreate = 460,
        ActionConfigurationUpdate,
        ActionConfigurationDelete,

        GlobalSettingUpdate = 480,
        LogLevelUpdate,
        SyslogConfigUpdate,
        FeLoginTimeoutConfigUpdate,

        ApiClientCreate = 500,
        ApiClientUpdate,
        ApiClientDelete,
        ApiClientActiveToggle,

        LocalAuthEnable = 520,
        IdpAuthToggle,
        IdpAuthCreate,
        IdpAuthUpdate,
        IdpAuthDelete,

        ReportCreate = 540,
        ReportUpdate,
        ReportDelete,
        ReportScheduleCreate,
        ReportScheduleUpdate,
        ReportScheduleDelete,

        HistoricalDataExported = 560,
        DeviceDataExported,
        AuditLogsExported,

        /// <summary>
        /// A block with a single member, 580.
        /// </summary>
        SystemLogDownloaded = 580,

        LdapConnectionCreate = 600,
        LdapConnectionUpdate,
        LdapConnectionDelete,
        LdapConnectionActivate,
        LdapConnectionDeactivate,

        SavedSearchCreate = 620,
        SavedSearchUpdate,
        SavedSearchDelete,

        FirmwareMetadataUpload = 640,
        FirmwareMetadataUpdate,
        FirmwareMetadataDelete,

        /// <summary>
        /// Both values are explicit; LdapUserImported's 661 equals what it would get implicitly.
        /// </summary>
        BrandingSettingsUpdated = 660,
        LdapUserImported = 661,
    }
}
