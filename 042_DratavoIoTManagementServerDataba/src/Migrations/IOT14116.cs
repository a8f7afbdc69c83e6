/*
 * Renames setting entries in stored data, not in the schema: Up passes two static old-to-new
 * string maps, one for actions and one for properties, to a helper along with a newly created
 * context. No AddColumn, Sql or similar operation is registered, so the work happens at the moment
 * Up is called, not as a queued migration step. Down is empty, so migrating below this point
 * leaves the renamed entries in place. EF6 orders migrations by Id, and the Id set in this class's
 * partial definition sorts ahead of IOT12659's, so this migration runs before that one despite its
 * name.
 */
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Reflection;
using log4net;
using Dratavo.IoT.ManagementServer.Database.DuplicatePropertiesHelper;

namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    public partial class IOT14116 : DbMigration {
        
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each key and value has the form "prefix#name". Every entry here keeps the name after '#'
        /// and swaps only the prefix. For example, "NetworkServices-PM-Only#changeDNSSettings"
        /// becomes "NetworkServices-Common#changeDNSSettings". The collection initializer calls Add
        /// for each entry, so a repeated key throws while the static fields initialize. That
        /// surfaces as a TypeInitializationException on first use of the class, which stops the
        /// migration. The default string comparer is ordinal, so lookups in this map are
        /// case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, string> MigratedActions = new Dictionary<string, string> {
            { "NetworkServices-PM-Only#changeDNSSettings", "NetworkServices-Common#changeDNSSettings" },
            { "NetworkServices-PM-Only#changetimeserverSettings", "NetworkServices-Common#changetimeserverSettings" },
            { "Honeywell-Bluetooth-Industrial-Printers#BluetoothIOSettings", "Honeywell-Bluetooth-Common#BluetoothIOSettings" },
            { "Honeywell-Wireless-Industrial#WirelessIOSettings", "Honeywell-Wireless-Common#WirelessIOSettings" },
            { "Honeywell-Wireless-Industrial#changewirelessIpSettings", "Honeywell-Wireless-Common#changewirelessIpSettings" },
        };

        /// <summary>
        /// Has the same "prefix#name" shape as the action map. Several prefixes fold into shared
        /// ones: Honeywell-Wireless-Industrial goes to Honeywell-Wireless-Common,
        /// Honeywell-Media-Settings-Industrial-Only goes to Honeywell-Media-Settings-Datapoints,
        /// and SystemSettings-PM-Only goes to SystemSettings-Datapoints. Most entries keep the part
        /// after '#'. The battery entry changes both halves:
        /// "Honeywell-Battery#Battery_SerialNumber" becomes
        /// "BatterySerialNumberModuleInteger#BatterySerialNumber_Integer". A Dictionary does not
        /// guarantee enumeration order, so the order of lines here is not a contract for anything
        /// that walks the map.
        /// </summary>
        private static readonly Dictionary<string, string> MigratedProperties = new Dictionary<string,string> {
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_Network_IPv4_DefaultRouter", "Honeywell-Wireless-Common#Communications_Wireless80211_Network_IPv4_DefaultRouter" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_General_Band", "Honeywell-Wireless-Common#Communications_Wireless80211_General_Band" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_General_WPS", "Honeywell-Wireless-Common#Communications_Wireless80211_General_WPS" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_General_NetworkType", "Honeywell-Wireless-Common#Communications_Wireless80211_General_NetworkType" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_General_Roaming", "Honeywell-Wireless-Common#Communications_Wireless80211_General_Roaming" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_General_PowerMode", "Honeywell-Wireless-Common#Communications_Wireless80211_General_PowerMode" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_General_Channel", "Honeywell-Wireless-Common#Communications_Wireless80211_General_Channel" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_General_HiddenSSID", "Honeywell-Wireless-Common#Communications_Wireless80211_General_HiddenSSID" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_General_Modulation", "Honeywell-Wireless-Common#Communications_Wireless80211_General_Modulation" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_Security_SecurityType", "Honeywell-Wireless-Common#Communications_Wireless80211_Security_SecurityType" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_Security_Association", "Honeywell-Wireless-Common#Communications_Wireless80211_Security_Association" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_Security_InnerAuthentication", "Honeywell-Wireless-Common#Communications_Wireless80211_Security_InnerAuthentication" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_Network_IPv4_IPAssignmentMethod", "Honeywell-Wireless-Common#Communications_Wireless80211_Network_IPv4_IPAssignmentMethod" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_Network_IPv4_DHCPResponse", "Honeywell-Wireless-Common#Communications_Wireless80211_Network_IPv4_DHCPResponse" },
            { "Honeywell-Wireless-Industrial#Communications_Wireless80211_Network_IPv6_IPAssignmentMethod", "Honeywell-Wireless-Common#Communications_Wireless80211_Network_IPv6_IPAssignmentMethod" },
            { "Honeywell-Bluetooth-Industrial-Printers#Communications_Bluetooth_Security", "Honeywell-Bluetooth-Common#Communications_Bluetooth_Security" },
            { "Honeywell-Bluetooth-Industrial-Printers#Communications_Bluetooth_Discove", "Honeywell-Bluetooth-Common#Communications_Bluetooth_Discover" },
            { "Honeywell-Bluetooth-Industrial-Printers#Communications_Bluetooth_Reserve", "Honeywell-Bluetooth-Common#Communications_Bluetooth_Reserve" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_Action_PowerUpAction", "Honeywell-Media-Settings-Datapoints#Printing_Media_Action_PowerUpAction" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_Action_HeadDownAction", "Honeywell-Media-Settings-Datapoints#Printing_Media_Action_HeadDownAction" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_Action_HoldFeedButtonAction", "Honeywell-Media-Settings-Datapoints#Printing_Media_Action_HoldFeedButtonAction" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_LabelCounter", "Honeywell-Media-Settings-Datapoints#Printing_Media_LabelCounter" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_ClipDefault", "Honeywell-Media-Settings-Datapoints#Printing_Media_ClipDefault" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_MediaType", "Honeywell-Media-Settings-Datapoints#Printing_Media_MediaType" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_PrintMethod", "Honeywell-Media-Settings-Datapoints#Printing_Media_PrintMethod" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_MediaCalibrationMode", "Honeywell-Media-Settings-Datapoints#Printing_Media_MediaCalibrationMode" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_Length_SlowMode", "Honeywell-Media-Settings-Datapoints#Printing_Media_Length_SlowMode" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_StartAdjust", "Honeywell-Media-Settings-Datapoints#Printing_Media_StartAdjust" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_StopAdjust", "Honeywell-Media-Settings-Datapoints#Printing_Media_StopAdjust" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_LabelTopAdjust", "Honeywell-Media-Settings-Datapoints#Printing_Media_LabelTopAdjust" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_LabelRestAdjust", "Honeywell-Media-Settings-Datapoints#Printing_Media_LabelRestAdjust" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_PrintMode", "Honeywell-Media-Settings-Datapoints#Printing_Media_PrintMode" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_FPStartAdjust", "Honeywell-Media-Settings-Datapoints#Printing_Media_FPStartAdjust" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_FPStopAdjust", "Honeywell-Media-Settings-Datapoints#Printing_Media_FPStopAdjust" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_PrintArea_MediaWidth", "Honeywell-Media-Settings-Datapoints#Printing_Media_PrintArea_MediaWidth" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_PrintArea_MediaLength", "Honeywell-Media-Settings-Datapoints#Printing_Media_PrintArea_MediaLength" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_Media_PrintArea_MediaMargin_X", "Honeywell-Media-Settings-Datapoints#Printing_Media_PrintArea_MediaMargin_X" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_PrintQuality_Contrast", "Honeywell-Media-Settings-Datapoints#Printing_PrintQuality_Contrast" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_PrintQuality_Darkness", "Honeywell-Media-Settings-Datapoints#Printing_PrintQuality_Darkness" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_PrintQuality_PrintSpeed", "Honeywell-Media-Settings-Datapoints#Printing_PrintQuality_PrintSpeed" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_PrintQuality_MediaSensitivity", "Honeywell-Media-Settings-Datapoints#Printing_PrintQuality_MediaSensitivity" },
            { "Honeywell-Media-Settings-Industrial-Only#Printing_PrintQuality_LabelRotation", "Honeywell-Media-Settings-Datapoints#Printing_PrintQuality_LabelRotation" },
            { "SystemSettings-PM-Only#NetworkInterfaces_Ethernet_MACAddress", "SystemSettings-Datapoints#NetworkInterfaces_Ethernet_MACAddress" },
            { "SystemSettings-PM-Only#SystemSettings_General_SystemName", "SystemSettings-Datapoints#SystemSettings_General_SystemName" },
            { "SystemSettings-PM-Only#SystemSettings_General_SystemLocation", "SystemSettings-Datapoints#SystemSettings_General_SystemLocation" },
            { "SystemSettings-PM-Only#SystemSettings_General_SystemContact", "SystemSettings-Datapoints#SystemSettings_General_SystemContact" },
            { "SystemSettings-PM-Only#SystemSettings_General_XMLResponseMode", "SystemSettings-Datapoints#SystemSettings_General_XMLResponseMode" },
            { "SystemSettings-PM-Only#SystemSettings_General_DisplayLanguage", "SystemSettings-Datapoints#SystemSettings_General_DisplayLanguage" },
            { "SystemSettings-PM-Only#SystemSettings_General_DisplayLanguage_WebPage", "SystemSettings-Datapoints#SystemSettings_General_DisplayLanguage_WebPage" },
            { "SystemSettings-PM-Only#SystemSettings_General_KeyboardInput", "SystemSettings-Datapoints#SystemSettings_General_KeyboardInput" },
            { "SystemSettings-PM-Only#SystemSettings_General_TimeZone", "SystemSettings-Datapoints#SystemSettings_General_TimeZone" },
            { "SystemSettings-PM-Only#SystemSettings_General_DSTAdjust", "SystemSettings-Datapoints#SystemSettings_General_DSTAdjust" },
            { "SystemSettings-PM-Only#SystemSettings_General_Time", "SystemSettings-Datapoints#SystemSettings_General_Time" },
            { "SystemSettings-PM-Only#SystemSettings_General_AMPM", "SystemSettings-Datapoints#SystemSettings_General_AMPM" },
            { "SystemSettings-PM-Only#SystemSettings_General_Date", "SystemSettings-Datapoints#SystemSettings_General_Date" },
            { "SystemSettings-PM-Only#SystemSettings_General_CommandLanguage", "SystemSettings-Datapoints#SystemSettings_General_CommandLanguage" },
            { "SystemSettings-PM-Only#SystemSettings_General_AlertNotificationMethod", "SystemSettings-Datapoints#SystemSettings_General_AlertNotificationMethod" },
            { "SystemSettings-PM-Only#SystemSettings_General_UnitofMeasure", "SystemSettings-Datapoints#SystemSettings_General_UnitofMeasure" },
            { "SystemSettings-PM-Only#SystemSettings_General_ZerowithSlash", "SystemSettings-Datapoints#SystemSettings_General_ZerowithSlash" },
            { "SystemSettings-PM-Only#SystemSettings_General_LegacyMode", "SystemSettings-Datapoints#SystemSettings_General_LegacyMode" },
            { "SystemSettings-PM-Only#SystemSettings_General_Power_SleepTimer", "SystemSettings-Datapoints#SystemSettings_General_Power_SleepTimer" },
            { "DisplaySettings-PM-Only#SystemSettings_Display_Brightness", "DisplaySettings-Datapoints#SystemSettings_Display_Brightness" },
            { "DisplaySettings-PM-Only#SystemSettings_Display_IdleInformation", "DisplaySettings-Datapoints#SystemSettings_Display_IdleInformation" },
            { "DisplaySettings-PM-Only#SystemSettings_Display_TimeFormat", "DisplaySettings-Datapoints#SystemSettings_Display_TimeFormat" },
            { "DisplaySettings-PM-Only#SystemSettings_Display_DateFormat", "DisplaySettings-Datapoints#SystemSettings_Display_DateFormat" },
            { "DisplaySettings-PM-Only#SystemSettings_Display_MenuAccess", "DisplaySettings-Datapoints#SystemSettings_Display_MenuAccess" },
            { "DisplaySettings-PM-Only#SystemSettings_Display_InformationAccess", "DisplaySettings-Datapoints#SystemSettings_Display_InformationAccess" },
            { "DisplaySettings-PM-Only#SystemSettings_Display_ScreenTimeout", "DisplaySettings-Datapoints#SystemSettings_Display_ScreenTimeout" },
            { "DisplaySettings-PM-Only#SystemSettings_Display_FeedKeyAccess", "DisplaySettings-Datapoints#SystemSettings_Display_FeedKeyAccess" },
            { "SystemSettings-PM-Only#SystemSettings_Manage_IO_Ethernet", "SystemSettings-Datapoints#SystemSettings_Manage_IO_Ethernet" },
            { "Honeywell-Wireless-Industrial#SystemSettings_Manage_IO_Wireless80211", "Honeywell-Wireless-Common#SystemSettings_Manage_IO_Wireless80211" },
            { "Honeywell-Bluetooth-Industrial-Printers#SystemSettings_Manage_IO_Bluetooth", "Honeywell-Bluetooth-Common#SystemSettings_Manage_IO_Bluetooth" },
            { "Services-PM-Only#SystemSettings_ManageServices_WebServer", "Services-Datapoints#SystemSettings_ManageServices_WebServer" },
            { "Services-PM-Only#SystemSettings_ManageServices_FTP", "Services-Datapoints#SystemSettings_ManageServices_FTP" },
            { "Services-PM-Only#SystemSettings_ManageServices_Net1", "Services-Datapoints#SystemSettings_ManageServices_Net1" },
            { "Services-PM-Only#SystemSettings_ManageServices_SmartSystems", "Services-Datapoints#SystemSettings_ManageServices_SmartSystems" },
            { "Services-PM-Only#SystemSettings_ManageServices_SNMP", "Services-Datapoints#SystemSettings_ManageServices_SNMP" },
            { "Services-PM-Only#SystemSettings_ManageServices_LPR", "Services-Datapoints#SystemSettings_ManageServices_LPR" },
            { "Services-PM-Only#SystemSettings_ManageServices_IKEv2", "Services-Datapoints#SystemSettings_ManageServices_IKEv2" },
            { "Services-PM-Only#SystemSettings_ManageServices_SSH", "Services-Datapoints#SystemSettings_ManageServices_SSH" },
            { "Services-PM-Only#SystemSettings_ManageServices_Telnet", "Services-Datapoints#SystemSettings_ManageServices_Telnet" },
            { "Services-PM-Only#SystemSettings_ManageServices_XML", "Services-Datapoints#SystemSettings_ManageServices_XML" },
            { "Services-PM-Only#SystemSettings_ManageServices_TimeServer", "Services-Datapoints#SystemSettings_ManageServices_TimeServer" },
            { "Services-PM-Only#SystemSettings_ManageServices_DeviceManagement", "Services-Datapoints#SystemSettings_ManageServices_DeviceManagement" },
            { "Services-PM-Only#SystemSettings_ManageServices_ConnectivityAgent", "Services-Datapoints#SystemSettings_ManageServices_ConnectivityAgent" },
            { "Services-PM-Only#SystemSettings_ManageServices_VII", "Services-Datapoints#SystemSettings_ManageServices_VII" },
            { "Services-PM-Only#SystemSettings_ManageServices_PPP", "Services-Datapoints#SystemSettings_ManageServices_PPP" },
            { "NetworkServices-PM-Only#NetworkServices_DNS_PrimaryDNSServer", "NetworkServices-Common#NetworkServices_DNS_PrimaryDNSServer" },
            { "NetworkServices-PM-Only#NetworkServices_DNS_SecondaryDNSServer", "NetworkServices-Common#NetworkServices_DNS_SecondaryDNSServer" },
            { "NetworkServices-PM-Only#NetworkServices_WebServer_ImageBuffer", "NetworkServices-Common#NetworkServices_WebServer_ImageBuffer" },
            { "NetworkServices-PM-Only#NetworkServices_WebServer_WebServerProtocol", "NetworkServices-Common#NetworkServices_WebServer_WebServerProtocol" },
            { "NetworkServices-PM-Only#NetworkServices_TimeServer_ServerAddress", "NetworkServices-Common#NetworkServices_TimeServer_ServerAddress" },
            { "NetworkServices-PM-Only#NetworkServices_TimeServer_PortNumber", "NetworkServices-Common#NetworkServices_TimeServer_PortNumber" },
            { "NetworkServices-PM-Only#NetworkServices_ConnectivityAgent_Buzzer", "NetworkServices-Common#NetworkServices_ConnectivityAgent_Buzzer" },
            { "NetworkServices-PM-Only#NetworkServices_PPP_APN", "NetworkServices-Common#NetworkServices_PPP_APN" },
            { "NetworkServices-PM-Only#NetworkServices_XMLPrinting_PortNumber", "NetworkServices-Common#NetworkServices_XMLPrinting_PortNumber" },
            { "Honeywell-Battery#Battery_SerialNumber", "BatterySerialNumberModuleInteger#BatterySerialNumber_Integer" },
        };

        /// <summary>
        /// Makes no schema changes. It creates a context, then hands the action map and the
        /// property map to the helper in that order. The same context instance serves both calls.
        /// </summary>
        public override void Up() {
            // DbMigration offers no context of its own, so the data work gets one from this
            // factory.
            var contextFactory = new DbContextFactory();
            // This context exists only inside Up. Nothing else in the migration touches it.
            var context = contextFactory.Create();
            // A fresh helper is created for each run of Up. It is given no state beyond the
            // arguments of the two calls below.
            var duplicatesHelper = new DuplicatesPropertiesHelper();
            // Passes the action map keyed by old "prefix#name" strings. Any change to
            // MigratedActions takes effect through this call only.
            duplicatesHelper.EditActions(context, MigratedActions);
            // Runs after the action edit on the same context with the property map. For the
            // battery entry, the old key "Honeywell-Battery#Battery_SerialNumber" is paired with
            // the new key "BatterySerialNumberModuleInteger#BatterySerialNumber_Integer". What the
            // helper writes for that pair depends on its own code, not on anything here.
            duplicatesHelper.EditProperties(context, MigratedProperties);
        }

        /// <summary>
        /// Left empty, so a rollback keeps the new names. Running Up again after such a rollback
        /// hands the same maps to the helper, whose data already carries the renamed keys.
        /// </summary>
        public override void Down() {
        }
    }
}
