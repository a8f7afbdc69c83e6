using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.NetStandard.Abstractions.Cryptography;
using Dratavo.NetStandard.Cryptography;
using Dratavo.Tests.StandIns;

namespace Dratavo.CloudLink.Broker.Tests;

/// <summary>
/// The AWS parameter store stand-in (stubs/AwsParameterStore, reached through AWS_ENDPOINT_URL_SSM) holding
/// the key that protects the broker's secrets, the certificates, and a settings file in a fresh folder.
/// </summary>
public sealed class BrokerEnvironment : IDisposable
{
    /// <summary>
    /// The broker's test authorization service accepts these, as CreateSettings configures it;
    /// GetToken uses them by default.
    /// </summary>
    public const string AgentClientId = "agent-client";
    public const string AgentClientSecret = "agent-secret";
    public const string AgentIdentifier = "agent1";
    public const string Audience = "cloudlink";

    /// <summary>
    /// One key for every environment: the endpoint variable of this process is shared by them all.
    /// </summary>
    private static readonly string Key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// The key is served under "broker-key", the Name given in the Aws section of the settings.
    /// </summary>
    private readonly StandIn _parameterStore = new("AwsParameterStore", $$"""{ "Parameters": { "broker-key": "{{Key}}" } }""");

    public BrokerEnvironment()
    {
        Folder = Directory.CreateTempSubdirectory("broker-test").FullName;
        ParameterStoreUrl = _parameterStore.Url;
        // Must be set before Protector is created, since the provider reaches the store through
        // this variable. It is process-wide, so a later environment replaces it; that is why Key
        // is shared.
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SSM", ParameterStoreUrl);
        // Uses the same region, name and store as the broker's Aws settings, so anything protected
        // here can be decrypted by the broker.
        Protector = CryptoProviderFactory.CreateCloudCryptoProvider("us-east-1", "broker-key", "id", "secret", false);

        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Valid from a day back so that small clock differences cannot make it not yet valid.
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        // Written without a password; the Kestrel settings refer to it by a relative path, which
        // is looked up in Folder, the broker's content root.
        File.WriteAllBytes(Path.Combine(Folder, "broker.pfx"), certificate.Export(X509ContentType.Pfx));
        TokenCertificatePath = Path.Combine(Folder, "token.pfx");
        // The same certificate, password-protected, signs and validates tokens. Its path and
        // password are stored only in protected form.
        File.WriteAllBytes(TokenCertificatePath, certificate.Export(X509ContentType.Pfx, "token-password"));
        // Chosen once, so the Kestrel URL, the token Authority and every client built here use the
        // same port.
        Port = FreePort();
    }

    public string Folder { get; }

    public string ParameterStoreUrl { get; }

    public string TokenCertificatePath { get; }

    public int Port { get; }

    public ICryptoProvider Protector { get; }

    public string Protect(string text) => Protector.EncryptText(text);

    public JsonObject CreateSettings()
    {
        // Used twice below; a JsonNode can have only one parent, hence DeepClone at each use.
        var certificate = new JsonObject { ["Certificate"] = Protect(TokenCertificatePath), ["Password"] = Protect("token-password") };
        // Connect Timeout=1 makes any database access fail within a second instead of stalling the
        // broker.
        return new JsonObject
        {
            ["Kestrel"] = new JsonObject
            {
                ["Endpoints"] = new JsonObject
                {
                    ["https"] = new JsonObject
                    {
                        ["Url"] = $"https://127.0.0.1:{Port}",
                        ["Protocols"] = "Http1AndHttp2",
                        ["Certificate"] = new JsonObject { ["Path"] = "broker.pfx" },
                    },
                },
            },
            ["Aws"] = new JsonObject { ["Region"] = "us-east-1", ["Name"] = "broker-key", ["ClientId"] = "id", ["ClientSecret"] = "secret", ["AwsProfile"] = "false" },
            ["ProxyConfiguration"] = new JsonObject { ["BlockedConnectionsFilePath"] = Path.Combine(Folder, "blocked.json") },
            ["DatabaseConfiguration"] = new JsonObject { ["ConnectionString"] = Protect("Server=127.0.0.1;Database=MobiControlDB;User ID=sa;Password=x;Connect Timeout=1") },
            ["AuthorizationConfiguration"] = new JsonObject { ["Authority"] = $"https://127.0.0.1:{Port}", ["Audience"] = Audience, ["TokenSignatureValidationCertificate"] = certificate.DeepClone() },
            ["AuthorizationServiceConfiguration"] = new JsonObject { ["Audience"] = Audience, ["TokenSigningCertificate"] = certificate.DeepClone() },
            ["TestAuthorizationServiceConfiguration"] = new JsonObject { ["Enabled"] = true, ["ClientId"] = AgentClientId, ["ClientSecret"] = AgentClientSecret, ["Name"] = AgentIdentifier },
            ["DiscoveryServiceConfiguration"] = new JsonObject { ["Enabled"] = false },
            ["HealthCheckConfiguration"] = new JsonObject { ["Name"] = "CloudLinkBroker", ["Endpoint"] = "/health" },
        };
    }

    /// <summary>
    /// Starts the broker program with the given modules and waits until it answers on its port.
    /// </summary>
    public Process StartBroker(JsonObject settings, params string[] modules)
    {
        // Rewritten on every start; the broker reads it only when it starts.
        File.WriteAllText(Path.Combine(Folder, "appsettings.json"), settings.ToJsonString());
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Dratavo.CloudLink.Broker.dll"));
        foreach (var module in modules)
        {
            start.ArgumentList.Add(module);
        }

        start.Environment["AWS_ENDPOINT_URL_SSM"] = ParameterStoreUrl;
        // WebHostBuilder reads appsettings.json from its content root, by default the program folder.
        start.Environment["ASPNETCORE_CONTENTROOT"] = Folder;
        var process = Process.Start(start)!;
        // Both streams are kept so that a failed start can report them.
        process.OutputDataReceived += (_, e) => Output.Append(e.Data).Append('\n');
        process.ErrorDataReceived += (_, e) => Output.Append(e.Data).Append('\n');
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // Up to 300 attempts 100 ms apart, about 30 seconds. It stops early if the process exits,
        // then throws with the captured output.
        for (var i = 0; i < 300 && !process.HasExited; i++)
        {
            try
            {
                using var tcp = new TcpClient();
                // An accepted TCP connection counts as started; TLS and HTTP are not checked here.
                tcp.Connect(IPAddress.Loopback, Port);
                return process;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }

        throw new InvalidOperationException("The broker did not start: " + Output);
    }

    public StringBuilder Output { get; } = new();

    public HttpClient CreateHttpClient() => new(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator })
    {
        BaseAddress = new Uri($"https://127.0.0.1:{Port}"),
    };

    public async Task<string> GetToken(string clientId = AgentClientId, string secret = AgentClientSecret)
    {
        using var client = CreateHttpClient();
        // Client id and secret go in a Basic header, as the client_credentials grant allows.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{clientId}:{secret}")));
        var response = await client.PostAsync("/connect/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "client_credentials", ["scope"] = Audience }));
        response.EnsureSuccessStatusCode();
        // Throws if the answer has no access_token.
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString()!;
    }

    public static int FreePort() => StandIn.FreePort();

    public void Dispose()
    {
        _parameterStore.Dispose();
        try
        {
            // Files may still be held open; the IOException is ignored so Dispose never throws.
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
