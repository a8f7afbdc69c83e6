/*
 * Five request processing flows; the default zero value is Default.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions;

public enum RequestProcessingFlow
{
    Default,
    FirmwareUpdate,
    MqttSettings,
    CertificateUpdate,
    FileDownload
}
