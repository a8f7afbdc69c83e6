using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Newtonsoft.Json;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Heartbeat;
using Dratavo.CloudLink.Abstractions.Transport;
using Dratavo.CloudLink.Broker.Tests;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.NetCore.X509;
using Dratavo.NetCore.X509.Abstractions;
using Dratavo.NetStandard.Json;
using Dratavo.NetStandard.X509Certificates;
using Xunit;

namespace Dratavo.CloudLink.Agent.Tests
{
    /// <summary>
    /// The agent program (032) and the broker program (069) run as processes from this output folder;
    /// the test is the cloud side that sends the agent a Ping through the broker.
    /// </summary>
    public sealed class AgentProgramTests
    {
        /// <summary>
        /// One serializer serves both directions, so what ExchangeAsync writes, Read can turn back
        /// into objects.
        /// </summary>
        private static readonly JsonBinarySerializer Json = new JsonBinarySerializer();

        /// <summary>The cloud side of the broker: sends a request to the agent and reads the agent's answer.</summary>
        internal sealed class CloudSide(Messenger.MessengerClient cloud, CryptographyCertificates brokerView, string token)
        {
            /// <summary>
            /// The request is serialized, then signed and encrypted with brokerView. The attributes
            /// carry the routing: To names the agent and DeliveryType is AnyNode.
            /// </summary>
            public async Task<ProtoMessage> ExchangeAsync<TRequest>(string action, TRequest request)
            {
                var message = new ProtoMessage { Payload = ByteString.CopyFrom(brokerView.SignEncrypt(Json.Serialize(new TransportRequest<TRequest> { Action = action, Request = request }))) };
                message.Attributes.Add("To", BrokerEnvironment.AgentIdentifier);
                message.Attributes.Add("DeliveryType", RequestDeliveryType.AnyNode.ToString());
                message.Attributes.Add("MessageId ", Guid.NewGuid().ToString("N"));
                // The bearer token goes with each call as gRPC metadata, outside the signed
                // payload.
                return await cloud.ExchangeMessagesAsync(message, new Metadata { { "authorization", "Bearer " + token } });
            }

            /// <summary>
            /// This undoes ExchangeAsync in reverse order: decrypt and check the signature first,
            /// then deserialize into the expected response type.
            /// </summary>
            public TransportResponse<TResponse> Read<TResponse>(ProtoMessage answer) =>
                (TransportResponse<TResponse>)Json.Deserialize(typeof(TransportResponse<TResponse>), brokerView.DecryptCheckSignature(answer.Payload.ToByteArray()));
        }

        /// <summary>
        /// The Ping wait inside WithAgentAsync is the whole test, so the follow-up does nothing.
        /// </summary>
        [Fact]
        public Task AgentConnectsToTheBrokerAndAnswersAPing() => WithAgentAsync(_ => Task.CompletedTask);

