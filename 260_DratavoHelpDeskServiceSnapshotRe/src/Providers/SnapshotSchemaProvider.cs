/*
 * Builds a fixed, nested description of a device snapshot: three top-level SnapshotSection
 * objects, each holding child sections whose Properties dictionaries list SnapshotProperty entries
 * by key, with every Value left null. Each section and property gets a display caption from
 * GetCaption, which looks up a resource string named from a prefix plus the key and falls back to
 * the bare key when the lookup yields nothing. The same build path serves two callers.
 * CreateSnapshotSchema returns the tree. GetMissingResources first installs a fresh set in
 * _missingResourceNames, runs the build only for its side effects, and returns the resource names
 * GetCaption could not resolve. Captions depend on the culture that is current while the build
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Dratavo.HelpDesk.Service.Contracts.Snapshot;
using Dratavo.HelpDesk.Service.Snapshot.RestApi.Properties;

namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers
{
    /// <summary>
    /// Implements ISnapshotSchemaProvider. Each call to CreateSnapshotSchema builds a new tree of
    /// sections and properties, so callers never share section objects between calls. The only
    /// state kept between calls is _missingResourceNames, which GetMissingResources creates and
    /// GetCaption fills.
    /// </summary>
    public class SnapshotSchemaProvider : ISnapshotSchemaProvider
    {
        #region Member fields

        #region Missing Resource Handling
        
        /// <summary>
        /// Used to detect which resources are going missing before attempting to retrieve their values.
        /// Set when SnapshotSchemaProvider.GetMissingResources() runs. 
        /// </summary>
        HashSet<string> _missingResourceNames;

        #endregion
        #endregion

        #region ISnapshotSchemaProvider methods
        /// <summary>
        /// Assembles the top-level schema. Each call rebuilds the whole tree and performs one
        /// resource lookup per section and per property. A new dictionary is returned each time, so
        /// changes a caller makes to it do not reach later calls.
        /// </summary>
        public Dictionary<string, SnapshotSection> CreateSnapshotSchema()
        {
            // The outer dictionary keys are not always the sections' own Key values. The entry
            // stored under "Configurations" holds a section whose Key is "Configuration", so its
            // caption resource is looked up as "SnapshotSection_Configuration".
            return new Dictionary<string, SnapshotSection>
                {
                    { "Details", CreateDetailsSection() },
                    { "Configurations", CreateConfigurationsSection()},
                    { "Applications", CreateApplicationsSection() }
                };
        }

        /// <summary>
        /// Creates an empty section carrying only its key and caption. The helper methods below add
        /// to its Sections and Properties right after creating it, so SnapshotSection must supply
        /// both collections already created.
        /// </summary>
        public SnapshotSection CreateSnapshotSection(string key)
        {
            // The caption resource name is "SnapshotSection_" followed by the key. For example,
            // key "Knox" gives "SnapshotSection_Knox". If that resource is absent, the caption is
            // the plain text "Knox".
            return new SnapshotSection { Key = key,  ResourceCaption = GetCaption("SnapshotSection_", key)};
        }

        /// <summary>
        /// Reports which caption resources the schema needs but cannot find in the current culture.
        /// Each name appears once because the result is a HashSet. Section names and property names
        /// are mixed in one set and are distinguished only by their "SnapshotSection_" or
        /// "SnapshotProperty_" prefix.
        /// </summary>
        public IEnumerable<string> GetMissingResources()
        {
            // A new set replaces any earlier one, so each call reports only the misses from its
            // own build. Callers who kept the previous result keep the old set object.
            _missingResourceNames = new HashSet<string>();

            // The returned tree is thrown away. The call exists only so that every GetCaption
            // lookup runs while the set is installed, and that requires the field to be assigned
            // first, as the line above does.
            CreateSnapshotSchema();

            // The set is handed out as an IEnumerable but is the same object still held in the
            // field. Any later schema build on this instance can add names to it.
            return _missingResourceNames;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Builds the "Details" top-level section from twenty child sections. Dictionary.Add throws
        /// ArgumentException on a repeated key, so every child key added here must be unique within
        /// this section.
        /// </summary>
        private SnapshotSection CreateDetailsSection()
        {
            var detailsSection = CreateSnapshotSection("Details");

            // Each child is fully built, with all of its caption lookups done, before it is added.
            // A resource miss inside any child therefore reaches _missingResourceNames even if a
            // later Add throws.
            detailsSection.Sections.Add("Compliance", CreateDetailsComplianceSection());
            // A child stored under "Details" inside the parent "Details": both sections have the
            // Key "Details", so both look up the caption resource "SnapshotSection_Details" and
            // show the same caption.
            detailsSection.Sections.Add("Details", CreateDetailsInfoSection());
            detailsSection.Sections.Add("SoftwareUpdates", CreateSoftwareUpdatesSection());
            detailsSection.Sections.Add("HardwareDetails", CreateHardwareDetailsSection());
            // Stored under "Statuses", but the child's own Key is "DeviceStatuses". Readers of the
            // tree use "Statuses", while its caption comes from "SnapshotSection_DeviceStatuses".
            detailsSection.Sections.Add("Statuses", CreateDeviceStatusesSection());
            detailsSection.Sections.Add("UserDetails",CreateUserDetailsSection());
            detailsSection.Sections.Add("UserProfileAssignment", CreateUserProfileAssignmentSection());
            detailsSection.Sections.Add("Security", CreateSecuritySection());
            detailsSection.Sections.Add("CellularDetails", CreateCellularDetailsSection());
            detailsSection.Sections.Add("Antivirus", CreateAntivirusDetailsSection());
            detailsSection.Sections.Add("CustomAttributes", CreateCustomAttributesSection());
            detailsSection.Sections.Add("CustomData", CreateCustomDataSection());
            detailsSection.Sections.Add("Knox", CreateKnoxSection());
            detailsSection.Sections.Add("AndroidEnterpriseDetails", CreateAndroidEnterpriseDetailsSection());
            detailsSection.Sections.Add("AppleDep", CreateAppleDepSection());
            detailsSection.Sections.Add("AppleVpp", CreateAppleVppSection());
            // Stored under "HealthAttestationDetails", while the section built for it has the Key
            // "HealthAttestation", which is also the name used for its caption resource.
            detailsSection.Sections.Add("HealthAttestationDetails",CreateHealthAttestationSection());
            detailsSection.Sections.Add("DecryptFile", CreateDecryptFileSection());
            detailsSection.Sections.Add("FirmwareUpgrades", CreateFirmwareUpgradeSection());
            detailsSection.Sections.Add("SharedDeviceUser", CreateSharedDeviceUserSection());

            return detailsSection;
        }

        /// <summary>
        /// Section with two properties, SharedDeviceUser and MultiUserDeviceInfo. The section key
        /// and the first property key are both "SharedDeviceUser", but their captions come from
        /// separate resources because the prefixes differ.
        /// </summary>
        private SnapshotSection CreateSharedDeviceUserSection()
        {
            var sharedDeviceUserSection = CreateSnapshotSection("SharedDeviceUser");

            // No qualifier is passed, so the property caption resource is
            // "SnapshotProperty_SharedDeviceUser", while the section's caption resource is
            // "SnapshotSection_SharedDeviceUser".
            var sharedDeviceUser = CreateSnapshotProperty("SharedDeviceUser", null);
            sharedDeviceUserSection.Properties.Add("SharedDeviceUser", sharedDeviceUser);

            var multiUserDeviceInfo = CreateSnapshotProperty("MultiUserDeviceInfo", null);
            sharedDeviceUserSection.Properties.Add("MultiUserDeviceInfo", multiUserDeviceInfo);

            return sharedDeviceUserSection;
        }

        /// <summary>
        /// Four properties whose keys begin with "Fde". Each one's dictionary key matches its
        /// property Key, so lookups and captions use the same spelling.
        /// </summary>
        private SnapshotSection CreateSecuritySection()
        {
            var section = CreateSnapshotSection("Security");
            var fdeEnabled = CreateSnapshotProperty("FdeEnabled",null);
            section.Properties.Add("FdeEnabled",fdeEnabled);
            var fdeHasInstitutionalRecoveryKey = CreateSnapshotProperty("FdeHasInstitutionalRecoveryKey",null);
            section.Properties.Add("FdeHasInstitutionalRecoveryKey",fdeHasInstitutionalRecoveryKey);
            var fdeEncryptedPersonalRecoveryKey = CreateSnapshotProperty("FdeEncryptedPersonalRecoveryKey",null);
            section.Properties.Add("FdeEncryptedPersonalRecoveryKey",fdeEncryptedPersonalRecoveryKey);
            var fdeHasPersonalRecoveryKey = CreateSnapshotProperty("FdeHasPersonalRecoveryKey",null);
            section.Properties.Add("FdeHasPersonalRecoveryKey",fdeHasPersonalRecoveryKey);
            
            return section;
        }

        /// <summary>
        /// Two properties. The local variable holding UserProfileAssignee is named config, but the
        /// string key alone decides what is stored and which caption resource is used.
        /// </summary>
        private SnapshotSection CreateUserProfileAssignmentSection()
        {
            var section = CreateSnapshotSection("UserProfileAssignment");
            var userProfileAssigned = CreateSnapshotProperty("UserProfileAssignedToAuthenticatingUser", null);
            section.Properties.Add("UserProfileAssignedToAuthenticatingUser", userProfileAssigned);
            var config = CreateSnapshotProperty("UserProfileAssignee", null);
            section.Properties.Add("UserProfileAssignee", config);
            return section;
        }

        /// <summary>
        /// One-property section whose stored key, property Key and caption name all use
        /// "DeviceFirmwareUpgrade". The section key is "FirmwareUpgrades", the same as the key the
        /// parent stores it under.
        /// </summary>
        private SnapshotSection CreateFirmwareUpgradeSection()
        {
            var section = CreateSnapshotSection("FirmwareUpgrades");
            var config =  CreateSnapshotProperty("DeviceFirmwareUpgrade", null);
            section.Properties.Add("DeviceFirmwareUpgrade", config);
            return section;
        }

        /// <summary>
        /// One-property section; its caption resource names are "SnapshotSection_DecryptFile" and
        /// "SnapshotProperty_IsDecryptionKeySet".
        /// </summary>
        private SnapshotSection CreateDecryptFileSection()
        {
            var section = CreateSnapshotSection("DecryptFile");
            var isDecryptionKeySet = CreateSnapshotProperty("IsDecryptionKeySet",null);
            section.Properties.Add("IsDecryptionKeySet", isDecryptionKeySet);
            return section;
        }

        /// <summary>
        /// Section and property share the key "SoftwareUpdates". Their captions stay separate
        /// because one is looked up with "SnapshotSection_" and the other with "SnapshotProperty_".
        /// </summary>
        private SnapshotSection CreateSoftwareUpdatesSection()
        {
            var section = CreateSnapshotSection("SoftwareUpdates");
            var softwareUpdates = CreateSnapshotProperty("SoftwareUpdates", null);
            section.Properties.Add("SoftwareUpdates", softwareUpdates);
            return section;
        }

        /// <summary>
        /// One-property section; the property key "VppInformation" differs from the section key
        /// "AppleVpp", so a missing caption falls back to "VppInformation".
        /// </summary>
        private SnapshotSection CreateAppleVppSection()
        {
            var section = CreateSnapshotSection("AppleVpp");
            var vppInformation = CreateSnapshotProperty("VppInformation", null);
            section.Properties.Add("VppInformation", vppInformation);
            return section;
        }

        /// <summary>
        /// Built with the Key "HealthAttestation"; the parent stores it under a longer name. Its
        /// single property caption resource is
        /// "SnapshotProperty_HealthAttestationComplianceReport".
        /// </summary>
        private SnapshotSection CreateHealthAttestationSection()
        {
            var section = CreateSnapshotSection("HealthAttestation");
            var attestationReport = CreateSnapshotProperty("HealthAttestationComplianceReport", null);
            section.Properties.Add("HealthAttestationComplianceReport", attestationReport);
            return section;
        }

        /// <summary>
        /// The section key is "AppleDep" and the property key is "AppleDEP"; the two resource names
        /// are built from these exact spellings.
        /// </summary>
        private SnapshotSection CreateAppleDepSection()
        {
            var section = CreateSnapshotSection("AppleDep");
            var appleDepDevices = CreateSnapshotProperty("AppleDEP", null);
            section.Properties.Add("AppleDEP", appleDepDevices);
            return section;
        }
        /// <summary>
        /// Fifteen properties whose keys carry their own "Knox_" or "KnoxLicense_" text instead of
        /// a resource qualifier. The prefixes are part of the key itself, so they also appear in
        /// the dictionary key and in any fallback caption.
        /// </summary>
        private SnapshotSection CreateKnoxSection()
        {
            var section = CreateSnapshotSection("Knox");
            // With no qualifier, the resource name is "SnapshotProperty_Knox_KnoxCapability". If
            // it is missing, the caption shown is the raw key "Knox_KnoxCapability", underscore
            // included.
            var knoxCapability = CreateSnapshotProperty("Knox_KnoxCapability", null);
            section.Properties.Add("Knox_KnoxCapability",knoxCapability);
            var integrityServiceBaselineStatus = CreateSnapshotProperty("Knox_IntegrityServiceBaselineStatus", null);
            section.Properties.Add("Knox_IntegrityServiceBaselineStatus",integrityServiceBaselineStatus);

            var knoxAttestationCapability = CreateSnapshotProperty("Knox_KnoxAttestationCapability", null);
            section.Properties.Add("Knox_KnoxAttestationCapability", knoxAttestationCapability);

            var knoxAttestationStauts = CreateSnapshotProperty("Knox_KnoxAttestationStatus", null);
            section.Properties.Add("Knox_KnoxAttestationStatus", knoxAttestationStauts);

            // The "KnoxLicense_" keys keep these license fields apart from the "DeviceKnoxLicense"
            // property in the statuses section, because each key gives its own resource name.
            var licenseGuid = CreateSnapshotProperty("KnoxLicense_LicenseGuid", null);
            section.Properties.Add("KnoxLicense_LicenseGuid",licenseGuid);

            var licenseKey = CreateSnapshotProperty("KnoxLicense_LicenseKey", null);
            section.Properties.Add("KnoxLicense_LicenseKey", licenseKey);

            var licenseType = CreateSnapshotProperty("KnoxLicense_LicenseType", null);
            section.Properties.Add("KnoxLicense_LicenseType", licenseType);

            var licenseStatus = CreateSnapshotProperty("KnoxLicense_LicenseStatus", null);
            section.Properties.Add("KnoxLicense_LicenseStatus", licenseStatus);

            var orderNumber = CreateSnapshotProperty("KnoxLicense_OrderNumber", null);
            section.Properties.Add("KnoxLicense_OrderNumber",orderNumber);

            var startDate = CreateSnapshotProperty("KnoxLicense_StartDate", null);
            section.Properties.Add("KnoxLicense_StartDate",startDate);

            var endDate = CreateSnapshotProperty("KnoxLicense_EndDate", null);
            section.Properties.Add("KnoxLicense_EndDate",endDate);

            var totalSeats = CreateSnapshotProperty("KnoxLicense_TotalSeats", null);
            section.Properties.Add("KnoxLicense_TotalSeats", totalSeats);

            var availableSeats = CreateSnapshotProperty("KnoxLicense_AvailableSeats", null);
            section.Properties.Add("KnoxLicense_AvailableSeats", availableSeats);

            var updateDate = CreateSnapshotProperty("KnoxLicense_UpdateDate", null);
            section.Properties.Add("KnoxLicense_UpdateDate", updateDate);

            var enabled = CreateSnapshotProperty("KnoxLicense_Enabled", null);
            section.Properties.Add("KnoxLicense_Enabled", enabled);
            
            return section;
        }

        /// <summary>
        /// One-property section keyed "CustomData" at both levels; captions come from
        /// "SnapshotSection_CustomData" and "SnapshotProperty_CustomData".
        /// </summary>
        private SnapshotSection CreateCustomDataSection()
        {
            var section = CreateSnapshotSection("CustomData");
            var customData = CreateSnapshotProperty("CustomData", null);
            section.Properties.Add("CustomData", customData);
            return section;
        }

        /// <summary>
        /// Same shape as the custom data section, using the key "CustomAttributes" for both the
        /// section and its only property.
        /// </summary>
        private SnapshotSection CreateCustomAttributesSection()
        {
            var section = CreateSnapshotSection("CustomAttributes");
            var customAttributes = CreateSnapshotProperty("CustomAttributes", null);
            section.Properties.Add("CustomAttributes", customAttributes);
            return section;
        }

        /// <summary>
        /// Three properties with "Afw" keys. Dictionary keys and property Keys match exactly here.
        /// </summary>
        private SnapshotSection CreateAndroidEnterpriseDetailsSection()
        {
            var section = CreateSnapshotSection("AndroidEnterpriseDetails");

            var afwStatus = CreateSnapshotProperty("AfwStatus", null);
            section.Properties.Add("AfwStatus", afwStatus);

            var afwIdentity = CreateSnapshotProperty("AfwIdentity", null);
            section.Properties.Add("AfwIdentity", afwIdentity);

            var afwManagementType = CreateSnapshotProperty("AfwManagementType", null);
            section.Properties.Add("AfwManagementType", afwManagementType);

            return section;
        }

        /// <summary>
        /// Four properties. The local variable names differ from some keys, and the stored entries
        /// follow the string keys, for example "LastEmptyQuarantine".
        /// </summary>
        private SnapshotSection CreateAntivirusDetailsSection()
        {
            var section = CreateSnapshotSection("Antivirus");
            var antivirusDefinitionsVersion = CreateSnapshotProperty("AntivirusDefinitionsVersion", null);
            section.Properties.Add("AntivirusDefinitionsVersion",antivirusDefinitionsVersion);
            var lastEmptyQuarentine = CreateSnapshotProperty("LastEmptyQuarantine",null);
            section.Properties.Add("LastEmptyQuarantine",lastEmptyQuarentine);
            var lastVirusDefUpdate = CreateSnapshotProperty("LastVirusDefUpdate",null);
            section.Properties.Add("LastVirusDefUpdate",lastVirusDefUpdate);
            var lastVirusScan = CreateSnapshotProperty("LastVirusScan",null);
            section.Properties.Add("LastVirusScan",lastVirusScan);
            return section;
        }


        /// <summary>
        /// Both properties are created before either is added. Creation order decides the order of
        /// caption lookups; the order of Add calls decides insertion order.
        /// </summary>
        private SnapshotSection CreateDetailsComplianceSection()
        {
            var compliance = CreateSnapshotSection("Compliance");
            var complianceStatus = CreateSnapshotProperty("ComplianceStatus", null);
            var isAgentCompatible = CreateSnapshotProperty("IsAgentCompatible", null);

            compliance.Properties.Add("ComplianceStatus",complianceStatus);
            compliance.Properties.Add("IsAgentCompatible",isAgentCompatible);
            return compliance;
        }

        /// <summary>
        /// Eighteen user-related properties. Most dictionary keys equal their property Key, and one
        /// differs only in letter case.
        /// </summary>
        private SnapshotSection CreateUserDetailsSection()
        {
            var userDetails = CreateSnapshotSection("UserDetails");

            var deviceUserRole = CreateSnapshotProperty("DeviceUserRole", null);
            userDetails.Properties.Add("DeviceUserRole",deviceUserRole);

            // The "DeviceUserInfo_" text is part of the key, so the resource name is
            // "SnapshotProperty_DeviceUserInfo_UserName" and a missing caption falls back to
            // "DeviceUserInfo_UserName".
            var deviceUserName = CreateSnapshotProperty("DeviceUserInfo_UserName", null);
            userDetails.Properties.Add("DeviceUserInfo_UserName",deviceUserName);
            
            var deviceUserFirstName = CreateSnapshotProperty("DeviceUserInfo_FirstName", null);
            userDetails.Properties.Add("DeviceUserInfo_FirstName",deviceUserFirstName);

            var deviceUserMiddleName = CreateSnapshotProperty("DeviceUserInfo_MiddleName", null);
            userDetails.Properties.Add("DeviceUserInfo_MiddleName",deviceUserMiddleName);

            var deviceUserLastName = CreateSnapshotProperty("DeviceUserInfo_LastName", null);
            userDetails.Properties.Add("DeviceUserInfo_LastName",deviceUserLastName);

            var deviceUserDomainName = CreateSnapshotProperty("DeviceUserInfo_DomainName", null);
            userDetails.Properties.Add("DeviceUserInfo_DomainName",deviceUserDomainName);

            var deviceUserUPN = CreateSnapshotProperty("DeviceUserInfo_UPN", null);
            userDetails.Properties.Add("DeviceUserInfo_UPN",deviceUserUPN);

            var deviceUserPhoneNumber = CreateSnapshotProperty("DeviceUserInfo_PhoneNumber", null);
            userDetails.Properties.Add("DeviceUserInfo_PhoneNumber",deviceUserPhoneNumber);

            var deviceUserEmail = CreateSnapshotProperty("DeviceUserInfo_Email", null);
            userDetails.Properties.Add("DeviceUserInfo_Email",deviceUserEmail);

            var deviceUserCustomProperty1 = CreateSnapshotProperty("DeviceUserInfo_CustomProperty1", null);
            userDetails.Properties.Add("DeviceUserInfo_CustomProperty1",deviceUserCustomProperty1);

            var deviceUserCustomProperty2 = CreateSnapshotProperty("DeviceUserInfo_CustomProperty2", null);
            userDetails.Properties.Add("DeviceUserInfo_CustomProperty2", deviceUserCustomProperty2);

            var deviceUserCustomProperty3 = CreateSnapshotProperty("DeviceUserInfo_CustomProperty3", null);
            userDetails.Properties.Add("DeviceUserInfo_CustomProperty3",deviceUserCustomProperty3);

            var deviceUserId = CreateSnapshotProperty("DeviceUserInfo_Identifier", null);
            userDetails.Properties.Add("DeviceUserInfo_Identifier",deviceUserId);

            var userIdentities = CreateSnapshotProperty("UserIdentities",null);
            // The dictionary key is "userIdentities" while the property Key is "UserIdentities".
            // The default string comparer of Dictionary is case-sensitive, so lookups must use the
            // lower-case spelling, while the caption resource uses the upper-case Key.
            userDetails.Properties.Add("userIdentities",userIdentities);
            
            var lastLoggedOnTime = CreateSnapshotProperty("LastLoggedOnAt", null);
            userDetails.Properties.Add("LastLoggedOnAt",lastLoggedOnTime);

            var lastLoggedOnUser = CreateSnapshotProperty("LastLoggedOnUser", null);
            userDetails.Properties.Add("LastLoggedOnUser",lastLoggedOnUser);

            var userIdHash = CreateSnapshotProperty("UserIdHash", null);
            userDetails.Properties.Add("UserIdHash", userIdHash);

            return userDetails;
        }

        /// <summary>
        /// Twenty status properties, built under the section Key "DeviceStatuses". The parent
        /// places the section under "Statuses".
        /// </summary>
        private SnapshotSection CreateDeviceStatusesSection()
        {
            // The caption resource for this section is "SnapshotSection_DeviceStatuses", not one
            // derived from the parent's key "Statuses".
            var statuses = CreateSnapshotSection("DeviceStatuses");

            var canResetPassword = CreateSnapshotProperty("CanResetPassword", null);
            statuses.Properties.Add("CanResetPassword",canResetPassword);

            var isDoNotDisturb = CreateSnapshotProperty("IsDoNotDisturbInEffect", null);
            statuses.Properties.Add("IsDoNotDisturbInEffect",isDoNotDisturb);

            var deviceAdmin = CreateSnapshotProperty("AndroidDeviceAdmin", null);
            statuses.Properties.Add("AndroidDeviceAdmin",deviceAdmin);

            var elmStatus = CreateSnapshotProperty("ElmStatus", null);
            statuses.Properties.Add("ElmStatus",elmStatus);

            var isEncrypted = CreateSnapshotProperty("IsEncrypted", null);
            statuses.Properties.Add("IsEncrypted",isEncrypted);

            var exchangeBlocked = CreateSnapshotProperty("ExchangeBlocked", null);
            statuses.Properties.Add("ExchangeBlocked",exchangeBlocked);

            var exchangeStatus = CreateSnapshotProperty("ExchangeStatus", null);
            statuses.Properties.Add("ExchangeStatus",exchangeStatus);

            var dlStatus = CreateSnapshotProperty("IsDeviceLocatorServiceEnabled", null);
            statuses.Properties.Add("IsDeviceLocatorServiceEnabled",dlStatus);

            var isIsTunesStoreActive = CreateSnapshotProperty("IsITunesStoreAccountActive", null);
            statuses.Properties.Add("IsITunesStoreAccountActive",isIsTunesStoreActive);

            var isLearning = CreateSnapshotProperty("IsLearning", null);
            statuses.Properties.Add("IsLearning",isLearning);

            var isOsSecure = CreateSnapshotProperty("IsOSSecure", null);
            statuses.Properties.Add("IsOSSecure",isOsSecure);

            var passCodeEnabled = CreateSnapshotProperty("PasscodeEnabled", null);
            statuses.Properties.Add("PasscodeEnabled",passCodeEnabled);

            var passCodeStatus = CreateSnapshotProperty("PasscodeStatus", null);
            statuses.Properties.Add("PasscodeStatus", passCodeStatus);

            var isPersonalHotSpotEnabled = CreateSnapshotProperty("IsPersonalHotspotEnabled", null);
            statuses.Properties.Add("IsPersonalHotspotEnabled",isPersonalHotSpotEnabled);

            var isSupervised = CreateSnapshotProperty("IsSupervised", null);
            statuses.Properties.Add("IsSupervised",isSupervised);

            // "DeviceKnoxLicense" is a separate key from the "KnoxLicense_" properties in the Knox
            // section, so each has its own resource and its own dictionary entry.
            var knoxLicense = CreateSnapshotProperty("DeviceKnoxLicense", null);
            statuses.Properties.Add("DeviceKnoxLicense",knoxLicense);

            var isActivationLockEnabled = CreateSnapshotProperty("IsActivationLockEnabled", null);
            statuses.Properties.Add("IsActivationLockEnabled", isActivationLockEnabled);

            var agentUpgradeEnabled = CreateSnapshotProperty("AgentUpgradeEnabled", null);
            statuses.Properties.Add("AgentUpgradeEnabled", agentUpgradeEnabled);

            var safetynetAttestationStatus = CreateSnapshotProperty("SafetynetAttestationStatus", null);
            statuses.Properties.Add("SafetynetAttestationStatus", safetynetAttestationStatus);
            return statuses;
        }

        /// <summary>
        /// Twenty-two cellular properties. The second-SIM variants are separate keys, each with its
        /// own resource, so a caption missing for a SIM2 key does not fall back to the first-SIM
        /// caption.
        /// </summary>
        private SnapshotSection CreateCellularDetailsSection()
        {
            var cellularDetails = CreateSnapshotSection("CellularDetails");

            var asuLevel = CreateSnapshotProperty("AsuLevel", null);
            cellularDetails.Properties.Add("AsuLevel", asuLevel);

            var carrierSettingsVersion = CreateSnapshotProperty("CarrierSettingsVersion", null);
            cellularDetails.Properties.Add("CarrierSettingsVersion",carrierSettingsVersion);

            var cellularCarrier = CreateSnapshotProperty("CellularCarrier", null);
            cellularDetails.Properties.Add("CellularCarrier",cellularCarrier);

            var cellularSignalStrength = CreateSnapshotProperty("CellularSignalStrength", null);
            cellularDetails.Properties.Add("CellularSignalStrength",cellularSignalStrength);

            var cellularTechnology = CreateSnapshotProperty("CellularTechnology", null);
            cellularDetails.Properties.Add("CellularTechnology",cellularTechnology);

            var currentMcc = CreateSnapshotProperty("CurrentMCC", null);
            cellularDetails.Properties.Add("CurrentMCC",currentMcc);

            var currentMnc = CreateSnapshotProperty("CurrentMNC", null);
            cellularDetails.Properties.Add("CurrentMNC",currentMnc);

            var dataRoaming = CreateSnapshotProperty("DataRoamingEnabled", null);
            cellularDetails.Properties.Add("DataRoamingEnabled",dataRoaming);

            var iccid = CreateSnapshotProperty("ICCID", null);
            cellularDetails.Properties.Add("ICCID",iccid);

            // "Iccidsim2" is spelled differently from "ICCID" and from the "SIM2" suffixes used
            // elsewhere; the resource name is built from this exact spelling.
            var iccidSim2 = CreateSnapshotProperty("Iccidsim2", null);
            cellularDetails.Properties.Add("Iccidsim2",iccidSim2);

            var imei = CreateSnapshotProperty("IMEI_MEID_ESN", null);
            cellularDetails.Properties.Add("IMEI_MEID_ESN",imei);

            var imeiSim2 = CreateSnapshotProperty("IMEI_MEID_ESN_SIM2", null);
            cellularDetails.Properties.Add("IMEI_MEID_ESN_SIM2",imeiSim2);

            var radioVersion = CreateSnapshotProperty("RadioVersion", null);
            cellularDetails.Properties.Add("RadioVersion",radioVersion);

            var isRoaming = CreateSnapshotProperty("InRoaming", null);
            cellularDetails.Properties.Add("InRoaming",isRoaming);

            var isRoamingSim2 = CreateSnapshotProperty("InRoamingSIM2", null);
            cellularDetails.Properties.Add("InRoamingSIM2",isRoamingSim2);

            var simNuEtwork = CreateSnapshotProperty("SIMCarrierNetwork", null);
            cellularDetails.Properties.Add("SIMCarrierNetwork",simNuEtwork);

            var subscriberMcc = CreateSnapshotProperty("SubscriberMCC", null);
            cellularDetails.Properties.Add("SubscriberMCC",subscriberMcc);

            var subscriberMnc = CreateSnapshotProperty("SubscriberMNC", null);
            cellularDetails.Properties.Add("SubscriberMNC",subscriberMnc);

            var subscriberNumber = CreateSnapshotProperty("SubscriberNumber", null);
            cellularDetails.Properties.Add("SubscriberNumber",subscriberNumber);

            var subscriberNumberSim2 = CreateSnapshotProperty("SubscriberNumberSIM2", null);
            cellularDetails.Properties.Add("SubscriberNumberSIM2",subscriberNumberSim2);

            var voiceRoaming = CreateSnapshotProperty("VoiceRoamingEnabled", null);
            cellularDetails.Properties.Add("VoiceRoamingEnabled",voiceRoaming);

            var apn = CreateSnapshotProperty("SelectedApn", null);
            cellularDetails.Properties.Add("SelectedApn",apn);

            return cellularDetails;
        }

        /// <summary>
        /// Twenty-five hardware properties. Two of them are stored under dictionary keys whose case
        /// differs from their property Key.
        /// </summary>
        private SnapshotSection CreateHardwareDetailsSection()
        {
            var hardware = CreateSnapshotSection("HardwareDetails");

            var availableMemory = CreateSnapshotProperty("AvailableMemory", null);
            hardware.Properties.Add("AvailableMemory",availableMemory);

            var availableSdCardStorage = CreateSnapshotProperty("AvailableSDCardStorage", null);
            // Stored as "availableSDCardStorage" while the property Key is
            // "AvailableSDCardStorage"; the caption uses the Key's spelling, and lookups must use
            // the stored one.
            hardware.Properties.Add("availableSDCardStorage",availableSdCardStorage);

            var availableStorage = CreateSnapshotProperty("AvailableStorage", null);
            hardware.Properties.Add("AvailableStorage",availableStorage);

            var totalExternalStorage = CreateSnapshotProperty("TotalExternalStorage", null);
            hardware.Properties.Add("TotalExternalStorage",totalExternalStorage);

            var totalMemory = CreateSnapshotProperty("TotalMemory", null);
            hardware.Properties.Add("TotalMemory",totalMemory);

            var totalSdCardStorage = CreateSnapshotProperty("TotalSDCardStorage", null);
            hardware.Properties.Add("TotalSDCardStorage",totalSdCardStorage);

            var totalStorage = CreateSnapshotProperty("TotalStorage", null);
            hardware.Properties.Add("TotalStorage",totalStorage);

            var backUpBatteryStatus = CreateSnapshotProperty("BackupBatteryStatus", null);
            hardware.Properties.Add("BackupBatteryStatus",backUpBatteryStatus);

            var batteryStatus = CreateSnapshotProperty("BatteryStatus", null);
            hardware.Properties.Add("BatteryStatus",batteryStatus);

            var bluetoothMacAddress = CreateSnapshotProperty("BluetoothMACAddress", null);
            hardware.Properties.Add("BluetoothMACAddress",bluetoothMacAddress);

            var cpuType = CreateSnapshotProperty("CpuType", null);
            // Stored as "cpuType" while the property Key and its caption resource use "CpuType".
            hardware.Properties.Add("cpuType",cpuType);

            var dmRevision = CreateSnapshotProperty("DMRevision", null);
            hardware.Properties.Add("DMRevision",dmRevision);

            var encryptionCapsules = CreateSnapshotProperty("HardwareEncryptionCaps", null);
            hardware.Properties.Add("HardwareEncryptionCaps",encryptionCapsules);

            var serialNumber = CreateSnapshotProperty("HardwareSerialNumber", null);
            hardware.Properties.Add("HardwareSerialNumber",serialNumber);

            var hardwareVersion = CreateSnapshotProperty("HardwareVersion", null);
            hardware.Properties.Add("HardwareVersion",hardwareVersion);

            var macAddress = CreateSnapshotProperty("MACAddress", null);
            hardware.Properties.Add("MACAddress",macAddress);

            var wifiMac = CreateSnapshotProperty("WifiMac", null);
            hardware.Properties.Add("WifiMac",wifiMac);

            var manufacturer = CreateSnapshotProperty("Manufacturer", null);
            hardware.Properties.Add("Manufacturer",manufacturer);

            var manufacturerSerialNumber = CreateSnapshotProperty("ManufacturerSerialNumber", null);
            hardware.Properties.Add("ManufacturerSerialNumber", manufacturerSerialNumber);

            var model = CreateSnapshotProperty("Model", null);
            hardware.Properties.Add("Model",model);

            var modelNumber = CreateSnapshotProperty("ModelNumber", null);
            hardware.Properties.Add("ModelNumber",modelNumber);

            var modemFirmwareVersion = CreateSnapshotProperty("ModemFirmwareVersion", null);
            hardware.Properties.Add("ModemFirmwareVersion",modemFirmwareVersion);

            var processor = CreateSnapshotProperty("Processor", null);
            hardware.Properties.Add("Processor",processor);

            var productIdentification = CreateSnapshotProperty("ProductIdentification", null);
            hardware.Properties.Add("ProductIdentification",productIdentification);

            var productName = CreateSnapshotProperty("ProductName", null);
            hardware.Properties.Add("ProductName",productName);

            var screenResolution = CreateSnapshotProperty("ScreenResolution", null);
            hardware.Properties.Add("ScreenResolution",screenResolution);

            return hardware;
        }

        /// <summary>
        /// General device properties, built as a child section whose Key "Details" is the same as
        /// its parent's. Because the parent shares that key, both sections show the caption from
        /// "SnapshotSection_Details".
        /// </summary>
        private SnapshotSection CreateDetailsInfoSection()
        {
            // Same resource name as the top-level Details section, so a miss here adds a name that
            // is already in the set and does not add a second entry.
            var details = CreateSnapshotSection("Details");

            var distribitionType = CreateSnapshotProperty("DistributionType",null);
            details.Properties.Add("DistributionType",distribitionType);

            

            var deviceName = CreateSnapshotProperty("DeviceName",null);
            details.Properties.Add("DeviceName",deviceName);

            var lastCheckinTime = CreateSnapshotProperty("LastCheckInTime",null);
            details.Properties.Add("LastCheckInTime",lastCheckinTime);

            var lastAgentConnectTime = CreateSnapshotProperty("LastAgentConnectTime",null);
            details.Properties.Add("LastAgentConnectTime",lastAgentConnectTime);

            var lastAgentDisconnectTime = CreateSnapshotProperty("LastAgentDisconnectTime",null);
            details.Properties.Add("LastAgentDisconnectTime",lastAgentDisconnectTime);

            var isAgentOnline = CreateSnapshotProperty("IsAgentOnline",null);
            details.Properties.Add("IsAgentOnline",isAgentOnline);

            var agentVersion = CreateSnapshotProperty("AgentVersion",null);
            details.Properties.Add("AgentVersion",agentVersion);

            var isAgentless = CreateSnapshotProperty("IsAgentless",null);
            details.Properties.Add("IsAgentless",isAgentless);

            var androidApiLevel = CreateSnapshotProperty("AndroidApiLevel",null);
            details.Properties.Add("AndroidApiLevel",androidApiLevel);

            var biosVersion = CreateSnapshotProperty("BiosVersion",null);
            details.Properties.Add("BiosVersion",biosVersion);

            var buildVersion = CreateSnapshotProperty("BuildVersion",null);
            details.Properties.Add("BuildVersion",buildVersion);

            var family = CreateSnapshotProperty("Family",null);
            details.Properties.Add("Family",family);

            var deviceId = CreateSnapshotProperty("DeviceId",null);
            details.Properties.Add("DeviceId",deviceId);

            var isEnrolled = CreateSnapshotProperty("IsEnrolled",null);
            details.Properties.Add("IsEnrolled",isEnrolled);

            var mode = CreateSnapshotProperty("Mode",null);
            details.Properties.Add("Mode",mode);

            var enrollmentTime = CreateSnapshotProperty("EnrollmentTime",null);
            details.Properties.Add("EnrollmentTime",enrollmentTime);

            var firmwareVersion = CreateSnapshotProperty("FirmwareVersion",null);
            details.Properties.Add("FirmwareVersion",firmwareVersion);

            var hostName = CreateSnapshotProperty("HostName",null);
            details.Properties.Add("HostName",hostName);

            var ipV6 = CreateSnapshotProperty("Ipv6",null);
            details.Properties.Add("Ipv6",ipV6);

            var language = CreateSnapshotProperty("Language",null);
            details.Properties.Add("Language",language);

            var lastStatusUpdate = CreateSnapshotProperty("LastStatusUpdate",null);
            details.Properties.Add("LastStatusUpdate",lastStatusUpdate);

            var networkBssid = CreateSnapshotProperty("NetworkBSSID",null);
            details.Properties.Add("NetworkBSSID",networkBssid);

            var networkConnectionType = CreateSnapshotProperty("NetworkConnectionType",null);
            details.Properties.Add("NetworkConnectionType",networkConnectionType);

            var networkRssi = CreateSnapshotProperty("NetworkRSSI",null);
            details.Properties.Add("NetworkRSSI",networkRssi);

            var networkSsid = CreateSnapshotProperty("NetworkSSID",null);
            details.Properties.Add("NetworkSSID",networkSsid);

            var oemVersion = CreateSnapshotProperty("OEMVersion",null);
            details.Properties.Add("OEMVersion",oemVersion);

            var osVersion = CreateSnapshotProperty("OSVersion",null);
            details.Properties.Add("OSVersion",osVersion);

            var path= CreateSnapshotProperty("Path",null);
            details.Properties.Add("Path",path);

            var personalizedName = CreateSnapshotProperty("PersonalizedName",null);
            details.Properties.Add("PersonalizedName",personalizedName);

            var phoneNumber = CreateSnapshotProperty("PhoneNumber",null);
            details.Properties.Add("PhoneNumber",phoneNumber);

            var phoneNumberSim2 = CreateSnapshotProperty("PhoneNumberSIM2",null);
            details.Properties.Add("PhoneNumberSIM2",phoneNumberSim2);

            var platform = CreateSnapshotProperty("Platform",null);
            details.Properties.Add("Platform",platform);

            var androidRcLibraryVersion = CreateSnapshotProperty("AndroidRCLibraryVersion",null);
            details.Properties.Add("AndroidRCLibraryVersion",androidRcLibraryVersion);

            var supportedApis = CreateSnapshotProperty("SupportedApis",null);
            details.Properties.Add("SupportedApis",supportedApis);

            var deviceTerms = CreateSnapshotProperty("DeviceTerms",null);
            details.Properties.Add("DeviceTerms",deviceTerms);

            var timeZone = CreateSnapshotProperty("TimeZone",null);
            details.Properties.Add("TimeZone",timeZone);

            var activationLockBypassCode  = CreateSnapshotProperty("ActivationLockBypassCode", null);
            details.Properties.Add("ActivationLockBypassCode",activationLockBypassCode);

            var activationLockBypassStatus  = CreateSnapshotProperty("ActivationLockBypassStatus", null);
            details.Properties.Add("ActivationLockBypassStatus",activationLockBypassStatus);

            var buildSecurityPatch  = CreateSnapshotProperty("BuildSecurityPatch", null);
            details.Properties.Add("BuildSecurityPatch",buildSecurityPatch);

            var isMdmLostMode = CreateSnapshotProperty("IsMdmLostModeEnabled", null);
            details.Properties.Add("IsMdmLostModeEnabled", isMdmLostMode);

            var itunesIdHash = CreateSnapshotProperty("ItunesIdHash",null);
            details.Properties.Add("ItunesIdHash",itunesIdHash);

            var oSEditionId = CreateSnapshotProperty("OSEditionId",null);
            details.Properties.Add("OSEditionId",oSEditionId);

            var oSBaseEdition = CreateSnapshotProperty("OSBaseEdition",null);
            details.Properties.Add("OSBaseEdition",oSBaseEdition);

            var pas = CreateSnapshotProperty("Pas",null);
            details.Properties.Add("Pas",pas);

            var managementProfileSigningCertificateExpiry = CreateSnapshotProperty("ManagementProfileSigningCertificateExpiry",null);
            details.Properties.Add("ManagementProfileSigningCertificateExpiry",managementProfileSigningCertificateExpiry);

            var managementProfileUpdateTime = CreateSnapshotProperty("ManagementProfileUpdateTime",null);
            details.Properties.Add("ManagementProfileUpdateTime",managementProfileUpdateTime);

            var serverName = CreateSnapshotProperty("ServerName",null);
            details.Properties.Add("ServerName",serverName);

            var isSMode = CreateSnapshotProperty("IsSMode",null);
            details.Properties.Add("IsSMode",isSMode);

            var efotaFirmwareVersion = CreateSnapshotProperty("EfotaFirmwareVersion",null);
            details.Properties.Add("EfotaFirmwareVersion",efotaFirmwareVersion);

            var lifeGuardVersion = CreateSnapshotProperty("LifeGuardVersion",null);
            details.Properties.Add("LifeGuardVersion",lifeGuardVersion);

            var mdmClientCertificatetHash = CreateSnapshotProperty("MdmClientCertificateHash",null);
            details.Properties.Add("MdmClientCertificateHash",mdmClientCertificatetHash);

            var mxVersion = CreateSnapshotProperty("MXVersion",null);
            details.Properties.Add("MXVersion",mxVersion);

            return details;
        }

        /// <summary>
        /// Groups four child sections that pass a resource qualifier, so properties with common
        /// keys such as "Name" or "Status" get separate captions.
        /// </summary>
        private SnapshotSection CreateConfigurationsSection()
        {
            // The Key is "Configuration", while CreateSnapshotSchema stores this section under
            // "Configurations".
            var section = CreateSnapshotSection("Configuration");
            section.Sections.Add("Profiles", CreateProfilesSection());
            section.Sections.Add("Rules", CreateRulesSection());
            section.Sections.Add("AdvancedConfiguration", CreateAdvancedConfigurationSection());
            section.Sections.Add("Packages", CreatePackagesSection());
            return section;
        }
        /// <summary>
        /// Profile list columns. Each property passes the qualifier "Profiles_", so its caption
        /// resource becomes "SnapshotProperty_Profiles_" plus the key.
        /// </summary>
        private SnapshotSection CreateProfilesSection()
        {
            SnapshotSection section = CreateSnapshotSection("Profiles");
            string resourcePrefix = "Profiles_";
            // Example: key "Name" with the qualifier gives resource
            // "SnapshotProperty_Profiles_Name". A miss falls back to the caption "Name" and
            // records "SnapshotProperty_Profiles_Name".
            var name = CreateSnapshotProperty("Name", null, resourcePrefix);
            section.Properties.Add("Name", name);
            var status = CreateSnapshotProperty("Status", null, resourcePrefix);
            section.Properties.Add("Status", status);
            var installmethod = CreateSnapshotProperty("InstallMethod", null, resourcePrefix);
            section.Properties.Add("InstallMethod", installmethod);
            var version = CreateSnapshotProperty("Version", null, resourcePrefix);
            section.Properties.Add("Version", version);
            var assignmentDate = CreateSnapshotProperty("AssignmentDate", null, resourcePrefix);
            section.Properties.Add("AssignmentDate", assignmentDate);
            return section;
        }

        /// <summary>
        /// Rule columns qualified with "Rules_". "Name" here resolves through
        /// "SnapshotProperty_Rules_Name" and so does not collide with the profile or package
        /// caption for "Name".
        /// </summary>
        private SnapshotSection CreateRulesSection()
        {
            SnapshotSection section = CreateSnapshotSection("Rules");
            // Dictionary keys stay unqualified ("Name", "StartDate"); only the caption resource
            // names carry the qualifier.
            string resourcePrefix = "Rules_";
            var name = CreateSnapshotProperty("Name", null, resourcePrefix);
            section.Properties.Add("Name",name);
            var isEnabled = CreateSnapshotProperty("IsEnabled", null, resourcePrefix);
            section.Properties.Add("IsEnabled",isEnabled);
            var ruleType = CreateSnapshotProperty("RuleType", null, resourcePrefix);
            section.Properties.Add("RuleType",ruleType);
            var startdate = CreateSnapshotProperty("StartDate", null, resourcePrefix);
            section.Properties.Add("StartDate", startdate);
            var endDate = CreateSnapshotProperty("EndDate", null, resourcePrefix);
            section.Properties.Add("EndDate", endDate);
            return section;
        }

        /// <summary>
        /// Three columns qualified with "AdvancedConfiguration_". The local variables are named
        /// name, status and installmethod, but the stored keys are Configuration, Origin and
        /// LastUpdate.
        /// </summary>
        private SnapshotSection CreateAdvancedConfigurationSection()
        {
            SnapshotSection section = CreateSnapshotSection("AdvancedConfiguration");
            string resourcePrefix = "AdvancedConfiguration_";
            var name = CreateSnapshotProperty("Configuration", null, resourcePrefix);
            section.Properties.Add("Configuration", name);
            var status = CreateSnapshotProperty("Origin", null, resourcePrefix);
            section.Properties.Add("Origin", status);
            var installmethod = CreateSnapshotProperty("LastUpdate", null, resourcePrefix);
            section.Properties.Add("LastUpdate", installmethod);
            return section;
        }

        /// <summary>
        /// Package columns qualified with "Packages_". For example, "Status" resolves through
        /// "SnapshotProperty_Packages_Status".
        /// </summary>
        private SnapshotSection CreatePackagesSection()
        {
            SnapshotSection section = CreateSnapshotSection("Packages");
            string resourcePrefix = "Packages_";
            var packageName = CreateSnapshotProperty("Name", null, resourcePrefix);
            section.Properties.Add("Name", packageName);
            var version = CreateSnapshotProperty("Version", null, resourcePrefix);
            section.Properties.Add("Version", version);
            var installationOrder = CreateSnapshotProperty("InstallationOrder", null, resourcePrefix);
            section.Properties.Add("InstallationOrder", installationOrder);
            var status = CreateSnapshotProperty("Status", null, resourcePrefix);
            section.Properties.Add("Status", status);
            var profilename = CreateSnapshotProperty("ContainingProfileName", null, resourcePrefix);
            section.Properties.Add("ContainingProfileName", profilename);
            return section;
        }

        /// <summary>
        /// Top-level applications section with two children. The first child has the same key as
        /// the parent, so both captions come from "SnapshotSection_Applications".
        /// </summary>
        private SnapshotSection CreateApplicationsSection()
        {
            var section = CreateSnapshotSection("Applications");
            // A child stored under "Applications" inside the "Applications" section; readers reach
            // it as "Applications" then "Applications" again.
            section.Sections.Add("Applications", CreateApplicationsInfoSection());
            section.Sections.Add("ProvisioningProfiles",CreateProvisioningProfilesSection());
            return section;
        }
        /// <summary>
        /// Application columns qualified with "Applications_". "Version" resolves through
        /// "SnapshotProperty_Applications_Version", separate from the Profiles and Packages version
        /// captions.
        /// </summary>
        private SnapshotSection CreateApplicationsInfoSection()
        {
            SnapshotSection section = CreateSnapshotSection("Applications");
            string resourcePrefix = "Applications_";
            var name = CreateSnapshotProperty("Name", null, resourcePrefix);
            section.Properties.Add("Name",name);
            var id = CreateSnapshotProperty("ApplicationId", null, resourcePrefix);
            section.Properties.Add("ApplicationId",id);
            var status = CreateSnapshotProperty("Status", null, resourcePrefix);
            section.Properties.Add("Status",status);
            var version = CreateSnapshotProperty("Version", null, resourcePrefix);
            section.Properties.Add("Version",version);
            return section;
        }
        /// <summary>
        /// Provisioning profile columns qualified with "ProvisioningProfiles_". For example,
        /// "ExpirationDate" becomes "SnapshotProperty_ProvisioningProfiles_ExpirationDate".
        /// </summary>
        private SnapshotSection CreateProvisioningProfilesSection()
        {
            SnapshotSection section = CreateSnapshotSection("ProvisioningProfiles");
            string resourcePrefix = "ProvisioningProfiles_";
            var name = CreateSnapshotProperty("ProfileName", null, resourcePrefix);
            section.Properties.Add("ProfileName",name);
            var status = CreateSnapshotProperty("Status", null, resourcePrefix);
            section.Properties.Add("Status",status);
            var expirationDate = CreateSnapshotProperty("ExpirationDate", null, resourcePrefix);
            section.Properties.Add("ExpirationDate",expirationDate);
            var appName = CreateSnapshotProperty("ApplicationName", null, resourcePrefix);
            section.Properties.Add("ApplicationName",appName);
            return section;
        }
        /// <summary>
        /// Overload for properties that are not qualified; it passes a null qualifier, which gives
        /// the plain "SnapshotProperty_" prefix.
        /// </summary>
        private SnapshotProperty CreateSnapshotProperty(string key, string value)
        {
            return CreateSnapshotProperty(key, value, null);
        }

        /// <summary>
        /// Builds a property with its key, its value (null in every call in this class) and a
        /// caption resolved at creation time, so the caption reflects the culture current during
        /// the build.
        /// </summary>
        private SnapshotProperty CreateSnapshotProperty(string key, string value, string resourceQualifier)
        {
            // The + is evaluated before ??, and joining a null qualifier gives the bare text, so a
            // null qualifier yields the prefix "SnapshotProperty_". Example: "Profiles_" with
            // "Name" gives "SnapshotProperty_Profiles_Name"; null with "DeviceName" gives
            // "SnapshotProperty_DeviceName".
            return new SnapshotProperty { Key = key, Value = value, ResourceCaption = GetCaption("SnapshotProperty_" + resourceQualifier ?? string.Empty, key)};
        }

        /// <summary>
        /// Resolves one caption and, while a missing-resource set is installed, records the names
        /// that cannot be found. Both section and property captions pass through here, which is why
        /// a single schema build gathers every miss.
        /// </summary>
        private string GetCaption(string prefix, string name)
        {
            // The full resource name is the prefix followed by the key, with no separator added.
            // For example, "SnapshotSection_" and "Rules" give "SnapshotSection_Rules".
            var resourceName = prefix + name;
            // Looks up the name for the current culture. ResourceManager.GetString returns null
            // when no resource by that name is found after culture fallback.
            var resource = Resources.ResourceManager.GetString(resourceName, CultureInfo.CurrentCulture);
            // An empty string counts as missing, the same as null, so a resource defined with no
            // text still falls back and is reported.
            if (string.IsNullOrEmpty(resource))
            {
                // The fallback is the bare key, not the prefixed resource name. For example, a
                // missing "SnapshotProperty_Profiles_Name" shows as "Name".
                resource = name;

                // Outside GetMissingResources the field can be null, and then misses go
                // unrecorded; the check keeps normal schema builds from throwing.
                if (_missingResourceNames != null && !_missingResourceNames.Contains(resourceName))
                {
                    _missingResourceNames.Add(resourceName);
                }
            }
            // Returns either the resource text or, on a miss, the key itself, so callers always
            // get a value as long as the key is not null.
            return resource;
        }
        #endregion
    }
}
