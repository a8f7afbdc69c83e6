/*
 * Supplies an Entity Framework Core migration class with two members: a class-wide Serilog logger
 * and a read-only lookup table. The table maps action identifiers to the display labels of their
 * sensitive input fields, mostly passwords, keys, passphrases, PINs and SNMP community or user
 * values. Each key has the form "group#action", so one group such as "SatoSNMP" can appear under
 * several keys, one per action. The table is an instance field, so it is rebuilt each time the
 * migration is instantiated, while the logger is created once and shared by every instance.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Migrations;
using Serilog;
using Dratavo.IoT.ManagementServer.WebEntities;

#nullable disable
#pragma warning disable CA1502
#pragma warning disable CA1809
#pragma warning disable CA1861

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT19071 : Migration
    {
        /// <summary>
        /// Static, so the contextual logger is built once for the type and shared by every
        /// instance; ForContext tags each event with the class's full name as its source context.
        /// The call must be written as Serilog.Log because inside this class the bare name Log
        /// resolves to this field itself, not to Serilog's static entry point.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext<IOT19071>();

        /// <summary>
        /// Built with a collection initializer, which calls Add for each entry, so a repeated key
        /// would throw ArgumentException when an instance is constructed rather than silently
        /// replacing the earlier entry. Lookups use the default string comparer, which is ordinal
        /// and case-sensitive, so the text before and after '#' must match character for character,
        /// including the mixed casing seen in keys such as
        /// "Bixolon-SNMP#bixolonchangesnmpv3settings". Reading a missing key through the indexer
        /// throws KeyNotFoundException, while TryGetValue returns false. Only the dictionary is
        /// exposed as read-only; each value is a mutable List&lt;string&gt; built from a collection
        /// expression. Label order follows the literal, for example "SatoWifi#change-settings-wifi"
        /// yields eight labels starting with "Wi-Fi EAP Client Password". Some labels, such as "WPA
        /// Cipher" or "Bluetooth Minimum Security Mode", name settings rather than credentials, yet
        /// they are listed alongside them.
        /// </summary>
        private readonly IReadOnlyDictionary<string, List<string>> actionSecret = new Dictionary<string, List<string>>
        {
            {"DevConductorWifiCertificates#updateWifiCerts",                ["Password"]},
            {"DevConductorWifiCertificatesV2#brotherInstallWifiCertificates",["Client Key Password"]},
            {"DevConductorWifi-RJ2000-RJ3000#change-wifi",                  ["WEP Key", "Network Key"]},
            {"DevConductorWifi-TD2000#change-wifi",                         ["WEP Key", "Network Key"]},
            {"DevConductorWifiDirect#change-wifi_direct",                   ["Network Key"]},
            {"DevConductorWifi-RJ3250WB#change-wifi",                       ["WEP Key", "Network Key"]},
            {"DevConductorWifi-RJ4200-TD4000#change-wifi",                  ["WEP Key", "Network Key"]},
            {"DevConductorWifi-PJ883#change-wifi",                          ["WEP Key", "Network Key"]},
            {"T88VGeneral#ChangePrinterPassword",                           ["Old Password", "New Password"]},
            {"T88VGeneral#UpdateFirmwareUrl",                               ["Download Password"]},
            {"T88VCertificates#UploadCertificate",                          ["Certificate Password"]},
            {"T88VWLan#change-wifi-security-settings",                      ["WEP Key 1", "WEP Key 2", "WEP Key 3", "WEP Key 4",
                                                                             "WPA/WPA2 Pre-Shared Key", "PEAP Password"]},
            {"Honeywell-Wifi#change-wifi",                                  ["Password", "WPA Passphrase", "WEP Key #1", "WEP Key #2", "WEP Key #3",
                                                                             "WEP Key #4", "Hexadecimal Passphrase"]},
            {"Honeywell-GeneralNetwork#change-ftp",                         ["Password"]},
            {"NetworkServices-PM-Only#changePPPSettings",                   ["Password"]},
            {"Honeywell-Bluetooth-RP#change-bluetooth",                     ["Passkey"]},
            {"Honeywell-Bluetooth-RL#change-bluetooth",                     ["Passkey"]},
            {"Honeywell-V3-only#update-client-certificate",                 ["Password"]},
            {"Honeywell-Wireless-RPF#changeWirelessSettings",               ["Pre-Shared Key", "Network Key 1", "Network Key 2", "Network Key 3",
                                                                             "Network Key 4", "Password"]},
            {"Honeywell-Wireless-Industrial#changeWirelessSettings",        ["Pre-Shared Key", "Network Key 1", "Network Key 2", "Network Key 3",
                                                                             "Network Key 4", "Password"]},
            {"AD-Printer-Wifi#ADprinterChangeWifiSettings",                 ["User Password"]},
            {"AD-Printer-Wifi#change-wifi-certs-url",                       ["Client Private Key Password"]},
            {"AD-Printer-Wifi#change-wifi-certs-filestore",                 ["Client Private Key Password"]},
            {"AD-Printer-Mqtt#change-mqtt-certs-url",                       ["Client Private Key Password"]},
            {"AD-Printer-Mqtt#change-mqtt-certs-filestore",                 ["Client Private Key Password"]},
            {"AD-Printer-Mqtt#ADprinterChangeMqttSettings",                 ["Password"]},
            {"AD-MQTT#mqtt-setting",                                        ["Login Password"]},
            {"Bixolon-SNMP#bixolonchangesnmpv3settings",                    ["V3 Authen Password", "V3 Privacy Password"]},
            {"MQTT-MutualTLS#Change-MQTT-Settings",                         ["Password", "Client Certificate Key Password"]},
            {"Bixolon-WLAN#bixolonchangewifisettings",                      ["EAP Password", "Wep64 Key", "Wireless LAN Key"]},
            {"Bixolon-Wired-LAN#bixolonChangeAdvancedWiredLanSettings",     ["User Password"]},
            {"Bixolon-Wifi-Certificate#bixolonInstallWifiCertificates",     ["Client Key Password"]},
            {"TSC-Specific-Actions#change-mqtt-certs",                      ["Client Certificate Key Password"]},
            {"TSC-WirelessLan#change-wifi",                                 ["WEP Key", "WPA Cipher", "EAP Password"]},
            {"TSC-MenuPassword#change-menu_password",                       ["Menu Password"]},
            {"cab-RFID-Actions#change-rfid-settings",                       ["RFID Access Password"]},
            {"cab-Storage-Actions#change-storage-settings",                 ["Web DAV Password"]},
            {"cab-LAN-Actions#change-lan-authentication-settings",          ["LAN Password"]},
            {"cab-WiFi-Actions#change-wifi-authentication-settings",        ["Wi-Fi Hotspot Password", "Wi-Fi Passkey", "Wi-Fi EAP Password"]},
            {"cab-NetworkServices-Actions#change-mqtt-settings",            ["MQTT Password"]},
            {"cab-Security-Actions#change-security-settings",               ["Pin", "FTP Print Password", "FTP Card Password", "FTP Admin Password",
                                                                             "Website Password", "Web Service Password", "VNC Password", "OPUCA Password",
                                                                             "TLS Key Password"]},
            {"Godex-MQTTSettings-Actions#change-mqtt-settings",             ["Password"]},
            {"Godex-Filestore-Actions#download-mqtt-certificates",          ["Client Key Password"]},
            {"MqttWifiCertificate#MqttInstallWifiCertificates",             ["Client Key Password"]},
            {"Printronix-Wifi#change-wifi",                                 ["WPA Passphrase", "EAP Password"]},
            {"MQTT-ServerSideTLS#Change-MQTT-Settings",                     ["Password"]},
            {"Printronix-WifiCertificates#change-wifiCerts",                ["Private Key Password"]},
            {"Printronix-8021xSettings#change-8021x",                       ["Password", "Private Key Password"]},
            {"MqttSdkPrinter#change-wifi-certificates",                     ["Client Key Password"]},
            {"MqttSpecificSettingsSDK#change-mqtt-specific-settings",       ["Client Certificate Key Password"]},
            {"Sewoo-WiFi-Actions#change-wifi-8021x-settings",               ["Wi-Fi EAP Password"]},
            {"Sewoo-MQTTSettings-Actions#change-mqtt-settings",             ["MQTT Password"]},
            {"Sewoo-Filestore-Actions#download-mqtt-certificates",          ["Client Key Password"]},
            {"Sewoo-WiFi-Certificates#download-wifi-certificates",          ["Client Key Password"]},
            {"Toshiba-PrintControl-FP2D#change-printer_settings",           ["Old System Mode Password", "New System Mode Password"]},
            {"Toshiba-Network-Actions-FPSeries#change-wifi",                ["WEP Key Data", "WPA Pre-shared Key", "Network Password"]},
            {"Toshiba-Wifi-Certificates#changeWifiCertificates",            ["Client Key Password"]},
            {"Toshiba-PrintControl-FP3D#change-printer_settings",           ["Old System Mode Password", "New System Mode Password"]},
            {"Toshiba-MQTT-3D#change-mqtt",                                 ["MQTT Password"]},
            {"Toshiba-Network-BV400#change-wifi-BV400",                     ["WEP Key Data", "WPA Pre-shared Key", "Network Password"]},
            {"Toshiba-PrinterControl-Actions-BV400#change-printer-control-settings", ["Old System Mode Password", "New System Mode Password"]},
            {"Toshiba-PrinterControl-BA400#change-printer-control-settings",["Old System Mode Password", "New System Mode Password"]},
            {"Toshiba-Wifi-BX#change-wifi-BX410",                           ["WEP Key Data", "WPA Pre-shared Key", "Network Password"]},
            {"Zebra-RFID-WLAN#change-wifi-client-certificates",             ["Client Key Password"]},
            {"Zebra-RFID-Mqtt#change-mqtt-server-settings",                 ["Password"]},
            {"Zebra-RFID-Mqtt#change-mqtt-client-certificates",             ["Client Key Password"]},
            {"Citizen-Network-LAN-Actions#change-lan-authentication-settings", ["WPA PSK Key"]},
            {"printerSim-General#update-connect-root-cert",                 ["Password"]},
            {"printerSim-General#update-certificates",                      ["Client Key Password"]},
            {"SatoInfo#install-rs-certificate",                             ["Password"]},
            {"SatoWifi#change-settings-wifi",                               ["Wi-Fi EAP Client Password", "Wi-Fi EAP PAC Passphrase", "Wi-Fi EAP Password",
                                                                             "Wi-Fi WEP Key #1", "Wi-Fi WEP Key #2", "Wi-Fi WEP Key #3", "Wi-Fi WEP Key #4",
                                                                             "WPA PSK"]},
            {"SatoSNMP#change-settings-snmp_ro",                            ["SNMP RO Community", "SNMP RO Username", "SNMP RO Authorization Passphrase",
                                                                             "SNMP RO Privacy Passphrase"]},
            {"SatoSNMP#change-settings-snmp_rw",                            ["SNMP RW Community", "SNMP RW Username", "SNMP RW Authorization Passphrase",
                                                                             "SNMP RW Privacy Passphrase"]},
            {"SatoSNMP#change-settings-snmp_trap",                          ["SNMP Trap Community", "SNMP Trap Username", "SNMP Trap Authorization Passphrase",
                                                                             "SNMP Trap Privacy Passphrase"]},
            {"Sato-Dratavo-Certs#install-dratavo-certs",                          ["Password"]},
            {"Zebra-Http-Credentials#change-http-admin-credentials",        ["HTTP Admin Password"]},
            {"Zebra-Bluetooth#change-bluetooth",                            ["PIN"]},
            {"Zebra-Wifi#change-wifi-settings",                             ["WPA Cipher"]},
            {"Zebra-MQTT#change-mqtt1-settings",                            ["Password"]},
            {"Zebra-MQTT#change-mqtt2-settings",                            ["Password"]},
            {"zbrWLanSecurity#change-wireless-settings",                    ["Wireless LAN Password"]},
            {"zbrBluetooth#change-bluetooth-settings",                      ["Bluetooth Minimum Security Mode", "Bluetooth PIN"]},
            {"Sewoo-WiFi-Actions#change-wifi-authentication-settings",      ["Wi-Fi WEP Key 1", "Wi-Fi WEP Key 2", "Wi-Fi WEP Key 3", "Wi-Fi WEP Key 4"]},
            {"GenericWIFISecurity#change-wifi-security-settings",           ["WEP Key"]}
        };
    }
}
