/*
 * Declares eleven states, covering certificate, key and firmware download and apply steps, and
 * four command outcomes: start, success, error, skip.
 */
namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    public enum State
    {
        Ready,
        Exit,
        DownloadMqttRootCert,
        DownloadMqttCert,
        DownloadMqttKey,
        ApplyMqttSettings,
        DownloadRootCert,
        DownloadCert,
        DownloadKey,
        DownloadFirmware,
        ApplyFirmware
    }

    public enum Command
    {
        Start,
        Success,
        Error,
        Skip,
    }
}