        /// <summary>
        /// Starts the broker and the agent, waits until the agent answers a Ping through the broker,
        /// then lets <paramref name="then"/> send the agent further requests.
        /// </summary>
        internal static async Task WithAgentAsync(Func<CloudSide, Task> then)
        {
            using var broker = new BrokerEnvironment();
            // The broker's TLS certificate is the root the agent looks for in LocalMachine\Root by
            // subject "CloudLink" (appsettings BrokerRootCertificate); off Windows that store is the
            // OpenSSL trust file named by SSL_CERT_FILE.
            var builder = new SubjectAlternativeNameBuilder();
            builder.AddIpAddress(IPAddress.Loopback);
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=CloudLink Test Broker", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(builder.Build());
            // Validity starts a day back, so a small clock difference cannot make the certificate
            // not yet valid.
            using var tls = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            File.WriteAllBytes(Path.Combine(broker.Folder, "broker.pfx"), tls.Export(X509ContentType.Pfx));
            var trust = Path.Combine(broker.Folder, "trust.pem");
            // The PEM copy is both the agent's trust file (SSL_CERT_FILE) and the root the test's
            // own gRPC channel trusts.
            File.WriteAllText(trust, tls.ToPemCertificateText());

            var agentSigning = X509Factory.CreateDefaultBuilder("agent-signing").BuildSelfSignedRsa();
            var agentEncryption = X509Factory.CreateDefaultBuilder("agent-encryption").BuildSelfSignedRsa();
            var clientSigning = X509Factory.CreateDefaultBuilder("client-signing").BuildSelfSignedRsa();
            var clientEncryption = X509Factory.CreateDefaultBuilder("client-encryption").BuildSelfSignedRsa();
            var data = new CloudLinkAgentConfigurationData
            {
                AgentIdentifier = BrokerEnvironment.AgentIdentifier,
                AgentName = BrokerEnvironment.AgentIdentifier,
                Application = "Connect",
                AgentClientId = BrokerEnvironment.AgentClientId,
                AgentClientSecret = BrokerEnvironment.AgentClientSecret,
                Scope = BrokerEnvironment.Audience,
                AuthorizationEndpoint = $"https://127.0.0.1:{broker.Port}/connect/token",
                BrokerEndpoint = $"https://127.0.0.1:{broker.Port}",
            };
            // The agent's own pairs go in as PFX with their private keys and passwords. The client
            // pairs go in only as public certificates (RawData).
            data.Certificates.Add("config-1", new CloudLinkAgentConfigurationCertificates
            {
                AgentSigningCertificate = Convert.ToBase64String(agentSigning.Export(X509ContentType.Pfx, "p1")),
                AgentSigningCertificatePassword = "p1",
                AgentEncryptionCertificate = Convert.ToBase64String(agentEncryption.Export(X509ContentType.Pfx, "p2")),
                AgentEncryptionCertificatePassword = "p2",
                ClientSigningCertificate = Convert.ToBase64String(clientSigning.RawData),
                ClientEncryptionCertificate = Convert.ToBase64String(clientEncryption.RawData),
            });
            // The program with the files its deps.json names, in a folder of its own (this output folder also holds
            // the broker's Serilog plug-ins, which Serilog's settings reader would find and fail to load).
            var agentFolder = Directory.CreateDirectory(Path.Combine(broker.Folder, "agent")).FullName;
            // The first entry under "targets" is the single target the test was built for. Paths
            // under runtimes/ keep their folders, and every other file sits flat in the output
            // folder. Files listed but absent from the output are skipped.
            var deps = Path.Combine(AppContext.BaseDirectory, "Dratavo.CloudLink.GrpcServer.deps.json");
            foreach (var library in JsonDocument.Parse(File.ReadAllText(deps)).RootElement.GetProperty("targets").EnumerateObject().First().Value.EnumerateObject())
            {
                foreach (var files in library.Value.EnumerateObject().Where(p => p.Name is "runtime" or "native" or "runtimeTargets"))
                {
                    foreach (var file in files.Value.EnumerateObject().Select(f => f.Name))
                    {
                        var local = file.StartsWith("runtimes/") ? file : Path.GetFileName(file);
                        var source = Path.Combine(AppContext.BaseDirectory, local);
                        if (File.Exists(source))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(agentFolder, local))!);
                            File.Copy(source, Path.Combine(agentFolder, local), true);
                        }
                    }
                }
            }
            // dotnet needs the program's dll, deps.json and runtimeconfig.json side by side to
            // launch it.
            foreach (var file in new[] { "Dratavo.CloudLink.GrpcServer.dll", "Dratavo.CloudLink.GrpcServer.deps.json", "Dratavo.CloudLink.GrpcServer.runtimeconfig.json" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(agentFolder, file), true);
            }

            // The program reads Dratavo.CloudLink.GrpcServer.dll.config beside itself, and appsettings.json from its working folder.
            File.WriteAllText(Path.Combine(agentFolder, "Dratavo.CloudLink.GrpcServer.dll.config"), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""outbound"" type=""Dratavo.CloudLinkAgent.NetCore.AppConfig.BrokerConfigurationSection, Dratavo.CloudLinkAgent.NetCore"" />
    <section name=""transport"" type=""Dratavo.CloudLinkAgent.NetCore.AppConfig.TransportConfigurationSection, Dratavo.CloudLinkAgent.NetCore"" />
  </configSections>
  <outbound><brokers><add name=""{BrokerEnvironment.AgentIdentifier}"" value=""{Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)))}"" /></brokers></outbound>
  <transport DelayBetweenReconnects=""00:00:01"" KeepAliveTimeInMs=""30000"" KeepAliveTimeoutInMs=""10000"" MaxPingsWithoutData=""0"" />
