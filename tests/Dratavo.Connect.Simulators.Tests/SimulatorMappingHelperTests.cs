using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;
using Xunit;

namespace Dratavo.Connect.Simulators.Tests;

/// <summary>
/// The copy that keeps a printer's Bluetooth and SATO views in step (180): changes inside a
/// section reach the device that is kept.
/// </summary>
public class SimulatorMappingHelperTests
{
    [Fact]
    public void UpdatePropertiesCopiesAChangeInsideASection()
    {
        var kept = new Common.BluetoothDevice.BluetoothDevice { Counters = new Counters { Cutter = 52 } };
        var update = new Common.BluetoothDevice.BluetoothDevice { Counters = new Counters { Cutter = 60 } };

        SimulatorMappingHelper.UpdateProperties(kept, update);

        Assert.Equal(60, kept.Counters.Cutter);
    }

    [Fact]
    public void UpdatePropertiesCopiesAChangedNullableValue()
    {
        var kept = new Common.BluetoothDevice.BluetoothDevice { LastConfigurationDateTime = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero) };
        var update = new Common.BluetoothDevice.BluetoothDevice { LastConfigurationDateTime = new DateTimeOffset(2025, 6, 1, 0, 0, 0, TimeSpan.Zero) };

        SimulatorMappingHelper.UpdateProperties(kept, update);

        Assert.Equal(update.LastConfigurationDateTime, kept.LastConfigurationDateTime);
    }
}
