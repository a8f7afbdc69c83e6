using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Dratavo.Connect.Simulators.Tests;

/// <summary>
/// Runs a built simulator program (dotnet &lt;dll&gt;) the way its README starts it, with its settings
/// file installed under the Connect data folder; restores whatever files it replaced.
/// </summary>
public sealed class SimulatorProcess : IDisposable
{
    private readonly Process process;
    private readonly StringBuilder output = new();
    /// <summary>
    /// Continuations run asynchronously, so code awaiting startup does not run on the output reader
    /// thread inside OnOutput.
    /// </summary>
    private readonly TaskCompletionSource started = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Original bytes of settings files that already existed, written back on Dispose.
    /// </summary>
    private readonly Dictionary<string, byte[]> replaced = new();
    private readonly FileStream settingsLock;

    public static readonly string ConnectDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRATAVO", "Connect");

    public SimulatorProcess(string partFolder, string assemblyName, IDictionary<string, byte[]> files)
    {
        // The simulator reads one settings file per machine: test processes that start the same simulator wait here.
        settingsLock = AcquireLock(Path.Combine(Path.GetTempPath(), assemblyName + ".test.lock"));
        foreach (var (path, content) in files)
        {
            if (File.Exists(path)) replaced[path] = File.ReadAllBytes(path);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, content);
        }

        // For example, a test build in Release runs
        // <root>/<partFolder>/bin/Release/net10.0/<assemblyName>.dll.
        var binFolder = Path.Combine(RepositoryRoot(), partFolder, "bin", BuildConfiguration(), "net10.0");
        process = new Process
        {
            StartInfo = new ProcessStartInfo("dotnet", $"{assemblyName}.dll")
            {
                WorkingDirectory = binFolder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            }
        };
        process.OutputDataReceived += OnOutput;
        process.ErrorDataReceived += OnOutput;
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    /// <summary>
    /// Output lines arrive on reader threads, so every read and append takes the lock.
    /// </summary>
    public string Output { get { lock (output) return output.ToString(); } }

    public async Task WaitStartedAsync()
    {
        // Startup succeeds only if the marker line comes before the process exits or 90 s pass.
        // Otherwise the collected output goes into the exception.
        var finished = await Task.WhenAny(started.Task, process.WaitForExitAsync(), Task.Delay(TimeSpan.FromSeconds(90)));
        if (finished != started.Task) throw new Exception("Simulator did not start:\n" + Output);
    }

    private void OnOutput(object sender, DataReceivedEventArgs e)
    {
        // A null Data marks the end of that stream.
        if (e.Data is null) return;
        lock (output) output.AppendLine(e.Data);
        if (e.Data.Contains("Startup Successful")) started.TrySetResult();
    }

    public void Dispose()
    {
        try
        {
            if (!process.HasExited)
            {
                // The simulator is asked to quit on its input first. After 15 s, it is killed
                // together with its child processes.
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(15000)) process.Kill(true);
            }
        }
        finally
        {
            process.Dispose();
            // Restored in finally even if shutdown throws. The lock is released last, so another
            // test process cannot install its settings before these are back.
            foreach (var (path, content) in replaced) File.WriteAllBytes(path, content);
            settingsLock.Dispose();
        }
    }

    private static FileStream AcquireLock(string path)
    {
        // FileShare.None makes the lock exclusive. Opening is retried every 200 ms, and after 10
        // minutes the IOException is thrown to the caller.
        for (var deadline = DateTime.UtcNow.AddMinutes(10); ; Thread.Sleep(200))
        {
            try { return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
            catch (IOException) when (DateTime.UtcNow < deadline) { }
        }
    }

    public static int FreePort()
    {
        // Port 0 lets the system choose a free loopback port. The listener is stopped so the
        // caller can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string RepositoryRoot()
    {
        // Walks up from the test output folder until it reaches the folder holding Dratavo.slnx.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Dratavo.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }

    // bin/<Configuration>/net10.0/ of this test assembly
    private static string BuildConfiguration() => new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent!.Name;
}
