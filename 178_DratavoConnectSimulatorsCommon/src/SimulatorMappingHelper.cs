/*
 * Converts a device between two object shapes, a Bluetooth device and a Sato device, and merges
 * one object into another of the same type by reflection. The two mapping methods build fresh
 * object graphs field by field, renaming, deriving or defaulting values along the way, and return
 * null for null input. They are not exact inverses: each reads fields the other never sets.
 * UpdateProperties walks public read-write properties recursively. It overwrites changed simple
 * values and descends into nested objects, but leaves nested collections that already exist on the
 * target untouched and never changes simple properties whose name contains Model.
 */
using Dratavo.Connect.Simulators.Common.BluetoothDevice;
using Dratavo.Connect.Simulators.Common.Sato;

namespace Dratavo.Connect.Simulators.Common
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Battery = BluetoothDevice.Battery;
    using Network = Sato.Network;

    public static class SimulatorMappingHelper
    {
        /// <summary>
        /// Null-conditional chains guard only the Wi-Fi, services and security parts of
        /// bt.Interface.Network. bt.Battery, Options, Cloud, Warnings, Counters, Printing,
        /// Printing.Advanced, Interface, Interface.Network and Interface.Bluetooth are dereferenced
        /// directly, so each must be non-null or the call throws NullReferenceException.
        /// </summary>
        public static Sato.SatoDevice MapBluetoothToSato(BluetoothDevice.BluetoothDevice bt)
        {
            if (bt == null)
            {
                return null;
            }

            // Several Sato fields share one source. The Wi-Fi IPv4 address fills
            // GeneralInfo.Ipaddress, Network.Ipaddress and NetLanIp. Cloud.Connected fills
            // CloudOK, Network.Connected and NetActive. Options.Bluetooth fills three fields, and
            // the Wi-Fi proxy fills both the LAN and WLAN proxy settings. Some values are derived:
            // Health is the text of Battery.Present, Ipv6 is true only for a non-empty IPv6
            // address, and Prefix6 is always 0. Channel, the QR offsets, the workday and the image
            // offsets fall back to 0 on a null chain. NetSosTime3 is null when any link up to Sos
            // is null.
            return new Sato.SatoDevice
            {
                deviceId = bt.deviceId,
                firmwareVersion = bt.firmwareVersion,
                SatoInfo = new Sato.SatoInfo
                {
                    GeneralInfo = new Sato.GeneralInfo
                    {
                        Ipaddress = bt.Interface?.Network?.Wifi?.Lan4IpAddress,
                        Serial = bt.SerialNumber,
                        Firmware = bt.Information?.Firmware
                    },
                    Status = new Sato.Status
                    {
                        BatteryStatus = new Sato.BatteryStatus
                        {
                            FullChgPwrOff = bt.Battery.FullChgPwrOff,
                            EcoCharge = bt.Battery.EcoCharge,
                            Health = bt.Battery.Present.ToString(),
                            BatteryLevel = bt.Battery.Level,
                            CycleCount = bt.Battery.Cycles
                        },
                        Notice = new Sato.Notice
                        {
                            RfidEnabled = bt.Options.Rfid,
                            CloudOK = bt.Cloud.Connected,
                            NfcEnabled = bt.Options.Nfc
                        },
                        Warning = new Sato.Warning
                        {
                            CleanHead = bt.Warnings.CleanHead,
                            ChangePlaten = bt.Warnings.ChangePlaten,
                            PaperNearEnd = bt.Warnings.PaperNearEnd,
                            ChangeBattery1 = bt.Warnings.ChangeBattery1,
                            ReceiveBufferNearFull = bt.Warnings.ReceiveBufferNearFull,
                            ChangeTPH = bt.Warnings.ChangeTPH,
                            IpError = bt.Warnings.IpError,
                            UnknownHead = bt.Warnings.UnknownHead,
                            HeadError = bt.Warnings.HeadError,
                            ChangeCutter = bt.Warnings.ChangeCutter,
                            CommandError = bt.Warnings.CommandError,
                            ChangeBattery2 = bt.Warnings.ChangeBattery2,
                            CalendarError = bt.Warnings.CalendarError,
                            RibbonNearEnd = bt.Warnings.RibbonNearEnd
                        },
                        Interface = new Sato.Interface
                        {
                            ActiveNetwork = new Sato.ActiveNetwork
                            {
                                WirelessLAN = new Sato.WirelessLAN
                                {
                                    Ssid = bt.Interface?.Network?.Wifi?.Ssid,
                                    Channel = bt.Interface?.Network?.Wifi?.Channel ?? 0,
                                    Mode = bt.Interface?.Network?.Wifi?.Mode
                                }
                            },
                            Bluetooth = new Sato.Bluetooth
                            {
                                Enable = bt.Interface.Bluetooth.Enable
                            }
                        }
                    },
                    Counters = new Sato.Counters
                    {
                        Life = bt.Counters.Life,
                        Head1 = bt.Counters.Head1,
                        Head2 = bt.Counters.Head2,
                        Cutter = bt.Counters.Cutter,
                        Head3 = bt.Counters.Head3
                    },
                    DeviceOptions = new Sato.DeviceOptions
                    {
                        SensorCpu = bt.Options.SensorCpu,
                        Rs232 = bt.Options.Rs232,
                        Parallel = bt.Options.Parallel,
                        Battery = bt.Options.Battery,
                        Rfid = bt.Options.Rfid,
                        Substrate = bt.Options.Substrate,
                        Rtc = bt.Options.Rtc,
                        IOS = bt.Options.IOS,
                        Lan = bt.Options.Lan,
                        Nfc = bt.Options.Nfc,
                        Cutter = bt.Options.Cutter,
                        Oled = bt.Options.Oled,
                        Ext = bt.Options.Ext,
                        Linerless = bt.Options.Linerless,
                        Bluetooth = bt.Options.Bluetooth,
                        Dispenser = bt.Options.Dispenser,
                        Wlan = bt.Options.Wlan
                    },
                    Network = new Sato.Network
                    {
                        Gateway6 = bt.Interface?.Network?.Wifi?.Lan6Gateway,
                        Ipv6 = !string.IsNullOrEmpty(bt.Interface?.Network?.Wifi?.Lan6IpAddress),
                        Dns = bt.Interface?.Network?.Wifi?.Lan4Dns,
                        Netmask = bt.Interface?.Network?.Wifi?.Lan4Netmask,
                        Ipaddress6 = bt.Interface?.Network?.Wifi?.Lan6IpAddress,
                        Dns6 = bt.Interface?.Network?.Wifi?.Lan6Dns,
                        Gateway = bt.Interface?.Network?.Wifi?.Lan4Gateway,
                        Prefix6 = 0,
                        Ipaddress = bt.Interface?.Network?.Wifi?.Lan4IpAddress,
                        Connected = bt.Cloud.Connected,
                    },
                },
                SatoSetting = new Sato.SatoSettings()
                {
                    SettingsDetails = new Sato.SettingsDetails()
                    {
                        LabelNearEnd = bt.Printing.Advanced.LabelNearEnd,
                        NetLanGateway = bt.Interface?.Network?.Wifi?.Lan4Gateway,
                        NetActive = bt.Cloud.Connected,
                        NetLanIp = bt.Interface?.Network?.Wifi?.Lan4IpAddress,
                        HeadCheck = bt.Printing.Advanced?.HeadCheck,
                        RibbonEnable = bt.Printing.RibbonEnable,
                        NetLanNetmask = bt.Interface?.Network?.Wifi?.Lan4Netmask,
                        NetLan6Dns = bt.Interface?.Network?.Wifi?.Lan6Dns,
                        NetLanDns = bt.Interface?.Network?.Wifi?.Lan4Dns,
                        NetLan6Ip = bt.Interface?.Network?.Wifi?.Lan6IpAddress,
                        RibbonNearEnd = bt.Printing.RibbonNearEnd,
                        DarknessLvl = bt.Printing.DarknessLvl,
                        NetPingEnable = bt.Interface.Network.NetPingEnabled,
                        DarknessRange = bt.Printing.DarknessRange,
                        NetLanProxyServer = bt.Interface?.Network?.Wifi?.ProxyServer,
                        NetSosQrVertical = bt.Interface?.Network?.Services?.Sos?.QrVertical ?? 0,
                        NetSosTime3 = bt.Interface?.Network?.Services?.Sos?.PeriodicTime3.ToString(),
                        Darkness = bt.Printing.Darkness,
                        Speed = bt.Printing.Speed,
                        NetSosQrHorizontal = bt.Interface?.Network?.Services?.Sos?.QrHorizontal ?? 0,
                        NetFirewallEnable = bt.Interface.Network.NetFirewallEnabled,
                        SensorType = bt.Printing.SensorType,
                        NetSecAllowIcmpType = bt.Interface?.Network?.Security?.AllowAddIcmpType,
                        NetSosWday = bt.Interface?.Network?.Services?.Sos?.PeriodicWorkday ?? 0,
                        NetDataportEnable = bt.Interface.Network.NetDataportEnabled,
                        BackfeedMode = bt.Printing.BackfeedMode,
                        PrintMode = bt.Printing.PrintingMode,
                        NetLan6Gateway = bt.Interface?.Network?.Wifi?.Lan6Gateway,
                        NetLanProxyEnabled = bt.Interface.Network.Wifi?.ProxyEnabled ?? false,
                        NetMailcEnable = bt.Interface.Network.NetMailCEnabled,
                        BluetoothSetting = bt.Options.Bluetooth,
                        ImageOffsetVertical = bt.Printing.Image?.VerticalMm ?? 0,
                        NetWlanEapAnon = bt.Interface?.Network?.Wifi?.EapMode,
                        NetWlanWpaType = bt.Interface?.Network?.Wifi?.Security,
                        NetWlanEapFastinner = bt.Interface?.Network?.Wifi?.EapInnerMethod,
                        SatoBluetoothEnable = bt.Options.Bluetooth,
                        NetWlanProxyServer = bt.Interface?.Network?.Wifi?.ProxyServer,
                        NetWlanProxyEnabled = bt.Interface.Network.Wifi?.ProxyEnabled ?? false,
                        ImageOffsetHorizontal = bt.Printing.Image?.HorizontalMm ?? 0,
                        NetWlanProxyNoProxy = bt.Interface?.Network?.Wifi?.ProxyExclude
                    }
                }
            };
        }

        /// <summary>
        /// Only GeneralInfo, Counters, Network and the WirelessLAN chain up to ActiveNetwork
        /// tolerate nulls, and WirelessLAN itself must be set whenever ActiveNetwork is.
        /// SatoInfo.Status with its Warning, BatteryStatus and Interface.Bluetooth,
        /// SatoInfo.DeviceOptions and SatoSetting.SettingsDetails are read directly and must be
        /// present.
        /// </summary>
        public static BluetoothDevice.BluetoothDevice MapSatoToBluetooth(Sato.SatoDevice sato)
        {
            if (sato == null)
            {
                return null;
            }

            // deviceId fills both deviceId and GuidId. PrinterModel, Name and
            // LastConfigurationDateTime take PrinterStatus, Manufacturer and FirmwareDate. Life,
            // Head1 and the battery level are cast to int, missing counters become 0, and a
            // missing network makes Cloud.Connected false. IPv4 and IPv6 settings go into both
            // Wifi and Lan, but Wifi takes the WLAN proxy fields and Lan the LAN ones.
            // MapBluetoothToSato sets none of the NTP, LPD, FTP or TCP/UDP allow fields,
            // NetLan6Prefix or NetLanProxyNoProxy. After a round trip these hold whatever a new
            // SettingsDetails starts with.
            return new BluetoothDevice.BluetoothDevice
            {
                deviceId = sato.deviceId,
                PrinterModel = sato.SatoInfo?.GeneralInfo?.PrinterStatus,
                GuidId = sato.deviceId,
                Model = sato.SatoInfo?.GeneralInfo?.Model,
                Name = sato.SatoInfo?.GeneralInfo?.Manufacturer,
                SerialNumber = sato.SatoInfo?.GeneralInfo?.Serial,
                LastConfigurationDateTime = sato.SatoInfo?.GeneralInfo?.FirmwareDate,
                Cloud = new BluetoothDevice.Cloud
                {
                    Connected = sato.SatoInfo?.Network?.Connected ?? false
                },
                Counters = new BluetoothDevice.Counters
                {
                    Life = (int)(sato.SatoInfo?.Counters?.Life ?? 0),
                    Head1 = (int)(sato.SatoInfo?.Counters?.Head1 ?? 0),
                    Head2 = sato.SatoInfo?.Counters?.Head2 ?? 0,
                    Head3 = sato.SatoInfo?.Counters?.Head3 ?? 0,
                    Cutter = sato.SatoInfo?.Counters?.Cutter ?? 0
                },
                Warnings = new BluetoothDevice.Warnings
                {
                    CleanHead = sato.SatoInfo.Status.Warning.CleanHead,
                    ChangePlaten = sato.SatoInfo.Status.Warning.ChangePlaten,
                    PaperNearEnd = sato.SatoInfo.Status.Warning.PaperNearEnd,
                    ChangeBattery1 = sato.SatoInfo.Status.Warning.ChangeBattery1,
                    ChangeBattery2 = sato.SatoInfo.Status.Warning.ChangeBattery2,
                    ReceiveBufferNearFull = sato.SatoInfo.Status.Warning.ReceiveBufferNearFull,
                    ChangeTPH = sato.SatoInfo.Status.Warning.ChangeTPH,
                    IpError = sato.SatoInfo.Status.Warning.IpError,
                    UnknownHead = sato.SatoInfo.Status.Warning.UnknownHead,
                    HeadError = sato.SatoInfo.Status.Warning.HeadError,
                    ChangeCutter = sato.SatoInfo.Status.Warning.ChangeCutter,
                    CommandError = sato.SatoInfo.Status.Warning.CommandError,
                    CalendarError = sato.SatoInfo.Status.Warning.CalendarError,
                    RibbonNearEnd = sato.SatoInfo.Status.Warning.RibbonNearEnd
                },
                Options = new BluetoothDevice.Options
                {
                    SensorCpu = sato.SatoInfo.DeviceOptions.SensorCpu,
                    Rs232 = sato.SatoInfo.DeviceOptions.Rs232,
                    Parallel = sato.SatoInfo.DeviceOptions.Parallel,
                    Battery = sato.SatoInfo.DeviceOptions.Battery,
                    Rfid = sato.SatoInfo.DeviceOptions.Rfid,
                    Substrate = sato.SatoInfo.DeviceOptions.Substrate,
                    Rtc = sato.SatoInfo.DeviceOptions.Rtc,
                    IOS = sato.SatoInfo.DeviceOptions.IOS,
                    Lan = sato.SatoInfo.DeviceOptions.Lan,
                    Nfc = sato.SatoInfo.DeviceOptions.Nfc,
                    Cutter = sato.SatoInfo.DeviceOptions.Cutter,
                    Oled = sato.SatoInfo.DeviceOptions.Oled,
                    Ext = sato.SatoInfo.DeviceOptions.Ext,
                    Linerless = sato.SatoInfo.DeviceOptions.Linerless,
                    Bluetooth = sato.SatoInfo.DeviceOptions.Bluetooth,
                    Dispenser = sato.SatoInfo.DeviceOptions.Dispenser,
                    Wlan = sato.SatoInfo.DeviceOptions.Wlan
                },
                Battery = new BluetoothDevice.Battery
                {
                    Level = (int)sato.SatoInfo.Status.BatteryStatus.BatteryLevel,
                    Cycles = sato.SatoInfo.Status.BatteryStatus.CycleCount,
                    FullChgPwrOff = sato.SatoInfo.Status.BatteryStatus.FullChgPwrOff,
                    EcoCharge = sato.SatoInfo.Status.BatteryStatus.EcoCharge
                },
                Printing = new BluetoothDevice.Printing
                {
                    BackfeedMode = sato.SatoSetting.SettingsDetails.BackfeedMode,
                    RibbonNearEnd = sato.SatoSetting.SettingsDetails.RibbonNearEnd,
                    SensorType = sato.SatoSetting.SettingsDetails.SensorType,
                    RibbonEnable = sato.SatoSetting.SettingsDetails.RibbonEnable,
                    PrintingMode = sato.SatoSetting.SettingsDetails.PrintMode,
                    Speed = sato.SatoSetting.SettingsDetails.Speed,
                    DarknessLvl = sato.SatoSetting.SettingsDetails.DarknessLvl,
                    DarknessRange = sato.SatoSetting.SettingsDetails.DarknessRange,
                    Darkness = sato.SatoSetting.SettingsDetails.Darkness,
                    Advanced = new BluetoothDevice.AdvancedPrinting
                    {
                        LabelNearEnd = sato.SatoSetting.SettingsDetails.LabelNearEnd,
                        HeadCheck = sato.SatoSetting.SettingsDetails.HeadCheck
                    },
                    Image = new BluetoothDevice.PrintingImage
                    {
                        VerticalMm = sato.SatoSetting.SettingsDetails.ImageOffsetVertical,
                        HorizontalMm = sato.SatoSetting.SettingsDetails.ImageOffsetHorizontal
                    }
                },
                Interface = new BluetoothDevice.Interface
                {
                    Network = new BluetoothDevice.Network
                    {
                        NetFirewallEnabled = sato.SatoSetting.SettingsDetails.NetFirewallEnable,
                        NetDataportEnabled = sato.SatoSetting.SettingsDetails.NetDataportEnable,
                        NetMailCEnabled = sato.SatoSetting.SettingsDetails.NetMailcEnable,
                        NetPingEnabled = sato.SatoSetting.SettingsDetails.NetPingEnable,
                        Services = new BluetoothDevice.Services
                        {
                            NtpEnabled = sato.SatoSetting.SettingsDetails.NetNtpEnable,
                            NtpError = sato.SatoSetting.SettingsDetails.NetNtpError,
                            NtpTimeServerIp = sato.SatoSetting.SettingsDetails.NetNtpServer,
                            LpdEnabled = sato.SatoSetting.SettingsDetails.NetLpdEnable,
                            FtpTimeout = sato.SatoSetting.SettingsDetails.NetFtpTimeout
                        },
                        Security = new BluetoothDevice.Security
                        {
                            AllowAddTcpSource = sato.SatoSetting.SettingsDetails.NetSecAllowTcpSrc,
                            AllowAddTcpDestination = sato.SatoSetting.SettingsDetails.NetSecAllowTcpDst,
                            AllowAddUdpSource = sato.SatoSetting.SettingsDetails.NetSecAllowAddUdpSrc,
                            AllowUdpDestination = sato.SatoSetting.SettingsDetails.NetSecAllowUdpDst,
                            AllowAddIcmpType = sato.SatoSetting.SettingsDetails.NetSecAllowIcmpType,
                        },
                        Wifi = new BluetoothDevice.Wifi
                        {
                            Ssid = sato.SatoInfo?.Status?.Interface?.ActiveNetwork?.WirelessLAN.Ssid,
                            Mode = sato.SatoInfo?.Status?.Interface?.ActiveNetwork?.WirelessLAN.Mode,
                            Security = sato.SatoSetting.SettingsDetails.NetWlanWpaType,
                            EapMode = sato.SatoSetting.SettingsDetails.NetWlanEapAnon,
                            EapInnerMethod = sato.SatoSetting.SettingsDetails.NetWlanEapFastinner,
                            Lan4IpAddress = sato.SatoSetting.SettingsDetails.NetLanIp,
                            Lan4Netmask = sato.SatoSetting.SettingsDetails.NetLanNetmask,
                            Lan4Gateway = sato.SatoSetting.SettingsDetails.NetLanGateway,
                            Lan4Dns = sato.SatoSetting.SettingsDetails.NetLanDns,
                            Lan6IpAddress = sato.SatoSetting.SettingsDetails.NetLan6Ip,
                            Lan6Prefix = sato.SatoSetting.SettingsDetails.NetLan6Prefix.ToString() ,
                            Lan6Gateway = sato.SatoSetting.SettingsDetails.NetLan6Gateway,
                            Lan6Dns = sato.SatoSetting.SettingsDetails.NetLan6Dns,
                            ProxyServer = sato.SatoSetting.SettingsDetails.NetWlanProxyServer,
                            ProxyExclude = sato.SatoSetting.SettingsDetails.NetWlanProxyNoProxy
                        }
                    },
                    Lan = new BluetoothDevice.Lan
                    {
                        Lan4IpAddress = sato.SatoSetting.SettingsDetails.NetLanIp,
                        Lan4Netmask = sato.SatoSetting.SettingsDetails.NetLanNetmask,
                        Lan4Gateway = sato.SatoSetting.SettingsDetails.NetLanGateway,
                        Lan4Dns = sato.SatoSetting.SettingsDetails.NetLanDns,
                        Lan6IpAddress = sato.SatoSetting.SettingsDetails.NetLan6Ip,
                        Lan6Prefix = sato.SatoSetting.SettingsDetails.NetLan6Prefix.ToString(),
                        Lan6Gateway = sato.SatoSetting.SettingsDetails.NetLan6Gateway,
                        Lan6Dns = sato.SatoSetting.SettingsDetails.NetLan6Dns,
                        ProxyServer = sato.SatoSetting.SettingsDetails.NetLanProxyServer,
                        ProxyExclude = sato.SatoSetting.SettingsDetails.NetLanProxyNoProxy
                    },
                    Bluetooth = new BluetoothDevice.Bluetooth
                    {
                        Enable = sato.SatoInfo.Status.Interface.Bluetooth.Enable
                    }
                }
            };
        }


        /// <summary>
        /// Merges source into target in place and returns nothing. It uses the properties of the
        /// static type T, not of the runtime types, so members declared only on a derived class are
        /// ignored. Each property's value is adopted, recursed into or overwritten, as the branches
        /// below decide.
        /// </summary>
        public static void UpdateProperties<T>(T target, T source)
        {
            // If either argument is null, nothing changes.
            if (target == null || source == null) return;

            // Only properties that can be both read and written are walked, because every value is
            // read from both objects and may be written back.
            var propertiesToUpdate =
                typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);

            foreach (var prop in propertiesToUpdate)
            {
                var sourceValue = prop.GetValue(source);
                var targetValue = prop.GetValue(target);

                // This branch handles a nested object present on the source. Simple types and null
                // source values fall to the last branch instead. So a null nested object in source
                // replaces a non-null one in target with null, unless the property name contains
                // Model.
                if (sourceValue != null && IsSimpleType(prop.PropertyType) == false)
                {
                    if (targetValue == null)
                    {
                        // The target takes the source's nested value itself. For a reference type
                        // both objects then share that instance, so later changes made through one
                        // show through the other.
                        prop.SetValue(target, sourceValue);
                    }
                    // Collections are left alone: their indexer cannot be read without an index.
                    else if (sourceValue is not System.Collections.IEnumerable)
                    {
                        // Recurses with the property's declared type as the new T, so an existing
                        // nested object on the target is merged field by field instead of being
                        // replaced.
                        typeof(SimulatorMappingHelper).GetMethod(nameof(UpdateProperties))!
                            .MakeGenericMethod(prop.PropertyType)
                            .Invoke(null, new[] { targetValue, sourceValue });
                    }
                }
                else if(Equals(sourceValue, targetValue) == false && !prop.Name.Contains("Model"))
                {
                    // Copies only when the values differ by object.Equals, where two nulls count
                    // as equal. The property name must also not contain Model; the check is
                    // case-sensitive, so Model and PrinterModel keep the target's value. Example:
                    // source 4 and target 6 set the target to 4, and a null source with a non-null
                    // target sets the target to null.
                    prop.SetValue(target, sourceValue);
                }
            }
        }
        /// <summary>
        /// Types treated as single values to compare and copy, not to walk into: primitives, enums,
        /// their nullable forms and the listed framework value types.
        /// </summary>
        private static bool IsSimpleType(Type type)
        {
            // Unwraps Nullable<T>, so int? and a nullable enum are judged as int and as the enum.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Enums pass the last test because Type.GetTypeCode reports their underlying integral
            // code. String, decimal and DateTime pass it too, so the explicit list matters only
            // for DateTimeOffset, TimeSpan and Guid, whose type code is Object.
            return type.IsPrimitive
                   || new[]
                   {
                       typeof(string),
                       typeof(decimal),
                       typeof(DateTime),
                       typeof(DateTimeOffset),
                       typeof(TimeSpan),
                       typeof(Guid)
                   }.Contains(type)
                   || Type.GetTypeCode(type) != TypeCode.Object;
        }


    }
}
