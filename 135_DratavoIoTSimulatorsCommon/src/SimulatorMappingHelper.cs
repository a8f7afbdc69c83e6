/*
 * Converts device data in both directions between the Bluetooth device model and the Telrivia
 * device model, and merges one object into another of the same type by reflection. Each map method
 * builds a new object graph from its input. Along the way it copies some source values into
 * several target fields and converts types, such as counters to int and values to their text form.
 * Many nested parts of the input are read without null checks, so a partly filled input throws
 * NullReferenceException instead of mapping. UpdateProperties walks public read-write properties
 * recursively and uses IsSimpleType to choose between overwriting a value and descending into it.
 */
using System;
using System.Linq;
using System.Reflection;
using BD = Dratavo.IoT.Simulators.Common.BluetoothDevice;
using S = Dratavo.IoT.Simulators.Common.Telrivia;

namespace Dratavo.IoT.Simulators.Common
{
    /// <summary>
    /// Holds no state; every member is static and works only on its arguments.
    /// </summary>
    public static class SimulatorMappingHelper
    {
        /// <summary>
        /// Requires bt.Battery, Options, Cloud, Warnings, Counters, Printing, Printing.Advanced,
        /// Interface, Interface.Network, Interface.Network.Wifi and Interface.Bluetooth to be
        /// non-null, because at least one read of each uses a plain dot. A chain such as
        /// bt.Interface?.Network?.Wifi.Lan4IpAddress guards only the links before the plain dot.
        /// Several outputs share one source: Cloud.Connected fills CloudOK and Network.Connected,
        /// and Lan4IpAddress fills both GeneralInfo.Ipaddress and Network.Ipaddress.
        /// </summary>
        public static S.TelriviaDevice MapBluetoothToTelrivia(BD.BluetoothDevice bt)
        {
            // A null device maps to null rather than to an empty Telrivia object.
            if (bt == null)
                return null;

            // Only the fields listed here are set. Every other Telrivia property keeps its model
            // default, for example CurrentInterface "LAN" and Health strings "Unknown" where not
            // overwritten.
            var telrivia = new S.TelriviaDevice
            {
                deviceId = bt.deviceId,
                firmwareVersion = bt.firmwareVersion,

                TelriviaInfo = new S.TelriviaInfo
                {
                    GeneralInfo = new S.GeneralInfo
                    {
                        Ipaddress = bt.Interface?.Network?.Wifi.Lan4IpAddress,

                        Serial = bt.SerialNumber,
                        Firmware = bt.Information?.Firmware
                    },

                    Status = new S.Status
                    {
                        BatteryStatus = new S.BatteryStatus
                        {
                            FullChgPwrOff = bt.Battery.FullChgPwrOff,
                            EcoCharge = bt.Battery.EcoCharge,
                            Health = bt.Battery.Present.ToString(),
                            BatteryLevel = bt.Battery.Level,
                            CycleCount = bt.Battery.Cycles
                        },
                        Notice = new S.Notice
                        {
                            RfidEnabled = bt.Options.Rfid,
                            CloudOK = bt.Cloud.Connected,
                            NfcEnabled = bt.Options.Nfc
                        },
                        Warning = new S.Warning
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
                        Interface = new S.Interface
                        {
                            ActiveNetwork = new S.ActiveNetwork
                            {
                                WirelessLAN = new S.WirelessLAN
                                {
                                    Ssid = bt.Interface?.Network?.Wifi?.Ssid,
                                    Channel = bt.Interface?.Network?.Wifi?.Channel ?? 0,
                                    Mode = bt.Interface?.Network?.Wifi?.Mode,
                                }
                            },

                            Bluetooth = new S.Bluetooth
                            {
                                Enable = bt.Interface.Bluetooth.Enable
                            },
                        }
                    },

                    Counters = new S.Counters
                    {
                        Life = bt.Counters.Life,
                        Head1 = bt.Counters.Head1,
                        Head2 = bt.Counters.Head2,
                        Cutter = bt.Counters.Cutter,
                        Head3 = bt.Counters.Head3
                    },
                    DeviceOptions = new S.DeviceOptions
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
                        Wlan = bt.Options.Wlan,
                    },

                    Network = new S.Network
                    {
                        Gateway6 = bt.Interface?.Network.Wifi.Lan6Gateway,
                        Ipv6 = !string.IsNullOrEmpty(bt.Interface?.Network?.Wifi?.Lan6IpAddress),
                        Dns = bt.Interface?.Network?.Wifi?.Lan4Dns,
                        Netmask = bt.Interface?.Network?.Wifi?.Lan4Netmask,
                        Ipaddress6 = bt.Interface?.Network?.Wifi?.Lan6IpAddress,
                        Dns6 = bt.Interface?.Network?.Wifi?.Lan6Dns,
                        Gateway = bt.Interface?.Network?.Wifi?.Lan4Gateway,
                        Prefix6 = 0,
                        Ipaddress = bt.Interface?.Network?.Wifi?.Lan4IpAddress,
                        Connected = bt.Cloud.Connected,
                    }
                }
            };

