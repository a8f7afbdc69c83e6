using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Protocols.Stacks.MqttRpc;
using Dratavo.Connect.Protocols.Tests;
using Xunit;

namespace Dratavo.Connect.Protocols.MqttRpc.Tests;

/// <summary>
/// The installer's cluster check: the adapter is run with --validate on an encrypted file of initialization actions
/// and writes its encrypted verdict, without any server.
/// </summary>
[Collection(AdapterTestCollection.Name)]
public class MqttRpcValidationTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, which Dispose deletes.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("mqttrpc-validate-").FullName;
    /// <summary>
    /// A 32-byte random key, passed to the adapter in Base64, encrypts both the input and the
    /// verdict.
    /// </summary>
    private readonly byte[] key = RandomNumberGenerator.GetBytes(32);

    [Fact]
    public void ValidateLoadsTheDefinitionsAndWritesAValidResult()
    {
        var (exitCode, result, output) = Validate((ZebraDefinitions.ApiId, null));

        // Exit code and IsValid are checked separately; the output explains either failure.
        Assert.True(exitCode == 0, output);
        Assert.True(result["IsValid"]!.GetValue<bool>(), output);
    }

    [Fact]
    public void ValidateRejectsAnMqttServerOnALoopbackAddress()
    {
        // A loopback address must be refused even with a valid port, and the error must name the
        // reason.
        var (exitCode, result, _) = Validate((ZebraDefinitions.ApiId, new MqttRpcSettings { ApiIpAddress = "localhost", Port = 1883 }));

        Assert.NotEqual(0, exitCode);
        Assert.False(result["IsValid"]!.GetValue<bool>());
        Assert.Contains("loopback", result["ErrorInfo"]!.GetValue<string>());
    }

    /// <summary>
    /// Two APIs on one MQTT server, registered by the machine's name: the validator initializes them in parallel and
    /// each must reach the server.
    /// </summary>
    [Fact]
    public void ValidateConnectsTwoApisToTheirMqttServer()
    {
        // The broker listens on all addresses because the APIs reach it by machine name rather
        // than through loopback.
        using var broker = new Mosquitto(allAddresses: true);
        var server = new MqttRpcSettings { ApiIpAddress = Dns.GetHostName(), Port = broker.Port };

        var (exitCode, result, output) = Validate((ZebraDefinitions.ApiId, server), ("zebra-json-rpc-2", server));

        Assert.True(exitCode == 0, output);
        Assert.True(result["IsValid"]!.GetValue<bool>(), result["ErrorInfo"] + output);
    }

    private (int exitCode, JsonNode result, string output) Validate(params (string apiId, MqttRpcSettings server)[] apis)
    {
        // The adapter must decrypt with the same purpose string and key, or neither side can read
        // the other's file.
        var protector = new NgAESDataProtector("secure pa validation data", key);
        var input = Path.Combine(folder, "input.dat");
        // The out folder does not exist yet, so the adapter has to create it before writing the
        // verdict.
        var output = Path.Combine(folder, "out", "result.dat");
        var actions = new JsonObject
        {
            ["InitActions"] = new JsonArray(apis.Select(a => (JsonNode)new JsonObject { ["ApiId"] = a.apiId, ["Resource"] = ZebraDefinitions.InitializeResource(a.server) }).ToArray())
        };
        File.WriteAllText(input, protector.Encrypt(actions.ToJsonString()));

        using var adapter = MqttAdapterHost.Start("--validate", "--validate_inputFilePath", input, "--validate_outputFilePath", output, "--validate_encryptionKey", Convert.ToBase64String(key));
        // Sixty seconds bounds the run. On a timeout, the adapter's output becomes the failure
        // message.
        Assert.True(adapter.WaitForExit(TimeSpan.FromSeconds(60), out var exitCode), adapter.Output);
        Assert.True(File.Exists(output), adapter.Output);
        return (exitCode, JsonNode.Parse(protector.Decrypt(File.ReadAllText(output))!)!, adapter.Output);
    }

    public void Dispose() => Directory.Delete(folder, true);
}