</configuration>");
            // A free port keeps the agent's own HTTP listener from clashing with the broker or
            // another run.
            File.WriteAllText(Path.Combine(agentFolder, "appsettings.json"), $"{{\"Urls\":\"http://127.0.0.1:{BrokerEnvironment.FreePort()}\",\"BrokerRootCertificate\":\"CloudLink\",\"Serilog\":{{\"Using\":[\"Serilog.Sinks.Console\"],\"WriteTo\":[{{\"Name\":\"Console\"}}]}}}}");

            using var brokerProcess = broker.StartBroker(broker.CreateSettings(), "Authorization", "AuthorizationService", "Proxy", "DiscoveryService");
            // Both streams are redirected and read asynchronously; an unread pipe can fill up and
            // block the child.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = agentFolder, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(agentFolder, "Dratavo.CloudLink.GrpcServer.dll"));
            start.ArgumentList.Add(BrokerEnvironment.AgentIdentifier);
            // This points the agent's OpenSSL trust at the test broker certificate only.
            start.Environment["SSL_CERT_FILE"] = trust;
            using var agent = Process.Start(start)!;
            var output = new StringBuilder();
            // The handlers are attached before BeginOutputReadLine/BeginErrorReadLine, so no early
            // line is lost. Data is null at end of stream, which appends an empty line.
            agent.OutputDataReceived += (_, e) => output.Append(e.Data).Append('\n');
            agent.ErrorDataReceived += (_, e) => output.Append(e.Data).Append('\n');
            agent.BeginOutputReadLine();
            agent.BeginErrorReadLine();
            try
            {
                var token = await broker.GetToken();
                var channel = new Channel($"127.0.0.1:{broker.Port}", new SslCredentials(tls.ToPemCertificateText()));
                var cloud = new Messenger.MessengerClient(channel);
                var cloudSide = new CloudSide(cloud, new CryptographyCertificates(clientSigning, agentEncryption, agentSigning, clientEncryption), token);
                ProtoMessage answer = null;
                // On the first pass answer is null, which counts as not delivered. There are at
                // most 150 tries, 200 ms apart after the first, so about 30 s plus call time. The
                // loop stops early once delivered or once the agent process has exited.
                for (var i = 0; i < 150 && answer?.Attributes["DeliveryResult"] != DeliveryResult.Delivered.ToString() && !agent.HasExited; i++)
                {
                    if (answer != null) await Task.Delay(200);
                    answer = await cloudSide.ExchangeAsync(RemoteAction.GetName<IHeartbeatService, VoidRequest, VoidResponse>(x => x.Ping), new VoidRequest());
                }

                // On failure the message carries the output of both processes.
                Assert.True(answer?.Attributes["DeliveryResult"] == DeliveryResult.Delivered.ToString(), "No answer from the agent: " + output + broker.Output);
                // The agent runs on this machine, so the answering node must report this machine's
                // name.
                Assert.Equal(Environment.MachineName, answer.Attributes["NodeId"]);
                Assert.Null(cloudSide.Read<VoidResponse>(answer).Exception);
                await then(cloudSide);
                await channel.ShutdownAsync();
            }
            finally
            {
                // This runs on success and failure alike. Kill(true) ends the whole process tree,
                // and the waits make sure both processes are gone before the using declarations
                // dispose the broker and the certificate.
                agent.Kill(true);
                agent.WaitForExit();
                brokerProcess.Kill(true);
                brokerProcess.WaitForExit();
            }
        }
    }
}