            // Assigned after the main initializer, replacing any TelriviaSetting the new device
            // already held. When any link from Interface to Sos is null, the three Sos numbers
            // fall back to 0 and NetSosTime3 to null. The image offsets become 0 when
            // Printing.Image is null. The LAN and WLAN proxy-server and proxy-enabled settings
            // both take the Wi-Fi values. NetActive repeats Cloud.Connected, and BluetoothSetting
            // and TelriviaBluetoothEnable both repeat Options.Bluetooth.
            telrivia.TelriviaSetting = new S.TelriviaSettings
            {
                SettingsDetails = new S.SettingsDetails
                {
                    LabelNearEnd = bt.Printing.Advanced.LabelNearEnd,
                    NetLanGateway = bt.Interface?.Network?.Wifi.Lan4Gateway,
                    NetActive = bt.Cloud.Connected,
                    NetLanIp = bt.Interface?.Network?.Wifi?.Lan4IpAddress,
                    HeadCheck = bt.Printing.Advanced?.HeadCheck,
                    RibbonEnable = bt.Printing.RibbonEnable,
                    NetLanNetmask = bt.Interface?.Network?.Wifi.Lan4Netmask,
                    NetLan6Dns = bt.Interface?.Network?.Wifi.Lan6Dns,
                    NetLanDns = bt.Interface?.Network?.Wifi.Lan4Dns,
                    NetLan6Ip = bt.Interface?.Network?.Wifi.Lan6IpAddress,
                    RibbonNearEnd = bt.Printing.RibbonNearEnd,
                    DarknessLvl = bt.Printing.DarknessLvl,
                    NetPingEnable = bt.Interface.Network.NetPingEnabled,
                    DarknessRange = bt.Printing.DarknessRange,
                    NetLanProxyServer = bt.Interface?.Network?.Wifi.ProxyServer,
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
                    NetLan6Gateway = bt.Interface?.Network?.Wifi.Lan6Gateway,
                    NetLanProxyEnabled = bt.Interface.Network.Wifi.ProxyEnabled,
                    NetMailcEnable = bt.Interface.Network.NetMailCEnabled,
                    BluetoothSetting = bt.Options.Bluetooth,
                    ImageOffsetVertical = bt.Printing.Image?.VerticalMm ?? 0,
                    NetWlanEapAnon = bt.Interface?.Network?.Wifi?.EapMode,
                    NetWlanWpaType = bt.Interface?.Network?.Wifi?.Security,
                    NetWlanEapFastinner = bt.Interface?.Network?.Wifi?.EapInnerMethod,
                    TelriviaBluetoothEnable = bt.Options.Bluetooth,
                    NetWlanProxyServer = bt.Interface?.Network?.Wifi?.ProxyServer,
                    NetWlanProxyEnabled = bt.Interface.Network.Wifi.ProxyEnabled,
                    ImageOffsetHorizontal = bt.Printing.Image?.HorizontalMm ?? 0,
                    NetWlanProxyNoProxy = bt.Interface?.Network?.Wifi.ProxyExclude
                }
            };

