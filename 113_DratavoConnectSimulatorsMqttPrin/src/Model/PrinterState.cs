/*
 * Gathers a simulated printer's info, battery, settings, location and file list into one JSON
 * document and applies partial updates to it. UpdateState takes a Settings whose non-null sections
 * replace the matching sections of the current Settings, after it validates the network and MQTT
 * addresses. UpdateLocation swaps the location outright. Both methods report through a bool and an
 * out message that is empty on success.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Mqtt.Printers.Helpers;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Model;

public class PrinterState {
    [JsonPropertyName( "GeneralInfo" )]
    public Info GeneralInfo {
        get;
        set;
    }

    [JsonPropertyName( "Battery" )]
    public Battery Battery {
        get;
        set;
    }

    [JsonPropertyName( "Settings" )]
    public Settings Settings {
        get;
        set;
    }

    [JsonPropertyName( "Location" )]
    public Location Location {
        get;
        set;
    }

    /// <summary>
    /// Serialized as lowercase "folder", unlike the other sections.
    /// </summary>
    [JsonPropertyName( @"folder" )]
    public List<FolderFile> folder {
        get;
        set;
    }

    /// <summary>
    /// Settings must be non-null whenever a section is supplied. Sections are checked and applied
    /// in order, so if SystemSettings fails, a Network that was already accepted stays applied.
    /// </summary>
    public bool UpdateState( Settings newState, out string resultMessage ) {
        if( newState.Network != null ) {
            // Both checks must pass; a string that fails the URI test returns before
            // IsValidIpAddress runs.
            if( !Uri.IsWellFormedUriString( newState.Network.IP_Address, UriKind.RelativeOrAbsolute ) ||
                !NetworkAddressHelper.IsValidIpAddress( newState.Network.IP_Address ) ) {
                resultMessage = $"Invalid address {newState.Network.IP_Address}";
                return false;
            }

            Settings.Network = newState.Network;
        }

        if( newState.SystemSettings != null ) {

            if (!Uri.IsWellFormedUriString(newState.SystemSettings.MqttServerAddr, UriKind.RelativeOrAbsolute) ||
                !NetworkAddressHelper.IsValidIpAddress(newState.SystemSettings.MqttServerAddr))
            {
                resultMessage = $"Invalid MQTT server URL {newState.SystemSettings.MqttServerAddr}";
                return false;
            }

            // Ports 0 through 65535 pass: 1883 is accepted, while 70000 and -1 are rejected.
            if (newState.SystemSettings.MqttServerPort < 0 || newState.SystemSettings.MqttServerPort > 65535)
            {
                resultMessage = $"Bad MQTT server port {newState.SystemSettings.MqttServerPort}";
                return false;
            }
            Settings.SystemSettings = newState.SystemSettings;
        }

        if( newState.Bluetooth != null ) {
            Settings.Bluetooth = newState.Bluetooth;
        }

        if( newState.MediaHandling != null ) {
            Settings.MediaHandling = newState.MediaHandling;
        }

        if( newState.PrintControl != null ) {
            Settings.PrintControl = newState.PrintControl;
        }

        if( newState.Wifi != null ) {
            Settings.Wifi = newState.Wifi;
        }

        resultMessage = string.Empty;
        return true;
    }

    /// <summary>
    /// Accepts any value, including null, and always succeeds.
    /// </summary>
    public bool UpdateLocation( Location newlocation, out string resultMessage ) {
        Location = newlocation;
        resultMessage = string.Empty;

        return true;
    }
}
