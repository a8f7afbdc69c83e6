/*
 * Holds, for an Entity Framework Core migration, a lookup table from "Feature#Action" keys to the
 * property names that carry passwords, keys or passphrases for that action, plus a class-scoped
 * logger. Each key contains exactly one '#', though property names such as "WEP Key #1" may
 * contain '#' too. The table is built for each instance through a collection initializer, which
 * calls Add, so a repeated key throws ArgumentException when the migration is constructed. It uses
 * the default ordinal, case-sensitive comparer, so lookups must match spelling, case and spaces
 * exactly. For example, "Zebra-MQTT#change-mqtt1-settings" gives ["Password"], while
 * "Zebra-MQTT#change-mqtt3-settings" is absent.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT19071 : Migration
    {
        /// <summary>
        /// The field is named Log, which hides Serilog's static Log class inside this type, so the
        /// initializer needs the global:: qualified name to reach Serilog's Log.
        /// ForContext&lt;IOT19071&gt;() adds the class's full name as the SourceContext property on
        /// every event. Because the field is static, this runs once, when the type is first
        /// initialized. It binds to whichever root logger is configured at that moment, so a root
        /// logger assigned later is not picked up.
        /// </summary>
        private static readonly ILogger Log = global::Serilog.Log.ForContext<IOT19071>();

        /// <summary>
        /// Key - FeatureName + # + ActionName,
        /// Value - PropertyName List
        /// </summary>
        private readonly IReadOnlyDictionary<string, List<string>> actionSecret = new Dictionary<string, List<string>>
        {
            {
                "DevConductorWifiCertificates#updateWifiCerts",
                new List<string> { "Password" }
            },
            {
                "DevConductorWifiCertificatesV2#brotherInstallWifiCertificates",
                new List<string> { "Client Key Password" }
            },
            {
                "DevConductorWifi-RJ2000-RJ3000#change-wifi",
                new List<string>
                {
                    "WEP Key",
                    "Network Key"
                }
            },
            {
                "DevConductorWifi-TD2000#change-wifi",
                new List<string>
                {
                    "WEP Key",
                    "Network Key"
                }
            },
            {
                "DevConductorWifiDirect#change-wifi_direct",
                new List<string> { "Network Key" }
            },
            {
                "DevConductorWifi-RJ3250WB#change-wifi",
                new List<string>
                {
                    "WEP Key",
                    "Network Key"
                }
            },
            {
                "DevConductorWifi-RJ4200-TD4000#change-wifi",
                new List<string>
                {
                    "WEP Key",
                    "Network Key"
                }
            },
            {
                "DevConductorWifi-PJ883#change-wifi",
                new List<string>
                {
                    "WEP Key",
                    "Network Key"
                }
            },
            {
                "T88VGeneral#ChangePrinterPassword",
                new List<string> { "Old Password", "New Password" }
            },
            {
                "T88VGeneral#UpdateFirmwareUrl",
                new List<string> { "Download Password" }
            },
            {
                "T88VCertificates#UploadCertificate",
                new List<string> { "Certificate Password" }
            },
            {
                "T88VWLan#change-wifi-security-settings",
                new List<string>
                {
                    "WEP Key 1",
                    "WEP Key 2",
                    "WEP Key 3",
                    "WEP Key 4",
                    "WPA/WPA2 Pre-Shared Key",
                    "PEAP Password"
                }
            },
            {
                "Honeywell-Wifi#change-wifi",
                new List<string>
                {
                    "Password",
                    "WPA Passphrase",
                    "WEP Key #1",
                    "WEP Key #2",
                    "WEP Key #3",
                    "WEP Key #4",
                    "Hexadecimal Passphrase"
                }
            },
            {
                "Honeywell-GeneralNetwork#change-ftp",
                new List<string> { "Password" }
            },
            {
                "NetworkServices-PM-Only#changePPPSettings",
                new List<string> { "Password" }
            },
            {
                "Honeywell-Bluetooth-RP#change-bluetooth",
                new List<string> { "Passkey" }
            },
            {
                "Honeywell-Bluetooth-RL#change-bluetooth",
                new List<string> { "Passkey" }
            },
            {
                "Honeywell-V3-only#update-client-certificate",
                new List<string> { "Password" }
            },
            {
                "Honeywell-Wireless-RPF#changeWirelessSettings",
                new List<string>
                {
                    "Pre-Shared Key",
                    "Network Key 1",
                    "Network Key 2",
                    "Network Key 3",
                    "Network Key 4",
                    "Password"
                }
            },
            {
                "Honeywell-Wireless-Industrial#changeWirelessSettings",
                new List<string>
                {
                    "Pre-Shared Key",
                    "Network Key 1",
                    "Network Key 2",
                    "Network Key 3",
                    "Network Key 4",
                    "Password"
                }
            },
            {
                "AD-Printer-Wifi#ADprinterChangeWifiSettings",
                new List<string> { "User Password" }
            },
            {
                "AD-Printer-Wifi#change-wifi-certs-url",
                new List<string> { "Client Private Key Password" }
            },
            {
                "AD-Printer-Wifi#change-wifi-certs-filestore",
                new List<string> { "Client Private Key Password" }
            },
            {
                "AD-Printer-Mqtt#change-mqtt-certs-url",
                new List<string> { "Client Private Key Password" }
            },
            {
                "AD-Printer-Mqtt#change-mqtt-certs-filestore",
                new List<string> { "Client Private Key Password" }
            },
            {
                "AD-Printer-Mqtt#ADprinterChangeMqttSettings",
                new List<string> { "Password" }
            },
            {
                "AD-MQTT#mqtt-setting",
                new List<string> { "Login Password" }
            },
            {
                "Bixolon-SNMP#bixolonchangesnmpv3settings",
                new List<string>
                {
                    "V3 Authen Password",
                    "V3 Privacy Password"
                }
            },
            {
                "MQTT-MutualTLS#Change-MQTT-Settings",
                new List<string>
                {
                    "Password",
                    "Client Certificate Key Password"
                }
            },
            {
                "Bixolon-WLAN#bixolonchangewifisettings",
                new List<string>
                {
                    "EAP Password",
                    "Wep64 Key",
                    "Wireless LAN Key"
                }
            },
            {
                "Bixolon-Wired-LAN#bixolonChangeAdvancedWiredLanSettings",
                new List<string>
                {
                    "User Password"
                }
            },
            {
                "Bixolon-Wifi-Certificate#bixolonInstallWifiCertificates",
                new List<string> { "Client Key Password" }
            },
            {
                "TSC-Specific-Actions#change-mqtt-certs",
                new List<string>
                {
                    "Client Certificate Key Password"
                }
            },
            {
                "TSC-WirelessLan#change-wifi",
                new List<string>
                {
                    "WEP Key",
                    "WPA Cipher",
                    "EAP Password"
                }
            },
            {
                "TSC-MenuPassword#change-menu_password",
                new List<string> { "Menu Password" }
            },
            {
                "cab-RFID-Actions#change-rfid-settings",
                new List<string>
                {
                    "RFID Access Password"
                }
            },
            {
                "cab-Storage-Actions#change-storage-settings",
                new List<string> { "Web DAV Password" }
            },
            {
                "cab-LAN-Actions#change-lan-authentication-settings",
                new List<string>
                {
                    "LAN Password"
                }
            },
            {
                "cab-WiFi-Actions#change-wifi-authentication-settings",
                new List<string>
                {
                    "Wi-Fi Hotspot Password",
                    "Wi-Fi Passkey",
                    "Wi-Fi EAP Password"
                }
            },
            {
                "cab-NetworkServices-Actions#change-mqtt-settings",
                new List<string> { "MQTT Password" }
            },
            {
                "cab-Security-Actions#change-security-settings",
                new List<string>
                {
                    "Pin",
                    "FTP Print Password",
                    "FTP Card Password",
                    "FTP Admin Password",
                    "Website Password",
                    "Web Service Password",
                    "VNC Password",
                    "OPUCA Password",
                    "TLS Key Password"
                }
            },
            {
                "Godex-MQTTSettings-Actions#change-mqtt-settings",
                new List<string>
                {
                    "Password"
                }
            },
            {
                "Godex-Filestore-Actions#download-mqtt-certificates",
                new List<string>
                {
                    "Client Key Password"
                }
            },
            {
                "MqttWifiCertificate#MqttInstallWifiCertificates",
                new List<string> { "Client Key Password" }
            },
            {
                "Printronix-Wifi#change-wifi",
                new List<string>
                {
                    "WPA Passphrase",
                    "EAP Password"
                }
            },
            {
                "MQTT-ServerSideTLS#Change-MQTT-Settings",
                new List<string> { "Password" }
            },
            {
                "Printronix-WifiCertificates#change-wifiCerts",
                new List<string> { "Private Key Password" }
            },
            {
                "Printronix-8021xSettings#change-8021x",
                new List<string>
                {
                    "Password",
                    "Private Key Password"
                }
            },
            {
                "MqttSdkPrinter#change-wifi-certificates",
                new List<string> { "Client Key Password" }
            },
            {
                "MqttSpecificSettingsSDK#change-mqtt-specific-settings",
                new List<string>
                {
                    "Client Certificate Key Password"
                }
            },
            {
                "Sewoo-WiFi-Actions#change-wifi-8021x-settings",
                new List<string>
                {
                    "Wi-Fi EAP Password"
                }
            },
            {
                "Sewoo-MQTTSettings-Actions#change-mqtt-settings",
                new List<string>
                {
                    "MQTT Password"
                }
            },
            {
                "Sewoo-Filestore-Actions#download-mqtt-certificates",
                new List<string>
                {
                    "Client Key Password"
                }
            },
            {
                "Sewoo-WiFi-Certificates#download-wifi-certificates",
                new List<string> { "Client Key Password" }
            },
            {
                "Toshiba-PrintControl-FP2D#change-printer_settings",
                new List<string>
                {
                    "Old System Mode Password",
                    "New System Mode Password"
                }
            },
            {
                "Toshiba-Network-Actions-FPSeries#change-wifi",
                new List<string>
                {
                    "WEP Key Data",
                    "WPA Pre-shared Key",
                    "Network Password"
                }
            },
            {
                "Toshiba-Wifi-Certificates#changeWifiCertificates",
                new List<string> { "Client Key Password" }
            },
            {
                "Toshiba-PrintControl-FP3D#change-printer_settings",
                new List<string>
                {
                    "Old System Mode Password",
                    "New System Mode Password"
                }
            },
            {
                "Toshiba-MQTT-3D#change-mqtt",
                new List<string> { "MQTT Password" }
            },
            {
                "Toshiba-Network-BV400#change-wifi-BV400",
                new List<string>
                {
                    "WEP Key Data",
                    "WPA Pre-shared Key",
                    "Network Password"
                }
            },
            {
                "Toshiba-PrinterControl-Actions-BV400#change-printer-control-settings",
                new List<string>
                {
                    "Old System Mode Password",
                    "New System Mode Password"
                }
            },
            {
                "Toshiba-PrinterControl-BA400#change-printer-control-settings",
                new List<string>
                {
                    "Old System Mode Password",
                    "New System Mode Password"
                }
            },
            {
                "Toshiba-Wifi-BX#change-wifi-BX410",
                new List<string>
                {
                    "WEP Key Data",
                    "WPA Pre-shared Key",
                    "Network Password"
                }
            },
            {
                "Zebra-RFID-WLAN#change-wifi-client-certificates",
                new List<string> { "Client Key Password" }
            },
            {
                "Zebra-RFID-Mqtt#change-mqtt-server-settings",
                new List<string> { "Password" }
            },
            {
                "Zebra-RFID-Mqtt#change-mqtt-client-certificates",
                new List<string> { "Client Key Password" }
            },
            {
                "Citizen-Network-LAN-Actions#change-lan-authentication-settings",
                new List<string> { "WPA PSK Key" }
            },
            {
                "printerSim-General#update-connect-root-cert",
                new List<string> { "Password" }
            },
            {
                "printerSim-General#update-certificates",
                new List<string> { "Client Key Password" }
            },
            {
                "SatoInfo#install-rs-certificate",
                new List<string> { "Password" }
            },
            {
                "SatoWifi#change-settings-wifi",
                new List<string>
                {
                    "Wi-Fi EAP Client Password",
                    "Wi-Fi EAP PAC Passphrase",
                    "Wi-Fi EAP Password",
                    "Wi-Fi WEP Key #1",
                    "Wi-Fi WEP Key #2",
                    "Wi-Fi WEP Key #3",
                    "Wi-Fi WEP Key #4",
                    "WPA PSK"
                }
            },
            {
                "SatoSNMP#change-settings-snmp_ro",
                new List<string>
                {
                    "SNMP RO Community",
                    "SNMP RO Username",
                    "SNMP RO Authorization Passphrase",
                    "SNMP RO Privacy Passphrase"
                }
            },
            {
                "SatoSNMP#change-settings-snmp_rw",
                new List<string>
                {
                    "SNMP RW Community",
                    "SNMP RW Username",
                    "SNMP RW Authorization Passphrase",
                    "SNMP RW Privacy Passphrase"
                }
            },
            {
                "SatoSNMP#change-settings-snmp_trap",
                new List<string>
                {
                    "SNMP Trap Community",
                    "SNMP Trap Username",
                    "SNMP Trap Authorization Passphrase",
                    "SNMP Trap Privacy Passphrase"
                }
            },
            {
                "Sato-Dratavo-Certs#install-dratavo-certs",
                new List<string>
                {
                    "Password"
                }
            },
            {
                "Zebra-Http-Credentials#change-http-admin-credentials",
                new List<string> { "HTTP Admin Password" }
            },
            {
                "Zebra-Bluetooth#change-bluetooth",
                new List<string>
                {
                    "PIN"
                }
            },
            {
                "Zebra-Wifi#change-wifi-settings",
                new List<string>
                {
                    "WPA Cipher"
                }
            },
            {
                "Zebra-MQTT#change-mqtt1-settings",
                new List<string> { "Password" }
            },
            {
                "Zebra-MQTT#change-mqtt2-settings",
                new List<string> { "Password" }
            },
            {
                "zbrWLanSecurity#change-wireless-settings",
                new List<string>
                {
                    "Wireless LAN Password"
                }
            },
            {
                "zbrBluetooth#change-bluetooth-settings",
                new List<string>
                {
                    "Bluetooth Minimum Security Mode",
                    "Bluetooth PIN"
                }
            },
            {
                "Sewoo-WiFi-Actions#change-wifi-authentication-settings",
                new List<string>
                {
                    "Wi-Fi WEP Key 1",
                    "Wi-Fi WEP Key 2",
                    "Wi-Fi WEP Key 3",
                    "Wi-Fi WEP Key 4"
                }
            },
            {
                "GenericWIFISecurity#change-wifi-security-settings",
                new List<string>
                {
                    "WEP Key"
                }
            }
        };
    }
}