            // In the result, Ipv6 is true only when Lan6IpAddress is non-empty, so null or ""
            // gives false. Prefix6 is always 0. Channel is 0 when any link of
            // bt.Interface?.Network?.Wifi is null. Health is the text form of Battery.Present.
            return telrivia;
        }

        /// <summary>
        /// Returns null for a null input. TelriviaInfo, its Status, Warning, DeviceOptions,
        /// BatteryStatus and Interface.Bluetooth, plus TelriviaSetting.SettingsDetails, are read
        /// without null checks and must be present. deviceId fills both deviceId and GuidId.
        /// </summary>
        public static BD.BluetoothDevice MapTelriviaToBluetooth(S.TelriviaDevice telrivia)
        {
            if (telrivia == null)
                return null;

            // Fields read through ?. fall back when a link is missing: the model, name, serial and
            // date strings become null, Cloud.Connected becomes false and each counter becomes 0.
            // Counters and battery level are cast from double to int, which drops the fraction. So
            // a Life of 8014.45833333 becomes 8014, and a BatteryLevel of 87.9 becomes 87. Some
            // pairs cross names: PrinterModel takes GeneralInfo.PrinterStatus, Name takes
            // Manufacturer, and LastConfigurationDateTime takes FirmwareDate.
            var bt = new BD.BluetoothDevice
            {
                deviceId = telrivia.deviceId,
                GuidId = telrivia.deviceId,
                PrinterModel = telrivia.TelriviaInfo?.GeneralInfo?.PrinterStatus,
                Model = telrivia.TelriviaInfo?.GeneralInfo?.Model,
                Name = telrivia.TelriviaInfo?.GeneralInfo?.Manufacturer,
                SerialNumber = telrivia.TelriviaInfo?.GeneralInfo?.Serial,
                LastConfigurationDateTime = telrivia.TelriviaInfo?.GeneralInfo?.FirmwareDate,

                Cloud = new BD.Cloud
                {
                    Connected = telrivia.TelriviaInfo?.Network?.Connected ?? false
                },

                Counters = new BD.Counters
                {
                    Life = (int)(telrivia.TelriviaInfo?.Counters?.Life ?? 0),
                    Head1 = (int)(telrivia.TelriviaInfo?.Counters?.Head1 ?? 0),
                    Head2 = (int)(telrivia.TelriviaInfo?.Counters?.Head2 ?? 0),
                    Head3 = (int)(telrivia.TelriviaInfo?.Counters?.Head3 ?? 0),
                    Cutter = (int)(telrivia.TelriviaInfo?.Counters?.Cutter ?? 0)
                },

                Warnings = new BD.Warnings
                {
                    CleanHead = telrivia.TelriviaInfo.Status.Warning.CleanHead,
                    ChangePlaten = telrivia.TelriviaInfo.Status.Warning.ChangePlaten,
                    PaperNearEnd = telrivia.TelriviaInfo.Status.Warning.PaperNearEnd,
                    ChangeBattery1 = telrivia.TelriviaInfo.Status.Warning.ChangeBattery1,
                    ChangeBattery2 = telrivia.TelriviaInfo.Status.Warning.ChangeBattery2,
                    ReceiveBufferNearFull = telrivia.TelriviaInfo.Status.Warning.ReceiveBufferNearFull,
                    ChangeTPH = telrivia.TelriviaInfo.Status.Warning.ChangeTPH,
                    IpError = telrivia.TelriviaInfo.Status.Warning.IpError,
                    UnknownHead = telrivia.TelriviaInfo.Status.Warning.UnknownHead,
                    HeadError = telrivia.TelriviaInfo.Status.Warning.HeadError,
                    ChangeCutter = telrivia.TelriviaInfo.Status.Warning.ChangeCutter,
                    CommandError = telrivia.TelriviaInfo.Status.Warning.CommandError,
                    CalendarError = telrivia.TelriviaInfo.Status.Warning.CalendarError,
                    RibbonNearEnd = telrivia.TelriviaInfo.Status.Warning.RibbonNearEnd,
                },

                Options = new BD.Options
                {
                    SensorCpu = telrivia.TelriviaInfo.DeviceOptions.SensorCpu,
                    Rs232 = telrivia.TelriviaInfo.DeviceOptions.Rs232,
                    Parallel = telrivia.TelriviaInfo.DeviceOptions.Parallel,
                    Battery = telrivia.TelriviaInfo.DeviceOptions.Battery,
                    Rfid = telrivia.TelriviaInfo.DeviceOptions.Rfid,
                    Substrate = telrivia.TelriviaInfo.DeviceOptions.Substrate,
                    Rtc = telrivia.TelriviaInfo.DeviceOptions.Rtc,
                    IOS = telrivia.TelriviaInfo.DeviceOptions.IOS,
                    Lan = telrivia.TelriviaInfo.DeviceOptions.Lan,
                    Nfc = telrivia.TelriviaInfo.DeviceOptions.Nfc,
                    Cutter = telrivia.TelriviaInfo.DeviceOptions.Cutter,
                    Oled = telrivia.TelriviaInfo.DeviceOptions.Oled,
                    Ext = telrivia.TelriviaInfo.DeviceOptions.Ext,
                    Linerless = telrivia.TelriviaInfo.DeviceOptions.Linerless,
                    Bluetooth = telrivia.TelriviaInfo.DeviceOptions.Bluetooth,
                    Dispenser = telrivia.TelriviaInfo.DeviceOptions.Dispenser,
                    Wlan = telrivia.TelriviaInfo.DeviceOptions.Wlan,
                },

                Battery = new BD.Battery
                {
                    Level = (int)telrivia.TelriviaInfo.Status.BatteryStatus.BatteryLevel,
                    Cycles = telrivia.TelriviaInfo.Status.BatteryStatus.CycleCount,
                    FullChgPwrOff = telrivia.TelriviaInfo.Status.BatteryStatus.FullChgPwrOff,
                    EcoCharge = telrivia.TelriviaInfo.Status.BatteryStatus.EcoCharge
                },

                Printing = new BD.Printing
                {
                    BackfeedMode = telrivia.TelriviaSetting.SettingsDetails.BackfeedMode,
                    RibbonNearEnd = telrivia.TelriviaSetting.SettingsDetails.RibbonNearEnd,
                    SensorType = telrivia.TelriviaSetting.SettingsDetails.SensorType,
                    RibbonEnable = telrivia.TelriviaSetting.SettingsDetails.RibbonEnable,
                    PrintingMode = telrivia.TelriviaSetting.SettingsDetails.PrintMode,
                    Speed = telrivia.TelriviaSetting.SettingsDetails.Speed,
                    DarknessLvl = telrivia.TelriviaSetting.SettingsDetails.DarknessLvl,
                    DarknessRange = telrivia.TelriviaSetting.SettingsDetails.DarknessRange,
                    Darkness = telrivia.TelriviaSetting.SettingsDetails.Darkness,

                    Advanced = new BD.AdvancedPrinting
                    {
                        LabelNearEnd = telrivia.TelriviaSetting.SettingsDetails.LabelNearEnd,
                        HeadCheck = telrivia.TelriviaSetting.SettingsDetails.HeadCheck,
                    },

                    Image = new BD.PrintingImage
                    {
                        VerticalMm = telrivia.TelriviaSetting.SettingsDetails.ImageOffsetVertical,
                        HorizontalMm = telrivia.TelriviaSetting.SettingsDetails.ImageOffsetHorizontal
                    }
                },


                Interface = new BD.Interface
                {
                    Network = new BD.Network
                    {
                        NetFirewallEnabled = telrivia.TelriviaSetting.SettingsDetails.NetFirewallEnable,
                        NetDataportEnabled = telrivia.TelriviaSetting.SettingsDetails.NetDataportEnable,
                        NetMailCEnabled = telrivia.TelriviaSetting.SettingsDetails.NetMailcEnable,
                        NetPingEnabled = telrivia.TelriviaSetting.SettingsDetails.NetPingEnable,

                        Services = new BD.Services
                        {
                            NtpEnabled = telrivia.TelriviaSetting.SettingsDetails.NetNtpEnable,
                            NtpError = telrivia.TelriviaSetting.SettingsDetails.NetNtpError,
                            NtpTimeServerIp = telrivia.TelriviaSetting.SettingsDetails.NetNtpServer,
                            LpdEnabled = telrivia.TelriviaSetting.SettingsDetails.NetLpdEnable,
                            FtpTimeout = telrivia.TelriviaSetting.SettingsDetails.NetFtpTimeout,
                        },

                        Security = new BD.Security
                        {
                            AllowAddTcpSource = telrivia.TelriviaSetting.SettingsDetails.NetSecAllowTcpSrc,
                            AllowAddTcpDestination = telrivia.TelriviaSetting.SettingsDetails.NetSecAllowTcpDst,
                            AllowAddUdpSource = telrivia.TelriviaSetting.SettingsDetails.NetSecAllowAddUdpSrc,
                            AllowUdpDestination = telrivia.TelriviaSetting.SettingsDetails.NetSecAllowUdpDst,
                            AllowAddIcmpType = telrivia.TelriviaSetting.SettingsDetails.NetSecAllowIcmpType
                        },

                        Wifi = new BD.Wifi
                        {
                            Ssid = telrivia.TelriviaInfo?.Status?.Interface?.ActiveNetwork?.WirelessLAN.Ssid,
                            Mode = telrivia.TelriviaInfo?.Status?.Interface?.ActiveNetwork?.WirelessLAN.Mode,

                            Security = telrivia.TelriviaSetting.SettingsDetails.NetWlanWpaType,
                            EapMode = telrivia.TelriviaSetting.SettingsDetails.NetWlanEapAnon,
                            EapInnerMethod = telrivia.TelriviaSetting.SettingsDetails.NetWlanEapFastinner,

                            Lan4IpAddress = telrivia.TelriviaSetting.SettingsDetails.NetLanIp,
                            Lan4Netmask = telrivia.TelriviaSetting.SettingsDetails.NetLanNetmask,
                            Lan4Gateway = telrivia.TelriviaSetting.SettingsDetails.NetLanGateway,
                            Lan4Dns = telrivia.TelriviaSetting.SettingsDetails.NetLanDns,

                            Lan6IpAddress = telrivia.TelriviaSetting.SettingsDetails.NetLan6Ip,
                            Lan6Prefix = telrivia.TelriviaSetting.SettingsDetails.NetLan6Prefix.ToString(),
                            Lan6Gateway = telrivia.TelriviaSetting.SettingsDetails.NetLan6Gateway,
                            Lan6Dns = telrivia.TelriviaSetting.SettingsDetails.NetLan6Dns,

                            ProxyServer = telrivia.TelriviaSetting.SettingsDetails.NetWlanProxyServer,
                            ProxyExclude = telrivia.TelriviaSetting.SettingsDetails.NetWlanProxyNoProxy
                        }
                    },
                    Lan = new BD.Lan
                    {
                        Lan4IpAddress = telrivia.TelriviaSetting.SettingsDetails.NetLanIp,
                        Lan4Netmask = telrivia.TelriviaSetting.SettingsDetails.NetLanNetmask,
                        Lan4Gateway = telrivia.TelriviaSetting.SettingsDetails.NetLanGateway,
                        Lan4Dns = telrivia.TelriviaSetting.SettingsDetails.NetLanDns,

                        Lan6IpAddress = telrivia.TelriviaSetting.SettingsDetails.NetLan6Ip,
                        Lan6Prefix = telrivia.TelriviaSetting.SettingsDetails.NetLan6Prefix.ToString(),
                        Lan6Gateway = telrivia.TelriviaSetting.SettingsDetails.NetLan6Gateway,
                        Lan6Dns = telrivia.TelriviaSetting.SettingsDetails.NetLan6Dns,

                        ProxyServer = telrivia.TelriviaSetting.SettingsDetails.NetLanProxyServer,
                        ProxyExclude = telrivia.TelriviaSetting.SettingsDetails.NetLanProxyNoProxy
                    },
                    Bluetooth = new BD.Bluetooth
                    {
                        Enable = telrivia.TelriviaInfo.Status.Interface.Bluetooth.Enable
                    }
                }
            };

            // The Lan4 and Lan6 values go into both Interface.Network.Wifi and Interface.Lan, but
            // the proxy values differ: Wifi takes the NetWlanProxy pair and Lan takes the
            // NetLanProxy pair. Ssid and Mode come from the status WirelessLAN, which
            // ActiveNetwork creates by default. MapBluetoothToTelrivia does not write the Ntp,
            // Lpd, FtpTimeout, TCP/UDP security, NetLan6Prefix or NetLanProxyNoProxy settings. A
            // round trip therefore returns whatever SettingsDetails held for them.
            return bt;
        }

