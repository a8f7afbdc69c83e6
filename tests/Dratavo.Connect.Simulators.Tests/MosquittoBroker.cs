using System.Diagnostics;
using System.Net.Sockets;

namespace Dratavo.Connect.Simulators.Tests;

/// <summary>
/// Debian's mosquitto on a free port of 127.0.0.1, for the time of one test class.
/// </summary>
public sealed class MosquittoBroker : IDisposable
{
    private readonly Process process;

    public int Port { get; } = SimulatorProcess.FreePort();

    public MosquittoBroker()
    {
        // Without a config file mosquitto 2 listens on this machine only.
        process = Process.Start(new ProcessStartInfo("mosquitto", $"-p {Port}") { UseShellExecute = false })!;
        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new Exception("mosquitto did not start");
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
        process.Dispose();
    }
}
