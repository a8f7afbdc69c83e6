using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Encryption;
using Xunit;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// The installer's check: the adapter is run with --validate on an encrypted file of initialization actions and
/// writes its encrypted verdict, without any server.
/// </summary>
[Collection(AdapterTestCollection.Name)]
public class OnvifValidationTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("onvif-validate-").FullName;
    /// <summary>
    /// A fresh 32-byte key per test; the adapter gets it as Base64 and must use it to read the
    /// input and encrypt the verdict.
    /// </summary>
    private readonly byte[] key = RandomNumberGenerator.GetBytes(32);

    [Fact]
    public void ValidateLoadsTheDefinitionsAndWritesAValidResult()
    {
        using var camera = new CameraStandIn();
        var protector = new NgAESDataProtector("secure pa validation data", key);
        var input = Path.Combine(folder, "input.dat");
        // The out folder is not created here, so a passing test shows the adapter creates it.
        var output = Path.Combine(folder, "out", "result.dat");
        var actions = new JsonObject
        {
            ["InitActions"] = new JsonArray(new JsonObject { ["ApiId"] = OnvifDefinitions.ApiId, ["Resource"] = OnvifDefinitions.InitializeResource(OnvifDefinitions.Camera(camera)) })
        };
        File.WriteAllText(input, protector.Encrypt(actions.ToJsonString()));

        using var adapter = OnvifAdapterHost.Start("--validate", "--validate_inputFilePath", input, "--validate_outputFilePath", output, "--validate_encryptionKey", Convert.ToBase64String(key));
        // Returns false if the adapter is still running after 60 seconds; its output is then the
        // failure message.
        Assert.True(adapter.WaitForExit(TimeSpan.FromSeconds(60), out var exitCode), adapter.Output);

        Assert.True(exitCode == 0 && File.Exists(output), adapter.Output);
        var result = JsonNode.Parse(protector.Decrypt(File.ReadAllText(output))!)!;
        Assert.True(result["IsValid"]!.GetValue<bool>(), adapter.Output);
    }

    /// <summary>
    /// Recursive, so the input file and the out folder go too.
    /// </summary>
    public void Dispose() => Directory.Delete(folder, true);
}
