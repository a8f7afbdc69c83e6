using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// Debian's mosquitto broker on 127.0.0.1 at a free port, for the time of one test; on every address of the machine
/// (anonymous listener) when a test reaches it by the machine's name.
/// </summary>
internal sealed class Mosquitto : IDisposable
{
    private readonly Process process;

    public Mosquitto(bool allAddresses = false)
    {
        Port = MqttAdapterHost.FreePort();
        var executable = File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto";
        var arguments = $"-p {Port}";
        if (allAddresses)
        {
            var config = Path.GetTempFileName();
            File.WriteAllText(config, $"listener {Port}\nallow_anonymous true\n");
            arguments = $"-c {config}";
        }
        process = Process.Start(new ProcessStartInfo(executable, arguments) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false })!;

        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (true)
        {
            try
            {
                using var probe = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !process.HasExited)
            {
                Thread.Sleep(100);
            }
        }
    }

    public int Port { get; }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill();
            process.WaitForExit(5000);
        }
        process.Dispose();
    }
}
