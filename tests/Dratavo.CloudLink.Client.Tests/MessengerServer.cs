using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Dratavo.CloudLink.Client.Tests
{
    /// <summary>
    /// A broker stand-in for the tests: Kestrel on 127.0.0.1 (HTTP/2 over TLS, as the Grpc.Core
    /// channel of CloudLinkTransportFactory requires) serving the generated Messenger service.
    /// Each unary message goes to Handler; the CA that signed the server certificate is Ca.
    /// </summary>
    internal sealed class MessengerServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private MessengerServer(WebApplication app, X509Certificate2 ca, int port)
        {
            _app = app;
            Ca = ca;
            Uri = new Uri($"https://127.0.0.1:{port}");
        }

        public X509Certificate2 Ca { get; }

        public Uri Uri { get; }

        public Func<ProtoMessage, ServerCallContext, ProtoMessage> Handler { get; set; }

        public static async Task<MessengerServer> StartAsync()
        {
            var (ca, serverCertificate) = CreateCertificates();
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen =>
            {
                listen.Protocols = HttpProtocols.Http2;
                listen.UseHttps(serverCertificate);
            }));
            builder.Services.AddGrpc();
            var holder = new Holder();
            builder.Services.AddSingleton(holder);
            var app = builder.Build();
            app.MapGrpcService<TestMessenger>();
            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            var server = new MessengerServer(app, ca, new Uri(address).Port);
            holder.Server = server;
            return server;
        }

        public async ValueTask DisposeAsync() => await _app.DisposeAsync();

        private static (X509Certificate2, X509Certificate2) CreateCertificates()
        {
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=CloudLink Test CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));

            using var serverKey = RSA.Create(2048);
            var serverRequest = new CertificateRequest("CN=127.0.0.1", serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            serverRequest.CertificateExtensions.Add(names.Build());
            serverRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var issued = serverRequest.Create(ca, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddHours(12), new byte[] { 1, 2, 3, 4 });
            using var withKey = issued.CopyWithPrivateKey(serverKey);
            return (X509CertificateLoader.LoadCertificate(ca.RawData), X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null));
        }

        private sealed class Holder
        {
            public MessengerServer Server { get; set; }
        }

        private sealed class TestMessenger : Messenger.MessengerBase
        {
            private readonly Holder _holder;

            public TestMessenger(Holder holder) => _holder = holder;

            public override Task<ProtoMessage> ExchangeMessages(ProtoMessage request, ServerCallContext context) =>
                Task.FromResult(_holder.Server.Handler(request, context));
        }
    }
}
