/*
 * Round-trips a Network settings object through ToJson and FromJson and checks that the IP and MAC
 * addresses come back unchanged.
 */
using Dratavo.Connect.Simulators.Common.GenericSim;
using Xunit;

namespace Dratavo.Connect.Simulators.Tests;

/// <summary>
/// The JSON helpers of the generic simulator's settings classes (178).
/// </summary>
public class GenericJsonTests
{
    [Fact]
    public void NetworkInterfaceSettingsReadBackFromTheirJson()
    {
        var json = new Network { ipAddress = "192.168.5.20", macAddress = "00-11-22-33-44-55" }.ToJson();

        var network = Assert.IsType<Network>(Network.FromJson(json));

        Assert.Equal(("192.168.5.20", "00-11-22-33-44-55"), (network.ipAddress, network.macAddress));
    }
}
