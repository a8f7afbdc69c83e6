using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Dratavo.XTSocket.Tests;

/// <summary>
/// Starts two producer processes in a fresh socket folder: "open" (authentication off) and
/// "secure" (authentication on). This test process uses the same folder.
/// </summary>
public sealed class ProducerProcesses : IDisposable
{
    public const string OpenProgId = "xtstest.open";
    public const string SecureProgId = "xtstest.secure";

    private readonly Process open;
    private readonly Process secure;

    public string SocketDirectory { get; }

    public ProducerProcesses()
    {
        // Unix socket paths have a short length limit, so the folder name is kept to eight hex
        // digits.
        SocketDirectory = Path.Combine(Path.GetTempPath(), "xts-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(SocketDirectory);
        // Consumers in this test process find sockets through the same variable.
        Environment.SetEnvironmentVariable("XTSOCKET_DIR", SocketDirectory);

        open = Start(OpenProgId);
        secure = Start(SecureProgId, "secure");
        WaitForSocket(OpenProgId);
        WaitForSocket(SecureProgId);
    }

    private Process Start(string progId, string mode = "")
    {
        // The test host sets DOTNET_HOST_PATH. Without it, dotnet on PATH is used.
        var dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
        var assembly = typeof(ProducerProgram).Assembly.Location;
        // The test assembly itself runs as the producer. An empty mode means authentication is
        // off.
        var info = new ProcessStartInfo(dotnet, $"\"{assembly}\" producer {progId} {mode}")
        {
            RedirectStandardInput = true,
            UseShellExecute = false
        };
        info.Environment["XTSOCKET_DIR"] = SocketDirectory;
        return Process.Start(info);
    }

    private void WaitForSocket(string progId)
    {
        var path = Path.Combine(SocketDirectory, "net.dratavo." + progId);
        // Waits up to 300 × 100 ms = 30 s for the socket file to appear.
        for (var i = 0; i < 300 && !File.Exists(path); i++)
        {
            Thread.Sleep(100);
        }

        if (!File.Exists(path))
        {
            throw new TimeoutException("Producer " + progId + " did not bind " + path);
        }
    }

    public void Dispose()
    {
        foreach (var process in new[] { open, secure })
        {
            process.StandardInput.Close();
            // A producer still running 5 s after its input closes is killed.
            if (!process.WaitForExit(5000))
            {
                process.Kill();
            }

            process.Dispose();
        }

        // The folder is deleted only after both processes are gone.
        Directory.Delete(SocketDirectory, recursive: true);
    }
}
