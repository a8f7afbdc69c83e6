using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Logging;
using Xunit;

namespace Dratavo.Connect.LoggingService.Api.Tests;

public class SyslogTests
{
    private static SyslogConfig Config(SyslogProtocol protocol, int port, SyslogMessageFormat format = SyslogMessageFormat.RFC_5424) =>
        new() { SyslogProtocol = protocol, ServerAddress = "127.0.0.1", ServerPort = port, SyslogMessageFormat = format };

    [Fact]
    public async Task SyslogTestMessageReachesUdpListener()
    {
        await using var host = await LoggingServiceHost.StartAsync();
        // Port 0 lets the system pick a free port, which is read back on the next line.
        using var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var port = ((IPEndPoint)listener.Client.LocalEndPoint!).Port;

        var status = await host.Client.TestSyslogConnectionAsync(Config(SyslogProtocol.UDP, port));

        Assert.Equal(SyslogConnectionStatus.Connected, status);
        var text = Encoding.UTF8.GetString((await listener.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10))).Buffer);
        // PRI 13 = user-level facility (1) * 8 + notice (5); version 1 of RFC 5424.
        Assert.StartsWith("<13>1 ", text);
        // After the PRI and version come the host name, app name, process id, message id
        // TestMessage and "-" for no structured data, then the byte order mark that flags a UTF-8
        // message.
        Assert.Contains($" {Environment.MachineName} DRATAVOConnect {Environment.ProcessId} TestMessage - \uFEFF", text);
        Assert.EndsWith($"Test Message from DRATAVO Connect ({Environment.MachineName}) to 127.0.0.1:{port} (UDP)", text);
    }

    [Fact]
    public async Task SyslogTestOverTcpSendsOctetCountedRfc3164Message()
    {
        await using var host = await LoggingServiceHost.StartAsync();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // Accepting starts before the service connects and is awaited only after the call
            // returns.
            var accepted = listener.AcceptTcpClientAsync();

            var status = await host.Client.TestSyslogConnectionAsync(Config(SyslogProtocol.TCP, ((IPEndPoint)listener.LocalEndpoint).Port, SyslogMessageFormat.RFC_3164));

            Assert.Equal(SyslogConnectionStatus.Connected, status);
            using var connection = await accepted.WaitAsync(TimeSpan.FromSeconds(10));
            var frame = await ReadFrameAsync(connection.GetStream());
            var space = frame.IndexOf(' ');
            // Octet counting: the number before the first space is the byte length of the rest.
            // ASCII makes bytes and characters equal.
            Assert.Equal(int.Parse(frame[..space]), Encoding.ASCII.GetByteCount(frame[(space + 1)..]));
            // The RFC 3164 timestamp "Mmm dd hh:mm:ss" pads a one-digit day with a space; the tag
            // is the app name with the process id in brackets.
            Assert.Matches($@"^<13>[A-Z][a-z]{{2}} [ \d]\d \d\d:\d\d:\d\d {Regex.Escape(Environment.MachineName)} DRATAVOConnect\[{Environment.ProcessId}\]: Test Message from DRATAVO Connect", frame[(space + 1)..]);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task SyslogTestReportsUnreachableTcpServer()
    {
        await using var host = await LoggingServiceHost.StartAsync();
        // Started and stopped at once to get a port that nothing listens on.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();

        Assert.Equal(SyslogConnectionStatus.Disconnected, await host.Client.TestSyslogConnectionAsync(Config(SyslogProtocol.TCP, port)));
    }

    private static async Task<string> ReadFrameAsync(NetworkStream stream)
    {
        var buffer = new byte[4096];
        var text = new StringBuilder();
        // Reads until the announced length has arrived.
        while (true)
        {
            var read = await stream.ReadAsync(buffer).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
            text.Append(Encoding.ASCII.GetString(buffer, 0, read));
            var current = text.ToString();
            var space = current.IndexOf(' ');
            // Also ends at end of stream and returns what has arrived; for "5 hello" it returns
            // once five characters follow the space.
            if (read == 0 || (space > 0 && current.Length - space - 1 >= int.Parse(current[..space])))
            {
                return current;
            }
        }
    }
}