        /// <summary>
        /// Copies source's values into target in place, property by property, and descends into
        /// nested objects so target keeps its own nested instances where it has them. Properties
        /// come from typeof(T), the compile-time type argument, so members declared only on a
        /// derived runtime type are not visited. Each recursive call uses the property's declared
        /// type the same way.
        /// </summary>
        public static void UpdateProperties<T>(T target, T source)
        {
            // Only the outer call can hit this guard, because the recursion below passes two
            // non-null values.
            if (target == null || source == null)
                return;

            // Only properties with both a get and a set accessor take part; all others are left
            // untouched.
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                      .Where(p => p.CanRead && p.CanWrite);

            foreach (var prop in properties)
            {
                var sourceValue = prop.GetValue(source);
                var targetValue = prop.GetValue(target);

                // A non-null object of a non-simple type is merged rather than replaced. A null
                // source value, or any simple value, falls through to the plain overwrite below.
                if (sourceValue != null && !IsSimpleType(prop.PropertyType))
                {
                    if (targetValue == null)
                    {
                        // With nothing to merge into, target takes source's value itself. For a
                        // reference type both objects then share that instance, so a change
                        // through one shows through the other.
                        prop.SetValue(target, sourceValue);
                    }
                    // Collections are left alone: their indexer cannot be read without an index.
                    else if (sourceValue is not System.Collections.IEnumerable)
                    {
                        // Builds UpdateProperties<PropertyType> at run time, because the type
                        // argument is known only from the PropertyInfo. For example, a property
                        // declared as Counters runs UpdateProperties<Counters> on the two nested
                        // objects.
                        typeof(SimulatorMappingHelper).GetMethod(nameof(UpdateProperties))
                            .MakeGenericMethod(prop.PropertyType)
                            .Invoke(null, new[] { targetValue, sourceValue });
                    }
                }
                else if (!Equals(sourceValue, targetValue) && !prop.Name.Contains("Model"))
                {
                    // Reached for simple values and for a null source value. A change is written,
                    // so a null source over a target value of "abc" clears it, while equal values
                    // such as 5 and 5 are skipped through object.Equals. A property whose name
                    // contains "Model" (case-sensitive, e.g. PrinterModel) is never changed here,
                    // though a non-null nested object under such a name still merges above.
                    prop.SetValue(target, sourceValue);
                }
            }
        }

        /// <summary>
        /// Returns true when a property is overwritten as a whole and false when it is merged field
        /// by field.
        /// </summary>
        private static bool IsSimpleType(Type type)
        {
            // Unwraps Nullable<T>, so int? is judged as int and DateTime? as DateTime.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // GetTypeCode is not Object for primitives, enums (which report their underlying
            // code), string, decimal and DateTime, so enums count as simple. TimeSpan, Guid and
            // DateTimeOffset report Object and are caught by the list instead. Any class or other
            // struct returns false.
            return type.IsPrimitive ||
                new[] { typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid) }
                    .Contains(type) || Type.GetTypeCode(type) != TypeCode.Object;
        }
    }
}
