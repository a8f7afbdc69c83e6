/*
 * Holds the static tables of outdated identifiers that DtdMigrationExplorer reads to decide
 * whether stored rules, reports, action configurations, canvases and device state properties need
 * repair. Properties and Actions map old ids to new ids, ActionsToModify lists actions whose
 * inputs move to another action, and Arguments lists inputs to drop. The explorer reads only the
 * dictionary keys, FromActionId and ActionId; replacement values, ToActionId and both Args fields
 * never affect its result. The fields are static readonly, so the references are fixed, but the
 * collections themselves can still be changed, and any change is seen by every explorer in the
 * process. A duplicate key in a dictionary initializer makes Add throw when the class is first
 * used, which surfaces as a TypeInitializationException.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Common.DtdMigrations
{
    /// <summary>
    /// Lookup tables of outdated identifiers. Keys are old ids in the form "Definition#member" and
    /// values are their replacements. The explorer only searches for the keys, so a new old id must
    /// be added as a key to be detected.
    /// </summary>
    public class DtdMigrationProperties
    {
        /// <summary>
        /// Renamed device properties. Their keys are searched in rules, reports, configurations and
        /// canvases, and are matched exactly against DeviceStateProperties names.
        /// </summary>
        public static readonly Dictionary<string, string> Properties = new Dictionary<string, string>
        {
            {
                "DevConductorSystemOptionsA4#auto_power_on",
                "DevConductorSystemOptionsAutoPowerOn#auto_power_on"
            },
            {
                "Toshiba-General#device_information-bt_enabled",
                "Toshiba-Bluetooth#device_information-bt_enabled"
            },
            {
                "Toshiba-General#firmware_details-bluetooth_status",
                "Toshiba-Bluetooth#firmware_details-bluetooth_status"
            },
            {
                "Toshiba-PrintImage#print_image-basic_interpreter",
                "Toshiba-PrintImage-Basic#print_image-basic_interpreter"
            },
            {
                "Toshiba-PrintImage#print_image-basic_trace",
                "Toshiba-PrintImage-Basic#print_image-basic_trace"
            },
            {
                "Toshiba-PrinterControl-BV400#thermal_darkness",
                "Toshiba-Darkness#thermal_darkness"
            },
            {
                "Toshiba-PrinterControl-BV400#direct_darkness",
                "Toshiba-Darkness#direct_darkness"
            },
            {
                "Toshiba-Network-Data#network_settings-authentication_mode",
                "Toshiba-Wifi-Authentication-Legacy#network_settings-authentication_mode"
            },
            {
                "Toshiba-Network-Data#network_settings-wlan_power_save",
                "Toshiba-Wifi-Authentication-Legacy#network_settings-wlan_power_save"
            },
            {
                "Toshiba-Network-Data#network_settings-ap_mode_channel",
                "Toshiba-Wifi-Authentication-Legacy#network_settings-ap_mode_channel"
            },
            {
                "Toshiba-Network-BV400#input_type",
                "Toshiba-Network-InputType#input_type"
            },
            {
                "Toshiba-PrinterControl-Actions-BV400#enegy_type_tx",
                "Toshiba-Printer-Energy#energy_type_tx"
            },
            {
                "Toshiba-PrinterControl-Actions-BV400#enegy_type_drt",
                "Toshiba-Printer-Energy#energy_type_drt"
            },
            {
                "Toshiba-PrinterControl-BA400#backfeed_position",
                "Toshiba-Printer-BackFeed#backfeed_position"
            },
            {
                "Toshiba-PrinterControl-BA400#drive_voltage_1_takeup",
                "Toshiba-Printer-DriveVoltage#drive_voltage_1_takeup"
            },
            {
                "Toshiba-PrinterControl-BA400#drive_voltage_2_takeup",
                "Toshiba-Printer-DriveVoltage#drive_voltage_2_takeup"
            },
            {
                "Toshiba-PrinterControl-BA400#drive_voltage_1_feed",
                "Toshiba-Printer-DriveVoltage#drive_voltage_1_feed"
            },
            {
                "Toshiba-PrinterControl-BA400#drive_voltage_2_feed",
                "Toshiba-Printer-DriveVoltage#drive_voltage_2_feed"
            },
            {
                "Toshiba-PrinterControl-BA400#peel_off_torque",
                "Toshiba-Printer-Peel#peel_off_torque"
            },
            {
                "Toshiba-PrinterControl-BA400#pre_peel_off_position",
                "Toshiba-Printer-Peel#pre_peel_off_position"
            },
            {
                "Toshiba-Network-BV400#wep_Key_input_type",
                "Toshiba-Printer-Wep#wep_Key_input_type"
            },
            {
                "Toshiba-Network-BV400#network_settings-network_setting",
                "Toshiba-Printer-Wep#network_settings-network_setting"
            },
            {
                "Toshiba-Network-BV400#web_printer",
                "Toshiba-Printer-Wep#web_printer"
            },
            {
                "Toshiba-DMode-Actions-BV400#column_offset",
                "Toshiba-DMode-printSettings#column_offset"
            },
            {
                "Toshiba-DMode-Actions-BV400#continuous_label_length",
                "Toshiba-DMode-printSettings#continuous_label_length"
            },
            {
                "Toshiba-DMode-Actions-BV400#print_speed",
                "Toshiba-DMode-printSettings#print_speed"
            },
            {
                "Toshiba-DMode-Actions-BV400#row_offset",
                "Toshiba-DMode-printSettings#row_offset"
            },
            {
                "Toshiba-DMode-Actions-BV400#maximum_length",
                "Toshiba-DMode-printSettings#maximum_length"
            },
            {
                "Toshiba-DMode-Actions-BV400#feed_speed",
                "Toshiba-DMode-printSettings#feed_speed"
            },
            {
                "Toshiba-DMode-Actions-BV400#dmode_label_width",
                "Toshiba-DMode-printSettings#dmode_label_width"
            },
            {
                "Toshiba-SMode-Actions-BV400#printer_speed",
                "Toshiba-SMode-printSettings#printer_speed"
            },
            {
                "Toshiba-SMode-Actions-BV400#print_motion",
                "Toshiba-SMode-printSettings#print_motion"
            },
            {
                "Toshiba-SMode-Actions-BV400#smode_settings-vertical_label_size",
                "Toshiba-SMode-printSettings#smode_settings-vertical_label_size"
            },
            {
                "TSC-Sensor#Sensor_Settings-Gap_Size",
                "TSC-Media-Sensor-Extended#Sensor_Settings-Gap_Size"
            },
            {
                "TSC-Sensor#Sensor_Settings-Black_Line_Size",
                "TSC-Media-Sensor-Extended#Sensor_Settings-Black_Line_Size"
            },
            {
                "TSC-System#System_Control-My_Favorite_Menu_Lock",
                "TSC-MenuPassword#System_Control-My_Favorite_Menu_Lock"
            },
            {
                "TSC-System#System_Control-Menu_Password",
                "TSC-MenuPassword#System_Control-Menu_Password"
            },
            {
                "TSC-System#System_Control-Menu_Lock",
                "TSC-MenuPassword#System_Control-Menu_Lock"
            },
            {
                "Bixolon-Print-Settings#base-darkness",
                "Bixolon-PrintQuality-Datapoints#base-darkness"
            },
            {
                "Bixolon-Print-Settings#base-speed",
                "Bixolon-PrintQuality-Datapoints#base-speed"
            },
            {
                "Bixolon-Print-Settings#base-maxspeed",
                "Bixolon-PrintQuality-Datapoints#base-maxspeed"
            },
            {
                "Bixolon-Print-Settings#base-media_type",
                "Bixolon-MediaSensor#base-media_type"
            }
        };

        /// <summary>
        /// Renamed actions, searched in rules, configurations and canvases. One key here,
        /// "Bixolon-Print-Settings-Actions#bixolonchangemediatype", is also the target of another
        /// entry, so that id can be reached through two renames in a row.
        /// </summary>
        public static readonly Dictionary<string, string> Actions = new Dictionary<string, string>
        {
            {
                "Bixolon-Power#bixolonchangepowersettings",
                "Bixolon-Power-Actions#bixolonchangepowersettings"
            },
            {
                "Bixolon-Print-Settings#bixolonchangebasesettings",
                "Bixolon-Print-Settings-Actions#bixolonchangebasesettings"
            },
            {
                "Bixolon-Print-Settings#bixolonchangemediatype",
                "Bixolon-Print-Settings-Actions#bixolonchangemediatype"
            },
            {
                "Bixolon-Print-Settings#bixolonchangebuzzersettings",
                "Bixolon-Print-Settings-Actions#bixolonchangebuzzersettings"
            },
            {
                "Bixolon-Print-Settings#bixolongchangepapersavingsettings",
                "Bixolon-Print-Settings-Actions#bixolongchangepapersavingsettings"
            },
            {
                "Bixolon-Print-Settings#bixolonChangePrintQuality",
                "Bixolon-Print-Settings-Actions#bixolonChangePrintQuality"
            },
            {
                "Bixolon-Print-Settings-Actions#bixolonchangemediatype",
                "Bixolon-MediaSensor#bixolonchangemediatype"
            }
        };

        /// <summary>
        /// Actions whose inputs move to a different action. Each entry moves the listed Args, old
        /// name to new name, from FromActionId to ToActionId. An old action can appear in more than
        /// one entry when its inputs go to several new actions.
        /// </summary>
        public static readonly List<ActionsToModify> ActionsToModify = new List<ActionsToModify>
        {
            new ActionsToModify
            {
                // This FromActionId is used by two entries. The explorer matches only
                // FromActionId, so a repeated id does not change detection.
                FromActionId = "Honeywell-RFID#changeRFIDSettings",
                ToActionId = "Honeywell-Extended-RFID-Void-Settings-Actions#changeRFIDVoidExtendedSettings",
                Args = new Dictionary<string, string>
                {
                    {
                        "RFID Void Length",
                        "RFID Void Length"
                    },
                    {
                        "RFID Void Speed",
                        "RFID Void Speed"
                    }
                }
            },
            new ActionsToModify
            {
                FromActionId = "Honeywell-RFID#changeRFIDSettings",
                ToActionId = "Honeywell-RFID-Error-Handling-Actions#changeRFIDErrorHandlingSetting",
                Args = new Dictionary<string, string>
                {
                    {
                        "RFID Error Handling",
                        "RFID Error Handling"
                    }
                }
            },
            new ActionsToModify
            {
                FromActionId = "Honeywell-Cutter#change-cutter",
                ToActionId = "Honeywell-Cutter-Extended#change-partial-cut",
                Args = new Dictionary<string, string>
                {
                    {
                        "Partial Cut",
                        "Partial Cut"
                    }
                }
            },
            new ActionsToModify
            {
                FromActionId = "SystemSettings-PM-Only#changePrinterSettings",
                ToActionId = "SystemSettings-SleepTimer#chagneSleepTimer",
                Args = new Dictionary<string, string>
                {
                    {
                        "Sleep Timer",
                        "Sleep Timer"
                    }
                }
            },
            new ActionsToModify
            {
                FromActionId = "DisplaySettings-PM-Only#changeDisplaySettings",
                ToActionId = "DisplaySettings-Extended#changeDisplaySettingsExtended",
                Args = new Dictionary<string, string>
                {
                    {
                        "Display Brightness",
                        "Display Brightness"
                    },
                    {
                        "Screen Timeout",
                        "Screen Timeout"
                    }
                }
            },
            new ActionsToModify
            {
                FromActionId = "TSC-Sensor#change-sensor_settings",
                ToActionId = "TSC-Media-Sensor-Extended#change-sensor_settings-extended",
                Args = new Dictionary<string, string>
                {
                    {
                        "Pre Gap Height",
                        "Pre Gap Height"
                    },
                    {
                        "Pre Paper Height",
                        "Pre Paper Height"
                    }
                }
            },
            new ActionsToModify
            {
                FromActionId = "TSC-System#change-system_control",
                ToActionId = "TSC-MenuPassword#change-menu_password",
                Args = new Dictionary<string, string>
                {
                    {
                        "Enable Menu Lock",
                        "Enable Menu Lock"
                    },
                    {
                        "Menu Password",
                        "Menu Password"
                    },
                    {
                        "Enable My Favorite Menu Lock",
                        "Enable My Favorite Menu Lock"
                    },
                    {
                        "\"My Favorite\" Menu Password",
                        "\"My Favorite\" Menu Password"
                    }
                }
            }
        };

        /// <summary>
        /// Inputs to drop from a given action. The explorer looks only at ActionId, never at Args.
        /// </summary>
        public static readonly List<ArgumentsToRemove> Arguments = new List<ArgumentsToRemove>
        {
            new ArgumentsToRemove
            {
                // Input names are matched as listed, including spaces and case.
                Args = new List<string>
                {
                    "Communication Mode",
                    "Channel"
                },
                ActionId = "DevConductorWifi-RJ3250WB#change-wifi"
            },
            new ArgumentsToRemove
            {
                Args = new List<string>
                {
                    "Communication Mode",
                    "Channel"
                },
                ActionId = "DevConductorWifi-TD2000#change-wifi"
            },
            new ArgumentsToRemove
            {
                Args = new List<string>
                {
                    "Communication Mode",
                    "Channel"
                },
                ActionId = "DevConductorWifi-RJ2000-RJ3000#change-wifi"
            }
        };
    }

    /// <summary>
    /// One split entry: Args maps input names on the old action to input names on the new action.
    /// Every entry shown maps a name to itself.
    /// </summary>
    public class ActionsToModify
    {
        /// <summary>
        /// The old action id, searched as a substring in RuleJson and ActionConfigurationInputs but
        /// not in canvas JSON. It is the only field of this type that the explorer reads. A null
        /// value would make string.Contains throw ArgumentNullException inside the explorer's
        /// lambda. The surrounding catch then logs it, and that check reports false for the whole
        /// table.
        /// </summary>
        public string FromActionId;

        /// <summary>
        /// The action that receives the moved inputs; the explorer never reads it. In the shown
        /// entries no ToActionId equals any FromActionId, so no input moves twice. The two TSC
        /// entries send inputs to TSC-Media-Sensor-Extended and TSC-MenuPassword. Properties also
        /// uses those definitions for the matching renamed TSC properties.
        /// </summary>
        public string ToActionId;

        /// <summary>
        /// Keys are input names on the old action and values are the names on the new one. Because
        /// this is a Dictionary, input names within one entry must be distinct, or the initializer
        /// throws. The explorer never reads it. For example, the two
        /// Honeywell-RFID#changeRFIDSettings entries split three inputs. "RFID Void Length" and
        /// "RFID Void Speed" go to one new action and "RFID Error Handling" goes to another.
        /// </summary>
        public Dictionary<string, string> Args;
    }

    /// <summary>
    /// Names the inputs to remove from the action with id ActionId.
    /// </summary>
    public class ArgumentsToRemove
    {
        /// <summary>
        /// The action whose inputs are dropped. It is searched by substring only in
        /// ActionConfigurationInputs, and a null value fails the same way as a null FromActionId.
        /// The three shown ids share the "#change-wifi" member but differ in their definition part,
        /// and none contains another. Each therefore matches only text that mentions that exact
        /// definition.
        /// </summary>
        public string ActionId;

        /// <summary>
        /// The names to remove. Because nothing maps to a new name, this is a plain list, and a
        /// duplicate name is accepted. Every shown entry lists "Communication Mode" and "Channel".
        /// The explorer ignores this list, so even an empty list would still flag configurations
        /// that mention ActionId.
        /// </summary>
        public List<string> Args;
    }
}
