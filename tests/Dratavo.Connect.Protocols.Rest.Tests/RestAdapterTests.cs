using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Encryption;
using Xunit;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// The REST adapter program: it connects to the transaction engine (a stub server on 127.0.0.1), and the installer's
/// --validate run writes its verdict without any server.
/// </summary>
[Collection(AdapterTestCollection.Name)]
public class RestAdapterTests : IDisposable
{
    /// <summary>
    /// 60 seconds covers a cold process start plus the TLS connection to the stub.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
    private readonly TestCertificates certs = new();
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder, and Dispose
    /// deletes it.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("rest-validate-").FullName;

    [Fact]
    public async Task AdapterStartsAndIntroducesItselfToTheTransactionEngine()
    {
        int port = RestAdapterHost.FreePort();
        using var transactionEngine = new TransactionEngineStub(certs, port);
        RestAdapterHost.WriteSettings(certs, port);

        using var adapter = RestAdapterHost.Start();
        // AdapterInfo completes once the adapter has introduced itself to the stub.
        var info = await adapter.Await(transactionEngine.AdapterInfo, Wait);

        // Passing the adapter's output as the message makes a failure show its log.
        Assert.True(info.Cid == RestAdapterHost.ComponentId, adapter.Output);
        Assert.Equal("REST", info.PaType);
        Assert.False(adapter.HasExited, adapter.Output);
    }

    [Fact]
    public void ValidateWritesItsEncryptedResultFile()
    {
        var key = RandomNumberGenerator.GetBytes(32);
        var protector = new NgAESDataProtector("secure pa validation data", key);
        var input = Path.Combine(folder, "input.dat");
        // The "out" folder does not exist yet, so the adapter has to create it.
        var output = Path.Combine(folder, "out", "result.dat");
        // An empty InitActions list is enough here. Only a written result with an IsValid entry is
        // checked, not its value.
        File.WriteAllText(input, protector.Encrypt(new JsonObject { ["InitActions"] = new JsonArray() }.ToJsonString()));

        using var adapter = RestAdapterHost.Start("--validate", "--validate_inputFilePath", input, "--validate_outputFilePath", output, "--validate_encryptionKey", Convert.ToBase64String(key));
        Assert.True(adapter.WaitForExit(Wait, out var exitCode), adapter.Output);

        Assert.True(exitCode == 0 && File.Exists(output), adapter.Output);
        var result = JsonNode.Parse(protector.Decrypt(File.ReadAllText(output))!)!;
        Assert.NotNull(result["IsValid"]);
    }

    public void Dispose()
    {
        RestAdapterHost.DeleteSettings();
        Directory.Delete(folder, true);
    }
}
