using System;
using System.Net;
using System.Threading.Channels;
using System.Threading.Tasks;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.SnmpEngine;
using Xunit;

namespace Dratavo.Connect.Protocols.Snmp.Tests;

public class SnmpTrapListenerTests
{
    [Fact]
    public async Task StopEndsTheListeningLoopAndFreesThePort()
    {
        // The port is chosen free up front so that the same endpoint can be bound again after
        // Stop.
        var endpoint = new IPEndPoint(IPAddress.Loopback, SnmpAdapterHost.FreeUdpPort());
        var queue = Channel.CreateUnbounded<(IPEndPoint, byte[])>();
        using var listener = new SnmpTrapListener(endpoint, queue.Writer);
        listener.Start();
        var listening = Task.Run(listener.StartListeningAsync);
        // Gives the listening loop time to start receiving before Stop is called.
        await Task.Delay(200);

        listener.Stop();

        Assert.False(listener.IsStarted);
        // Bounded so that a loop that never ends fails the test instead of hanging it.
        await listening.WaitAsync(TimeSpan.FromSeconds(10));
        // A second listener binding the same endpoint only starts if Stop released the socket.
        using var again = new SnmpTrapListener(endpoint, queue.Writer);
        again.Start();
        Assert.True(again.IsStarted);
    }
}
