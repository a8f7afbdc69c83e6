/*
 * Declares command and state values; the states name steps for downloading MQTT and Wi-Fi
 * certificates and keys, applying MQTT settings, and firmware.
 */
namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    public enum Command : int { Start, Success, Error, Skip }

    public enum State : int {
        Ready,
        Exit,
        DownloadMqttRootCert,
        DownloadMqttCert,
        DownloadMqttKey,
        ApplyMqttSettings,
        DownloadWifiRootCert,
        DownloadWifiCert,
        DownloadWifiKey,
        DownloadFirmware,
        ApplyFirmware
    };
}
