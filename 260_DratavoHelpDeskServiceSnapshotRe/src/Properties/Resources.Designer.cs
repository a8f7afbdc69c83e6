namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dratavo.HelpDesk.Service.Snapshot.RestApi.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ArrayItemSeparator {
            get {
                return ResourceManager.GetString("ArrayItemSeparator", resourceCulture);
            }
        }
        
        internal static string Snapshot_AccountActivationPending {
            get {
                return ResourceManager.GetString("Snapshot_AccountActivationPending", resourceCulture);
            }
        }
        
        internal static string SnapshotEnum_AccountType_Unknown {
            get {
                return ResourceManager.GetString("SnapshotEnum_AccountType_Unknown", resourceCulture);
            }
        }
        
        internal static string SnapshotEnum_AndroidStatus_Disabled {
            get {
                return ResourceManager.GetString("SnapshotEnum_AndroidStatus_Disabled", resourceCulture);
            }
        }
        
        internal static string SnapshotEnum_AndroidStatus_GoogleAccount {
            get {
                return ResourceManager.GetString("SnapshotEnum_AndroidStatus_GoogleAccount", resourceCulture);
            }
        }
        
        internal static string SnapshotEnum_AndroidStatus_ManagedGooglePlayAccount {
            get {
                return ResourceManager.GetString("SnapshotEnum_AndroidStatus_ManagedGooglePlayAccount", resourceCulture);
            }
        }
        
        internal static string SnapshotEnum_AndroidStatus_SkipGoogleAccountAddition {
            get {
                return ResourceManager.GetString("SnapshotEnum_AndroidStatus_SkipGoogleAccountAddition", resourceCulture);
            }
        }
        
        internal static string SnapshotEnum_ManagementType_AfwManagedDevice {
            get {
                return ResourceManager.GetString("SnapshotEnum_ManagementType_AfwManagedDevice", resourceCulture);
            }
        }
        
        internal static string SnapshotEnum_ManagementType_AfwManagedProfile {
            get {
                return ResourceManager.GetString("SnapshotEnum_ManagementType_AfwManagedProfile", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ActivationLockBypassCode {
            get {
                return ResourceManager.GetString("SnapshotProperty_ActivationLockBypassCode", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ActivationLockBypassStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_ActivationLockBypassStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AdvancedConfiguration_Configuration {
            get {
                return ResourceManager.GetString("SnapshotProperty_AdvancedConfiguration_Configuration", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AdvancedConfiguration_LastUpdate {
            get {
                return ResourceManager.GetString("SnapshotProperty_AdvancedConfiguration_LastUpdate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AdvancedConfiguration_Origin {
            get {
                return ResourceManager.GetString("SnapshotProperty_AdvancedConfiguration_Origin", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AfwIdentity {
            get {
                return ResourceManager.GetString("SnapshotProperty_AfwIdentity", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AfwManagementType {
            get {
                return ResourceManager.GetString("SnapshotProperty_AfwManagementType", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AfwStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_AfwStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AgentUpgradeEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_AgentUpgradeEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AgentVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_AgentVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AndroidApiLevel {
            get {
                return ResourceManager.GetString("SnapshotProperty_AndroidApiLevel", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AndroidDeviceAdmin {
            get {
                return ResourceManager.GetString("SnapshotProperty_AndroidDeviceAdmin", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AndroidForWork {
            get {
                return ResourceManager.GetString("SnapshotProperty_AndroidForWork", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AndroidRCLibraryVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_AndroidRCLibraryVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Antivirus {
            get {
                return ResourceManager.GetString("SnapshotProperty_Antivirus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AntivirusDefinitionsVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_AntivirusDefinitionsVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AppleDEP {
            get {
                return ResourceManager.GetString("SnapshotProperty_AppleDEP", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Applications_ApplicationId {
            get {
                return ResourceManager.GetString("SnapshotProperty_Applications_ApplicationId", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Applications_Name {
            get {
                return ResourceManager.GetString("SnapshotProperty_Applications_Name", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Applications_Status {
            get {
                return ResourceManager.GetString("SnapshotProperty_Applications_Status", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Applications_Version {
            get {
                return ResourceManager.GetString("SnapshotProperty_Applications_Version", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AsuLevel {
            get {
                return ResourceManager.GetString("SnapshotProperty_AsuLevel", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AvailableMemory {
            get {
                return ResourceManager.GetString("SnapshotProperty_AvailableMemory", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AvailableSDCardStorage {
            get {
                return ResourceManager.GetString("SnapshotProperty_AvailableSDCardStorage", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_AvailableStorage {
            get {
                return ResourceManager.GetString("SnapshotProperty_AvailableStorage", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_BackupBatteryStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_BackupBatteryStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_BatteryStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_BatteryStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_BiosVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_BiosVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_BluetoothMACAddress {
            get {
                return ResourceManager.GetString("SnapshotProperty_BluetoothMACAddress", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_BuildSecurityPatch {
            get {
                return ResourceManager.GetString("SnapshotProperty_BuildSecurityPatch", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_BuildVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_BuildVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CanResetPassword {
            get {
                return ResourceManager.GetString("SnapshotProperty_CanResetPassword", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CarrierSettingsVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_CarrierSettingsVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CellularCarrier {
            get {
                return ResourceManager.GetString("SnapshotProperty_CellularCarrier", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CellularSignalStrength {
            get {
                return ResourceManager.GetString("SnapshotProperty_CellularSignalStrength", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CellularTechnology {
            get {
                return ResourceManager.GetString("SnapshotProperty_CellularTechnology", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CompanyHubStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_CompanyHubStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ComplianceItems {
            get {
                return ResourceManager.GetString("SnapshotProperty_ComplianceItems", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ComplianceStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_ComplianceStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CpuId {
            get {
                return ResourceManager.GetString("SnapshotProperty_CpuId", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CpuType {
            get {
                return ResourceManager.GetString("SnapshotProperty_CpuType", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CurrentMCC {
            get {
                return ResourceManager.GetString("SnapshotProperty_CurrentMCC", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CurrentMNC {
            get {
                return ResourceManager.GetString("SnapshotProperty_CurrentMNC", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CustomAttributes {
            get {
                return ResourceManager.GetString("SnapshotProperty_CustomAttributes", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_CustomData {
            get {
                return ResourceManager.GetString("SnapshotProperty_CustomData", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DataRoamingEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_DataRoamingEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceFirmwareUpgrade {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceFirmwareUpgrade", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceId {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceId", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceKnoxLicense {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceKnoxLicense", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceName {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceTerms {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceTerms", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_CustomProperty1 {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_CustomProperty1", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_CustomProperty2 {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_CustomProperty2", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_CustomProperty3 {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_CustomProperty3", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_DomainName {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_DomainName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_Email {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_Email", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_FirstName {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_FirstName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_Identifier {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_Identifier", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_LastName {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_LastName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_MiddleName {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_MiddleName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_PhoneNumber {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_PhoneNumber", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_UPN {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_UPN", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserInfo_UserName {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserInfo_UserName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DeviceUserRole {
            get {
                return ResourceManager.GetString("SnapshotProperty_DeviceUserRole", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DistributionType {
            get {
                return ResourceManager.GetString("SnapshotProperty_DistributionType", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_DMRevision {
            get {
                return ResourceManager.GetString("SnapshotProperty_DMRevision", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_EfotaFirmwareVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_EfotaFirmwareVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ElmStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_ElmStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_EnrollmentTime {
            get {
                return ResourceManager.GetString("SnapshotProperty_EnrollmentTime", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ExchangeBlocked {
            get {
                return ResourceManager.GetString("SnapshotProperty_ExchangeBlocked", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ExchangeStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_ExchangeStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Family {
            get {
                return ResourceManager.GetString("SnapshotProperty_Family", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_FdeEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_FdeEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_FdeEncryptedPersonalRecoveryKey {
            get {
                return ResourceManager.GetString("SnapshotProperty_FdeEncryptedPersonalRecoveryKey", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_FdeHasInstitutionalRecoveryKey {
            get {
                return ResourceManager.GetString("SnapshotProperty_FdeHasInstitutionalRecoveryKey", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_FdeHasPersonalRecoveryKey {
            get {
                return ResourceManager.GetString("SnapshotProperty_FdeHasPersonalRecoveryKey", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_FirmwareVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_FirmwareVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_HardwareEncryptionCaps {
            get {
                return ResourceManager.GetString("SnapshotProperty_HardwareEncryptionCaps", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_HardwareSerialNumber {
            get {
                return ResourceManager.GetString("SnapshotProperty_HardwareSerialNumber", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_HardwareVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_HardwareVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_HealthAttestationComplianceReport {
            get {
                return ResourceManager.GetString("SnapshotProperty_HealthAttestationComplianceReport", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_HostName {
            get {
                return ResourceManager.GetString("SnapshotProperty_HostName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ICCID {
            get {
                return ResourceManager.GetString("SnapshotProperty_ICCID", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Iccidsim2 {
            get {
                return ResourceManager.GetString("SnapshotProperty_Iccidsim2", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IMEI_MEID_ESN {
            get {
                return ResourceManager.GetString("SnapshotProperty_IMEI_MEID_ESN", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IMEI_MEID_ESN_SIM2 {
            get {
                return ResourceManager.GetString("SnapshotProperty_IMEI_MEID_ESN_SIM2", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_InRoaming {
            get {
                return ResourceManager.GetString("SnapshotProperty_InRoaming", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_InRoamingSIM2 {
            get {
                return ResourceManager.GetString("SnapshotProperty_InRoamingSIM2", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IntegratedApplications {
            get {
                return ResourceManager.GetString("SnapshotProperty_IntegratedApplications", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IntegrityServiceBaselineStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_IntegrityServiceBaselineStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Ipv6 {
            get {
                return ResourceManager.GetString("SnapshotProperty_Ipv6", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsActivationLockEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsActivationLockEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsAgentCompatible {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsAgentCompatible", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsAgentless {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsAgentless", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsAgentOnline {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsAgentOnline", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsDecryptionKeySet {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsDecryptionKeySet", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsDeviceLocatorServiceEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsDeviceLocatorServiceEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsDoNotDisturbInEffect {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsDoNotDisturbInEffect", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsEncrypted {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsEncrypted", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsEnrolled {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsEnrolled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsITunesStoreAccountActive {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsITunesStoreAccountActive", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsLearning {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsLearning", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsMdmLostModeEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsMdmLostModeEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsOSSecure {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsOSSecure", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsPersonalHotspotEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsPersonalHotspotEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsSMode {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsSMode", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsSupervised {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsSupervised", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_IsVirtual {
            get {
                return ResourceManager.GetString("SnapshotProperty_IsVirtual", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ItunesIdHash {
            get {
                return ResourceManager.GetString("SnapshotProperty_ItunesIdHash", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Knox {
            get {
                return ResourceManager.GetString("SnapshotProperty_Knox", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Knox_IntegrityServiceBaselineStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_Knox_IntegrityServiceBaselineStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Knox_KnoxAttestationCapability {
            get {
                return ResourceManager.GetString("SnapshotProperty_Knox_KnoxAttestationCapability", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Knox_KnoxAttestationStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_Knox_KnoxAttestationStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Knox_KnoxCapability {
            get {
                return ResourceManager.GetString("SnapshotProperty_Knox_KnoxCapability", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_AvailableSeats {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_AvailableSeats", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_Enabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_Enabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_EndDate {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_EndDate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_LicenseGuid {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_LicenseGuid", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_LicenseKey {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_LicenseKey", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_LicenseStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_LicenseStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_LicenseType {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_LicenseType", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_OrderNumber {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_OrderNumber", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_StartDate {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_StartDate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_TotalSeats {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_TotalSeats", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_KnoxLicense_UpdateDate {
            get {
                return ResourceManager.GetString("SnapshotProperty_KnoxLicense_UpdateDate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Language {
            get {
                return ResourceManager.GetString("SnapshotProperty_Language", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LastAgentConnectTime {
            get {
                return ResourceManager.GetString("SnapshotProperty_LastAgentConnectTime", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LastAgentDisconnectTime {
            get {
                return ResourceManager.GetString("SnapshotProperty_LastAgentDisconnectTime", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LastCheckInTime {
            get {
                return ResourceManager.GetString("SnapshotProperty_LastCheckInTime", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LastEmptyQuarantine {
            get {
                return ResourceManager.GetString("SnapshotProperty_LastEmptyQuarantine", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LastLoggedOnAt {
            get {
                return ResourceManager.GetString("SnapshotProperty_LastLoggedOnAt", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LastLoggedOnUser {
            get {
                return ResourceManager.GetString("SnapshotProperty_LastLoggedOnUser", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LastStatusUpdate {
            get {
                return ResourceManager.GetString("SnapshotProperty_LastStatusUpdate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LastVirusDefUpdate {
            get {
                return ResourceManager.GetString("SnapshotProperty_LastVirusDefUpdate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LastVirusScan {
            get {
                return ResourceManager.GetString("SnapshotProperty_LastVirusScan", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_LifeGuardVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_LifeGuardVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_MACAddress {
            get {
                return ResourceManager.GetString("SnapshotProperty_MACAddress", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ManagementProfileSigningCertificateExpiry {
            get {
                return ResourceManager.GetString("SnapshotProperty_ManagementProfileSigningCertificateExpiry", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ManagementProfileUpdateTime {
            get {
                return ResourceManager.GetString("SnapshotProperty_ManagementProfileUpdateTime", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Manufacturer {
            get {
                return ResourceManager.GetString("SnapshotProperty_Manufacturer", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ManufacturerSerialNumber {
            get {
                return ResourceManager.GetString("SnapshotProperty_ManufacturerSerialNumber", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_MdmClientCertificateHash {
            get {
                return ResourceManager.GetString("SnapshotProperty_MdmClientCertificateHash", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Memory {
            get {
                return ResourceManager.GetString("SnapshotProperty_Memory", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Mode {
            get {
                return ResourceManager.GetString("SnapshotProperty_Mode", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Model {
            get {
                return ResourceManager.GetString("SnapshotProperty_Model", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ModelNumber {
            get {
                return ResourceManager.GetString("SnapshotProperty_ModelNumber", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ModemFirmwareVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_ModemFirmwareVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_MultiUserDeviceInfo {
            get {
                return ResourceManager.GetString("SnapshotProperty_MultiUserDeviceInfo", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_MXVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_MXVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_NetworkBSSID {
            get {
                return ResourceManager.GetString("SnapshotProperty_NetworkBSSID", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_NetworkConnectionType {
            get {
                return ResourceManager.GetString("SnapshotProperty_NetworkConnectionType", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_NetworkRSSI {
            get {
                return ResourceManager.GetString("SnapshotProperty_NetworkRSSI", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_NetworkSSID {
            get {
                return ResourceManager.GetString("SnapshotProperty_NetworkSSID", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_OEMVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_OEMVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_OSBaseEdition {
            get {
                return ResourceManager.GetString("SnapshotProperty_OSBaseEdition", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_OSEditionId {
            get {
                return ResourceManager.GetString("SnapshotProperty_OSEditionId", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_OSVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_OSVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Packages_ContainingProfileName {
            get {
                return ResourceManager.GetString("SnapshotProperty_Packages_ContainingProfileName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Packages_InstallationOrder {
            get {
                return ResourceManager.GetString("SnapshotProperty_Packages_InstallationOrder", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Packages_Name {
            get {
                return ResourceManager.GetString("SnapshotProperty_Packages_Name", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Packages_Status {
            get {
                return ResourceManager.GetString("SnapshotProperty_Packages_Status", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Packages_Version {
            get {
                return ResourceManager.GetString("SnapshotProperty_Packages_Version", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Pas {
            get {
                return ResourceManager.GetString("SnapshotProperty_Pas", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_PasscodeEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_PasscodeEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_PasscodeStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_PasscodeStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Path {
            get {
                return ResourceManager.GetString("SnapshotProperty_Path", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_PersonalizedName {
            get {
                return ResourceManager.GetString("SnapshotProperty_PersonalizedName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_PhoneNumber {
            get {
                return ResourceManager.GetString("SnapshotProperty_PhoneNumber", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_PhoneNumberSIM2 {
            get {
                return ResourceManager.GetString("SnapshotProperty_PhoneNumberSIM2", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Platform {
            get {
                return ResourceManager.GetString("SnapshotProperty_Platform", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_PrinterAdminServer {
            get {
                return ResourceManager.GetString("SnapshotProperty_PrinterAdminServer", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Processor {
            get {
                return ResourceManager.GetString("SnapshotProperty_Processor", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ProductIdentification {
            get {
                return ResourceManager.GetString("SnapshotProperty_ProductIdentification", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ProductName {
            get {
                return ResourceManager.GetString("SnapshotProperty_ProductName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Profiles_AssignmentDate {
            get {
                return ResourceManager.GetString("SnapshotProperty_Profiles_AssignmentDate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Profiles_InstallMethod {
            get {
                return ResourceManager.GetString("SnapshotProperty_Profiles_InstallMethod", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Profiles_Name {
            get {
                return ResourceManager.GetString("SnapshotProperty_Profiles_Name", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Profiles_Status {
            get {
                return ResourceManager.GetString("SnapshotProperty_Profiles_Status", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Profiles_Version {
            get {
                return ResourceManager.GetString("SnapshotProperty_Profiles_Version", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ProvisioningProfiles_ApplicationName {
            get {
                return ResourceManager.GetString("SnapshotProperty_ProvisioningProfiles_ApplicationName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ProvisioningProfiles_ExpirationDate {
            get {
                return ResourceManager.GetString("SnapshotProperty_ProvisioningProfiles_ExpirationDate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ProvisioningProfiles_ProfileName {
            get {
                return ResourceManager.GetString("SnapshotProperty_ProvisioningProfiles_ProfileName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ProvisioningProfiles_Status {
            get {
                return ResourceManager.GetString("SnapshotProperty_ProvisioningProfiles_Status", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_RadioVersion {
            get {
                return ResourceManager.GetString("SnapshotProperty_RadioVersion", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Rules_EndDate {
            get {
                return ResourceManager.GetString("SnapshotProperty_Rules_EndDate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Rules_IsEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_Rules_IsEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Rules_Name {
            get {
                return ResourceManager.GetString("SnapshotProperty_Rules_Name", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Rules_RuleType {
            get {
                return ResourceManager.GetString("SnapshotProperty_Rules_RuleType", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_Rules_StartDate {
            get {
                return ResourceManager.GetString("SnapshotProperty_Rules_StartDate", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SafetynetAttestationStatus {
            get {
                return ResourceManager.GetString("SnapshotProperty_SafetynetAttestationStatus", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ScreenResolution {
            get {
                return ResourceManager.GetString("SnapshotProperty_ScreenResolution", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SelectedApn {
            get {
                return ResourceManager.GetString("SnapshotProperty_SelectedApn", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_ServerName {
            get {
                return ResourceManager.GetString("SnapshotProperty_ServerName", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SharedDeviceUser {
            get {
                return ResourceManager.GetString("SnapshotProperty_SharedDeviceUser", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SIMCarrierNetwork {
            get {
                return ResourceManager.GetString("SnapshotProperty_SIMCarrierNetwork", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SoftwareUpdates {
            get {
                return ResourceManager.GetString("SnapshotProperty_SoftwareUpdates", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SubscriberMCC {
            get {
                return ResourceManager.GetString("SnapshotProperty_SubscriberMCC", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SubscriberMNC {
            get {
                return ResourceManager.GetString("SnapshotProperty_SubscriberMNC", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SubscriberNumber {
            get {
                return ResourceManager.GetString("SnapshotProperty_SubscriberNumber", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SubscriberNumberSIM2 {
            get {
                return ResourceManager.GetString("SnapshotProperty_SubscriberNumberSIM2", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_SupportedApis {
            get {
                return ResourceManager.GetString("SnapshotProperty_SupportedApis", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_TimeZone {
            get {
                return ResourceManager.GetString("SnapshotProperty_TimeZone", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_TotalExternalStorage {
            get {
                return ResourceManager.GetString("SnapshotProperty_TotalExternalStorage", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_TotalMemory {
            get {
                return ResourceManager.GetString("SnapshotProperty_TotalMemory", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_TotalSDCardStorage {
            get {
                return ResourceManager.GetString("SnapshotProperty_TotalSDCardStorage", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_TotalStorage {
            get {
                return ResourceManager.GetString("SnapshotProperty_TotalStorage", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_UserIdentities {
            get {
                return ResourceManager.GetString("SnapshotProperty_UserIdentities", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_UserIdHash {
            get {
                return ResourceManager.GetString("SnapshotProperty_UserIdHash", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_UserProfileAssignedToAuthenticatingUser {
            get {
                return ResourceManager.GetString("SnapshotProperty_UserProfileAssignedToAuthenticatingUser", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_UserProfileAssignee {
            get {
                return ResourceManager.GetString("SnapshotProperty_UserProfileAssignee", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_VoiceRoamingEnabled {
            get {
                return ResourceManager.GetString("SnapshotProperty_VoiceRoamingEnabled", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_VppInformation {
            get {
                return ResourceManager.GetString("SnapshotProperty_VppInformation", resourceCulture);
            }
        }
        
        internal static string SnapshotProperty_WifiMac {
            get {
                return ResourceManager.GetString("SnapshotProperty_WifiMac", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_AdvancedConfiguration {
            get {
                return ResourceManager.GetString("SnapshotSection_AdvancedConfiguration", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_AndroidEnterprise {
            get {
                return ResourceManager.GetString("SnapshotSection_AndroidEnterprise", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_AndroidEnterpriseDetails {
            get {
                return ResourceManager.GetString("SnapshotSection_AndroidEnterpriseDetails", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Antivirus {
            get {
                return ResourceManager.GetString("SnapshotSection_Antivirus", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_AppleDep {
            get {
                return ResourceManager.GetString("SnapshotSection_AppleDep", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_AppleVpp {
            get {
                return ResourceManager.GetString("SnapshotSection_AppleVpp", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Applications {
            get {
                return ResourceManager.GetString("SnapshotSection_Applications", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_CellularDetails {
            get {
                return ResourceManager.GetString("SnapshotSection_CellularDetails", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Compliance {
            get {
                return ResourceManager.GetString("SnapshotSection_Compliance", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Configuration {
            get {
                return ResourceManager.GetString("SnapshotSection_Configuration", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_CustomAttributes {
            get {
                return ResourceManager.GetString("SnapshotSection_CustomAttributes", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_CustomData {
            get {
                return ResourceManager.GetString("SnapshotSection_CustomData", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_DecryptFile {
            get {
                return ResourceManager.GetString("SnapshotSection_DecryptFile", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Details {
            get {
                return ResourceManager.GetString("SnapshotSection_Details", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_DeviceStatuses {
            get {
                return ResourceManager.GetString("SnapshotSection_DeviceStatuses", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_FirmwareUpgrades {
            get {
                return ResourceManager.GetString("SnapshotSection_FirmwareUpgrades", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_HardwareDetails {
            get {
                return ResourceManager.GetString("SnapshotSection_HardwareDetails", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_HealthAttestation {
            get {
                return ResourceManager.GetString("SnapshotSection_HealthAttestation", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Knox {
            get {
                return ResourceManager.GetString("SnapshotSection_Knox", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Packages {
            get {
                return ResourceManager.GetString("SnapshotSection_Packages", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Profiles {
            get {
                return ResourceManager.GetString("SnapshotSection_Profiles", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_ProvisioningProfiles {
            get {
                return ResourceManager.GetString("SnapshotSection_ProvisioningProfiles", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Rules {
            get {
                return ResourceManager.GetString("SnapshotSection_Rules", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_Security {
            get {
                return ResourceManager.GetString("SnapshotSection_Security", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_SharedDeviceUser {
            get {
                return ResourceManager.GetString("SnapshotSection_SharedDeviceUser", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_SoftwareUpdates {
            get {
                return ResourceManager.GetString("SnapshotSection_SoftwareUpdates", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_UserDetails {
            get {
                return ResourceManager.GetString("SnapshotSection_UserDetails", resourceCulture);
            }
        }
        
        internal static string SnapshotSection_UserProfileAssignment {
            get {
                return ResourceManager.GetString("SnapshotSection_UserProfileAssignment", resourceCulture);
            }
        }
    }
}
