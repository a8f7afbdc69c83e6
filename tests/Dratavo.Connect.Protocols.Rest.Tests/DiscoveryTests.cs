using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Bonjour;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif.Models;
using Xunit;
using Zeroconf;

namespace Dratavo.Connect.Protocols.Rest.Tests;

/// <summary>
/// Device search of the REST adapter (SearchNewDevices for Zebra TCP printers): the Zebra UDP discovery probe goes to
/// every address of the range and each printer that answers is reported at its printing port.
/// </summary>
public class DiscoveryTests
{
    [Fact]
    public async Task AZebraPrinterAnsweringTheDiscoveryProbeIsFound()
    {
        using var printer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 4201));
        var answer = Task.Run(async () =>
        {
            var probe = await printer.ReceiveAsync();
            // Only a datagram whose first byte is 0x2E gets a reply; anything else is left
            // unanswered.
            if (probe.Buffer[0] == 0x2E)
            {
                await printer.SendAsync(new byte[] { 0x3A, 0x2C, 0x2E, 0x01 }, 4, probe.RemoteEndPoint);
            }
        });

        var found = await Locator.LocateZebraTcpDevicesAsync("127.0.0.1-127.0.0.1", 2000);

        // WaitAsync throws after 5 seconds, so a probe that never arrives fails the test instead
        // of hanging it.
        await answer.WaitAsync(TimeSpan.FromSeconds(5));
        // The printer is reported at port 9100, not at the UDP port it answered from.
        Assert.Equal(["127.0.0.1:9100"], found);
    }

    [Fact]
    public void MacAddressPatternsAreNormalisedAndInvalidOnesDropped()
    {
        // Colon and dash separators are both accepted and lowered to dash form; "zz-..." is not
        // hex and is dropped.
        var macs = Locator.CreateMacsHashSet("00:1A:2B:3C:4D:5E, zz-11-22-33-44-55 aa-bb-cc-dd-ee-ff");

        Assert.Equal(["00-1a-2b-3c-4d-5e", "aa-bb-cc-dd-ee-ff"], macs);
        // Blank input gives null, not an empty set.
        Assert.Null(Locator.CreateMacsHashSet(" "));
    }

    [Fact]
    public void AHanwhaCameraAnnouncedWithoutTxtRecordGetsItsModelFromTheName()
    {
        // A display name of the form "model - serial" and an empty TXT property list.
        var camera = new BonjourHost("XNV-6080 - 000918A1B2C3", new BonjourService(BonjourKnownServices.Hanwha, []));
        var device = new DiscoveryDevice();

        BonjourKnownServices.PopulateMetadata(device, camera);

        Assert.Null(device.MacAddress);
        Assert.Equal("XNV-6080", device.Model);
        Assert.Equal("000918A1B2C3", device.Serial);
    }

    private sealed record BonjourService(string Name, IReadOnlyList<IReadOnlyDictionary<string, string>> Properties) : IService
    {
        public int Port => 80;
    }

    private sealed class BonjourHost(string displayName, IService service) : IZeroconfHost
    {
        public string DisplayName => displayName;
        public string IPAddress => "192.0.2.10";
        public IReadOnlyList<string> IPAddresses => [IPAddress];
        public IReadOnlyDictionary<string, IService> Services => new Dictionary<string, IService> { [service.Name] = service };
    }
}
