using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Encryption;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// The MQTT adapter (or the MQTT-RPC one: AdapterUnderTest) as its service runs it: its settings and certificates in its
/// Connect data folder (Paths: CommonApplicationData/DRATAVO/Connect/Protocols.Stacks.X) and the program started as its own process.
/// </summary>
internal sealed class MqttAdapterHost : IDisposable
{
    /// <summary>
    /// Checked against the cid the adapter reports to the transaction engine.
    /// </summary>
    public const string ComponentId = AdapterUnderTest.Name + "-pa-test";
    private const string CertificatePassword = "pa-client-password";

    /// <summary>
    /// A machine-wide folder shared by every test that starts the adapter. Callers delete it
    /// afterwards and run in one test collection so they never overlap.
    /// </summary>
    public static readonly string Home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRATAVO", "Connect", "Protocols.Stacks." + AdapterUnderTest.Stack);

    private readonly Process process;
    private readonly ConcurrentQueue<string> output = new();

    private MqttAdapterHost(Process process)
    {
        this.process = process;
    }

    public string Output => string.Join(Environment.NewLine, output);

    public bool HasExited => process.HasExited;

    /// <summary>
    /// Writes Config/appsettings.json pointing at the transaction engine on 127.0.0.1, with the certificates and the
    /// secured values as the installer leaves them (encryption key wrapped by the component encryption certificate).
    /// </summary>
    public static void WriteSettings(TestCertificates certs, int transactionEnginePort)
    {
        var certificates = Path.Combine(Home, "Certificates");
        Directory.CreateDirectory(certificates);
        Directory.CreateDirectory(Path.Combine(Home, "Config"));

        // A 32-byte AES key: the key that protects the secured values in the settings.
        var aesKey = RandomNumberGenerator.GetBytes(32);
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Test Component Encryption", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var encryptionCertificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        // Wrapped with the same padding the component's protector uses, so the adapter can unwrap
        // it with the encryption certificate.
        var encryptionKeySecured = Convert.ToBase64String(rsa.Encrypt(aesKey, ComponentCertificateDataProtector.EncryptionPadding));
        // The PFX password is the SHA-512 hash of the wrapped key string, so the adapter derives
        // it from encryptionKeySecured alone.
        File.WriteAllBytes(Path.Combine(certificates, "encryption.pfx"), encryptionCertificate.Export(X509ContentType.Pfx, HashHelper.ComputeSha512Hash(encryptionKeySecured)));

        var clientPath = Path.Combine(certificates, "pa.pfx");
        var rootPath = Path.Combine(certificates, "cacert.cer");
        File.WriteAllBytes(clientPath, certs.Client.Export(X509ContentType.Pfx, CertificatePassword));
        File.WriteAllBytes(rootPath, certs.Root.Export(X509ContentType.Cert));

        var settings = new JsonObject
        {
            ["AppSettings"] = new JsonObject
            {
                ["componentId"] = ComponentId,
                ["pa_type"] = AdapterUnderTest.PaType,
                ["pa_connectTo_ms_ip"] = "127.0.0.1",
                ["pa_connectTo_ms_port"] = transactionEnginePort.ToString(),
                ["cert"] = clientPath,
                ["cacert"] = rootPath,
                ["certPasswordSecured"] = new NgAESDataProtector("decrypt app settings", aesKey).Encrypt(CertificatePassword),
                ["encryptionKeySecured"] = encryptionKeySecured,
                ["encryptionCertificateFileName"] = "encryption.pfx",
                ["telemetrySettings"] = new JsonObject { ["ComponentName"] = "protocols." + AdapterUnderTest.Name },
                ["newDeviceSettings"] = new JsonObject { ["MaxNumDevicesPerInterval"] = 300 },
                ["bufferedStatusMessageConfig"] = new JsonObject { ["WaitTimeSeconds"] = 300 }
            },
            ["Serilog"] = new JsonObject
            {
                ["Using"] = new JsonArray("Serilog.Sinks.Console"),
                ["WriteTo"] = new JsonArray(new JsonObject { ["Name"] = "Console" })
            }
        };
        File.WriteAllText(Path.Combine(Home, "Config", "appsettings.json"), settings.ToJsonString());
    }

    public static void DeleteSettings()
    {
        if (Directory.Exists(Home))
        {
            Directory.Delete(Home, true);
        }
    }

    /// <summary>
    /// Starts the adapter program (its own process, the way its service starts it) with the given arguments.
    /// </summary>
    public static MqttAdapterHost Start(params string[] args)
    {
        // The adapter assembly is taken from the test output folder, so it must be built alongside
        // the tests.
        var dll = Path.Combine(AppContext.BaseDirectory, "Dratavo.Connect.Protocols.Stacks." + AdapterUnderTest.Stack + ".dll");
        var startInfo = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory
        };
        startInfo.ArgumentList.Add(dll);
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }

        var host = new MqttAdapterHost(new Process { StartInfo = startInfo });
        // A null Data marks the end of the stream and is not recorded.
        host.process.OutputDataReceived += (_, e) => { if (e.Data != null) host.output.Enqueue(e.Data); };
        host.process.ErrorDataReceived += (_, e) => { if (e.Data != null) host.output.Enqueue(e.Data); };
        host.process.Start();
        // Both pipes are read asynchronously from the start, so a chatty adapter cannot block on a
        // full buffer.
        host.process.BeginOutputReadLine();
        host.process.BeginErrorReadLine();
        return host;
    }

    /// <summary>
    /// Waits for the task; a timeout reports what the adapter wrote.
    /// </summary>
    public async Task<T> Await<T>(Task<T> task, TimeSpan timeout)
    {
        // The task races the process exit and the timeout. If the process exits first, the message
        // says so instead of blaming the wait.
        var exited = process.WaitForExitAsync();
        if (await Task.WhenAny(task, exited, Task.Delay(timeout)) != task)
        {
            throw new TimeoutException((exited.IsCompleted ? "The adapter exited." : "The adapter did not get there in time.") + " Its output:" + Environment.NewLine + Output);
        }

        // Awaited again to return its value or rethrow its own exception.
        return await task;
    }

    public bool WaitForExit(TimeSpan timeout, out int exitCode)
    {
        var exited = process.WaitForExit(timeout);
        // -1 stands for a process still running when the wait ran out.
        exitCode = exited ? process.ExitCode : -1;
        return exited;
    }

    public static int FreePort()
    {
        // Port 0 lets the OS pick a free port, which is released again so that the caller can bind
        // it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            // Kills the whole process tree, then waits at most ten seconds before disposing.
            process.Kill(true);
            process.WaitForExit(10_000);
        }
        process.Dispose();
    }
}
