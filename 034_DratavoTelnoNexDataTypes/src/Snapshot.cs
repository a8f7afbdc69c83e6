/*
 * Holds a device snapshot in a DratavoKeyString, a store of named entries, and gives names to its
 * keys. The constants are the literal key strings. The properties read and write single entries
 * through GetString, GetInt32 and Set, and PDB reads and writes a nested key string. GetSubset
 * copies the numbered entries that share a prefix into a new key string. Several keys come in
 * pairs where one key string carries a Cope prefix, and the Azure keys are upper case with
 * underscores.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes
{
    /// <summary>
    /// The properties keep no fields of their own; each value lives in the inherited key store, so
    /// a property and a direct lookup by its key string reach the same entry.
    /// </summary>
    public sealed class Snapshot : DratavoKeyString
    {
        /// <summary>
        /// The constant's value, not its name, is the key in the store: KeyId is "SnapshotID" while
        /// KeyDeviceId is "ID". Changing a value changes which entry every user of that constant
        /// reads and writes.
        /// </summary>
        public const string KeyId = "SnapshotID";
        public const string KeyType = "Type";
        public const string KeyDeviceId = "ID";
        public const string KeyDuplicateId = "DUPID";
        public const string KeyDeviceName = "Name";
        public const string KeyDeviceNameType = "NameType";
        public const string KeyDeviceClass = "Class";
        public const string KeyEnrollmentId = "EnrollmentID";
        public const string KeyUDP = "UPD";
        public const string KeyIP = "IP";
        public const string KeyIPv6 = "IPV6";
        public const string KeyMac = "MAC";
        public const string KeyConnState = "ConnStat";
        public const string KeyRuntimeStatus = "RTS";
        public const string KeyIPType = "IPType";
        public const string KeyTotalSpace = "TotalSpace";
        public const string KeyFreeSpace = "FreeSpace";
        public const string KeyTotalMemory = "TotalMem";
        public const string KeyFreeMemory = "FreeMem";
        public const string KeyTotalExternal = "TotalExternal";
        public const string KeyFreeExternal = "FreeExternal";
        public const string KeyTotalSD = "TotalSD";
        public const string KeyFreeSD = "FreeSD";
        public const string KeyStableStorage = "SSF";
        public const string KeyPower = "Power";
        public const string KeyPower2 = "Power2";
        public const string KeyProcessor = "Processor";
        public const string KeyCpuName = "CpuName";
        public const string KeyPlatform = "Platform";
        public const string KeyOEM = "OEM";
        public const string KeyAppId = "AppUUID";
        public const string KeyCabFile = "Cab";
        public const string KeyProductId = "ProductID";
        public const string KeyOsVersion = "OSVer";
        public const string KeyOsType = "OSType";
        public const string KeyDisType = "DisType";
        public const string KeyServicePack = "SPVer";
        public const string KeyOsVersionString = "OSVersion";
        public const string KeyModel = "Model";
        public const string KeyPhoneNumber = "PhoneNumber";
        public const string KeySerialNumber = "SerialNumber";
        public const string KeyCarrier = "Carrier";
        public const string KeyCarrierNetwork = "SIMCarrierNetwork";
        public const string KeyImsiNumber = "IMSINumber";
        public const string KeyICCID = "ICCID";
        public const string KeyCellularSignal = "CellSignal";
        public const string KeyInRoaming = "InRoaming";
        public const string KeySsid = "SSID";
        public const string KeyBssid = "BSSID";
        public const string KeyRssi = "RSSI";
        public const string KeyHardwareEncryptionCaps = "HardwareEncryptionCaps";
        public const string KeyHardwareVersion = "HardwareVersion";
        public const string KeyHardwareSerialNumber = "HardwareSerial";
        public const string KeyOemVersion = "OEMVersion";
        public const string KeyPersonalizedName = "PersonalizedDeviceName";
        public const string KeyLockscreenMessage = "LockscreenMessage";
        public const string KeyWiFiMac = "WifiMac";
        public const string KeyBluetoothMac = "BluetoothMac";
        public const string KeyMXVersion = "MXVersion";
        public const string KeyUserAccountsCount = "UserAccountsCount";
        public const string KeyMobileSerialNumber = "MobileSerialNumber";
        public const string KeyIsAdminModeEnabled = "IsAdminModeEnabled";
        /// <summary>
        /// SubscriptionInfo and ImeiList have no Key prefix but hold key strings like the constants
        /// around them.
        /// </summary>
        public const string SubscriptionInfo = "SubscriptionInfo";
        public const string ImeiList = "IMEIS";
        public const string KeyVpnIp = "VPN_IP";
        public const string KeyVpnIpV6 = "VPN_IPV6";
        public const string KeySystemArchitecture = "SystemArchitecture";
        public const string KeyFirmwareType = "FirmwareType";
        public const string KeyDiskPartitionType = "DiskPartitionType";
        public const string KeyWifiCertificateInformation = "WifiCertificateInformation";
        public const string KeyWifiProxyInformation = "WifiProxyInformation";
        /// <summary>
        /// KeyVersion, KeyBuild and KeyBuildString are three separate entries, "Version", "Build"
        /// and "BuildNumber".
        /// </summary>
        public const string KeyVersion = "Version";
        public const string KeyBuild = "Build";
        public const string KeyBuildString = "BuildNumber";
        public const string KeyAgentId = "UUID";
        /// <summary>
        /// KeyPdbPath and KeyPdbInfo are different entries, and the PDB property below uses only
        /// KeyPdbInfo.
        /// </summary>
        public const string KeyPdbPath = "Pdb";
        public const string KeyPdbInfo = "Info";
        public const string KeyUserName = "UserName";
        public const string KeyLogonTime = "LogonTime";
        public const string KeyDeviceTime = "DeviceTime";
        public const string KeyPrograms = "Programs";
        public const string KeyCredential = "AuthData";
        public const string KeySimulator = "IsSim";
        public const string KeySecurityStatus = "SecurityStatus";
        public const string KeyExchangeIds = "ExchangeIds";
        public const string KeyCustomData = "CustomData";
        public const string KeyProfile = "Profile";
        public const string KeyDataCollectionRuleVersion = "DCRV";
        public const string KeyFirmwareUpdatePolicyVersion = "FUPV";
        public const string KeyGeofenceRuleVersion = "GRV";
        public const string KeyAlertRuleVersion = "ARV";
        public const string KeyTnCRuleVersion = "TEMRV";
        public const string KeyFileEncryptionVersion = "FKV";
        public const string KeyMessageServiceId = "MsgServiceID";
        public const string KeyMessageServiceType = "MsgServiceType";
        public const string KeyAppName = "AppName";
        public const string KeyPlatformCertificate = "PlatformCertificate";
        public const string KeyDeviceAgentCertificate = "DeviceAgentCertificate";
        public const string KeyRpaConfigId = "RpaConfigID";
        public const string KeyTnCFlag = "TCFlag";
        public const string KeyTnCDecisionTime = "TCDecisionTime";
        public const string KeyLabels = "CustomAttr";
        public const string KeySupportInfo = "SupportInfo";
        public const string KeyAntivirusLastScan = "AntivirusLastScan";
        public const string KeyAntiVirusLicenseState = "AntiVirusLicenseState";
        public const string KeyLastEmptyQuarantine = "LastEmptyQuarantine";
        public const string KeyPasscodePresent = "PasscodePresent";
        public const string KeyPasscodeIsCompliant = "PasscodeIsCompliant";
        public const string KeyPasscodeIsCompliantWithProfiles = "PasscodeIsCompliantWithProfiles";
        public const string KeyELM = "ELM";
        public const string KeyELMLicenseState = "ELMLicenseState";
        public const string KeyKnoxELMLicenseState = "KnoxELMLicenseState";
        public const string KeyKnoxContainers = "KnoxContainers";
        public const string KeyKnoxDeviceKnoxified = "KnoxDeviceKnoxified";
        public const string KeyIsaReady = "IsaReady";
        public const string KeyBaselineStatus = "BaselineStatus";
        public const string KeyKnoxLicenseState = "KnoxLicenseState";
        public const string KeyKnoxlicenseId = "KnoxlicenseId";
        public const string KeyWebFilterLicenseState = "WebFilterLicenseState";
        public const string KeyKnoxAttestationCapability = "KnoxAttestationCapability";
        public const string KeyAttestation = "ATTESTATION";
        public const string KeySupportedApis = "SupportedApis";
        public const string KeyAndroidId = "AndroidId";


        public const string KeyAfwProfileState = "AfwProfileState";
        public const string KeyAfwProfileDisabled = "AfwProfileDisabled";
        public const string KeyAfwGoogleAccounts = "AfwGoogleAccounts";
        public const string KeyAndroidApiLevel = "ApiLevel";
        public const string KeyRcLibraryVersion = "RcLibraryVersion";
        public const string KeyBuildSecurityPatch = "BuildSecurityPatch";
        /// <summary>
        /// "SecureSettingsAndroidId" is an entry separate from KeyAndroidId's "AndroidId".
        /// </summary>
        public const string KeySecureSettingsAndroidId = "SecureSettingsAndroidId";
        public const string KeyFailedPasswordAttempts = "FailedPasswordAttempts";
        public const string KeyFeatureList = "FeatureList";
        public const string KeySelectedApn = "SelectedAPN";
        public const string KeyAsuLevel = "AsuLevel";
        public const string KeyLifeGuardVersion = "LifeGuardVersion";
        public const string KeyBatteryChargeCycle = "BatteryChargeCycle";
        public const string KeyBatteryHealthPercentage = "BatteryHealthPercentage";
        public const string KeySafetyNetAttestationResponse = "SafetyNetAttestationResponse";
        public const string KeyIsCharging = "IsCharging";
        public const string KeyMACUsers = "MACUsers";
        public const string KeyRepeatedRcDetectionFailure = "RepeatedRcDetectionFailure";
        public const string KeyCertItem = "CERT";
        public const string KeyDynamicAdminPasswordUsed = "DynamicAdminPasswordUsed";
        public const string KeyIsSharedDevice = "IsSharedDevice";
        public const string KeySimOneCarrierName = "SimOneCarrierName";
        public const string KeyBteAccountUserId = "BteAccountUserId";
        public const string KeyDeviceInactivityTime = "DeviceInactivityTime";
        public const string KeySnapEnrollmentStatus = "SnapEnrollmentStatus";
        /// <summary>
        /// These key strings repeat earlier keys with a Cope prefix: "Programs" becomes
        /// "CopePrograms", "CERT" becomes "CopeCERT", and likewise for AndroidId and ExchangeIds.
        /// </summary>
        public const string KeyCopePrograms = "CopePrograms";
        public const string KeyCopeCertItem = "CopeCERT";
        public const string KeyCopeAndroidId = "CopeAndroidId";
        public const string KeyCopeExchangeIds = "CopeExchangeIds";

        /// <summary>
        /// The three Afw profile keys above follow the same rule, each with a Cope prefix added to
        /// its key string.
        /// </summary>
        public const string KeyCopeAfwProfileState = "CopeAfwProfileState";
        public const string KeyCopeAfwProfileDisabled = "CopeAfwProfileDisabled";
        public const string KeyCopeAfwGoogleAccounts = "CopeAfwGoogleAccounts";

        /// <summary>
        /// The four Azure key strings are upper case with underscores, unlike the mixed-case keys
        /// above, and each one backs a string property below.
        /// </summary>
        public const string KeyAzureTenantId = "AZURE_TENANT_ID";
        public const string KeyAzureUserId = "AZURE_USER_ID";
        public const string KeyAzureDeviceId = "AZURE_DEVICE_ID";
        public const string KeyAzureIsSharedDevice = "AZURE_SHARED_DEVICE";

        /// <summary>
        /// Stored under "SnapshotID" and read back as a 32-bit integer through GetInt32, unlike the
        /// string properties that follow.
        /// </summary>
        [MessageLog]
        public int SnapshotId
        {
            get => GetInt32(KeyId);
            set => Set(KeyId, value);
        }

        /// <summary>
        /// Uses the "ID" entry, which is separate from the snapshot's own number stored under
        /// "SnapshotID".
        /// </summary>
        [MessageLog]
        public string DeviceId
        {
            get => GetString(KeyDeviceId);
            set => Set(KeyDeviceId, value);
        }

        [MessageLog]
        public string DeviceName
        {
            get => GetString(KeyDeviceName);
            set => Set(KeyDeviceName, value);
        }

        [MessageLog]
        public string DeviceClass
        {
            get => GetString(KeyDeviceClass);
            set => Set(KeyDeviceClass, value);
        }

        [MessageLog]
        public string Ssid
        {
            get => GetString(KeySsid);
            set => Set(KeySsid, value);
        }

        /// <summary>
        /// The property is named LocalIP but uses KeyIP, "IP"; KeyIPv6 and KeyVpnIp have no
        /// property here.
        /// </summary>
        [MessageLog]
        public string LocalIP
        {
            get => GetString(KeyIP);
            set => Set(KeyIP, value);
        }

        [MessageLog]
        public string Platform
        {
            get => GetString(KeyPlatform);
            set => Set(KeyPlatform, value);
        }

        /// <summary>
        /// The property names end in "ID", while the constants they use end in "Id" and hold
        /// upper-case key strings such as "AZURE_TENANT_ID".
        /// </summary>
        [MessageLog]
        public string AzureTenantID
        {
            get => GetString(KeyAzureTenantId);
            set => Set(KeyAzureTenantId, value);
        }

        [MessageLog]
        public string AzureDeviceID
        {
            get => GetString(KeyAzureDeviceId);
            set => Set(KeyAzureDeviceId, value);
        }

        [MessageLog]
        public string AzureUserID
        {
            get => GetString(KeyAzureUserId);
            set => Set(KeyAzureUserId, value);
        }

        /// <summary>
        /// Typed as a string, so whatever text is stored comes back without any conversion to a
        /// bool.
        /// </summary>
        [MessageLog]
        public string AzureIsSharedDevice
        {
            get => GetString(KeyAzureIsSharedDevice);
            set => Set(KeyAzureIsSharedDevice, value);
        }

        /// <summary>
        /// Reads and writes a nested DratavoKeyString under KeyPdbInfo, "Info", not under
        /// KeyPdbPath.
        /// </summary>
        public DratavoKeyString PDB
        {
            get => GetSubkey(KeyPdbInfo);
            set => SetSubkey(KeyPdbInfo, value);
        }

        /// <summary>
        /// Collects the entries named by key followed by a counting number, starting at
        /// indexOfStart, into a new DratavoKeyString whose names keep their number suffix.
        /// </summary>
        public DratavoKeyString GetSubset(string key, int indexOfStart = 1)
        {
            var ret = new DratavoKeyString();
            // The run stops at the first gap: with key "Prog" and the default start of 1, if Prog1
            // and Prog2 exist but Prog3 does not, Prog4 is never read. The post-increment changes
            // only the local parameter.
            while (true)
            {
                // The format adds no separator, so key "A1" with index 2 checks "A12", the same
                // name that key "A" with index 12 checks.
                string keyTocheck = string.Format("{0}{1}",key,indexOfStart++);
                // The run ends at the first name whose value reads as null; if that happens on the
                // first name, an empty DratavoKeyString is returned.
                if (this[keyTocheck] == null)
                    break;
                ret[keyTocheck] = this[keyTocheck];
            }
            return ret;
        }
    }
}
