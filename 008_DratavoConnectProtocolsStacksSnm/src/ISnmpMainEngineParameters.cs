using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Settings the SNMP engine reads at startup beyond the shared ones (see <see cref="SnmpConfiguration"/>).
    /// </summary>
    public interface ISnmpMainEngineParameters : IMainEngineParameters
    {
        bool UseMulticastDiscovery { get; }
        int MaxAddressesForMulticastDiscovery { get; }
        int FirmwareUpdateVersionCheckIntervalInSeconds { get; }
        int FirmwareUpdateVersionCheckTimeoutInSeconds { get; }
        int FirmwareUpdateTimeWaitBeforeCheckMs { get; }
    }
}
