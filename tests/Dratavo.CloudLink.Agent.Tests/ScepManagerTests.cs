using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dratavo.CertificateManagement;
using Dratavo.CertificateManagement.Model;
using Dratavo.NetCore.X509;
using Xunit;

namespace Dratavo.CloudLink.Agent.Tests
{
    /// <summary>
    /// Runs the SCEP manager against an in-process HTTP endpoint on loopback, so the exact URLs it
    /// sends can be checked.
    /// </summary>
    public class ScepManagerTests
    {
        private static readonly X509Certificate2 CaCertificate = X509Factory.CreateDefaultBuilder("scep-ca").BuildSelfSignedRsa();

        /// <summary>A SCEP service stand-in on 127.0.0.1 answering GetCACert with one DER certificate; it records the queries.</summary>
        private static async Task<(WebApplication, Uri, List<string>)> StartScepAsync()
        {
            // Holds the path and query of every request, in order of arrival.
            var queries = new List<string>();
            // An empty content root: the broker (referenced for the agent test) copies its appsettings.json beside the tests.
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = System.IO.Directory.CreateTempSubdirectory().FullName });
            builder.Logging.ClearProviders();
            // Port 0 lets the system pick a free port; the real address is read back after start.
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0));
            var app = builder.Build();
            app.Run(async context =>
            {
                queries.Add(context.Request.Path + context.Request.QueryString);
                // Any request that is not GetCACert, including a bare GET, is answered with 400.
                if (context.Request.Query["operation"] != "GetCACert")
                {
                    context.Response.StatusCode = 400;
                    return;
                }

                context.Response.ContentType = "application/x-x509-ca-cert";
                // The body is the raw DER bytes of a single certificate.
                await context.Response.Body.WriteAsync(CaCertificate.RawData);
            });
            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            // The manager is given the full service path and appends its own query.
            return (app, new Uri(address + "/scep/pkiclient.exe"), queries);
        }

        [Fact]
        public async Task CaCertificatesOfTheProfileAreFetchedFromTheScepService()
        {
            var (app, url, queries) = await StartScepAsync();
            await using (app)
            {
                var manager = new GenericScepCertificationAuthorityManager("devices", new GenericScepConfiguration { ServiceUrl = url });

                var certificates = manager.GetCACertificates();

                Assert.Equal(CaCertificate.Thumbprint, Assert.Single(certificates).Thumbprint);
                // The profile name given to the manager is sent as the message parameter.
                Assert.Equal(new[] { "/scep/pkiclient.exe?operation=GetCACert&message=devices" }, queries);
                // A bare GET is refused with 400, which still proves the service answers.
                Assert.True(manager.TestConnection());
            }
        }

        [Fact]
        public void ChallengeIsSentOnlyWhenStaticChallengesAreOn()
        {
            // Nothing listens on port 1 here, so TestConnection below returns false.
            var url = new Uri("http://127.0.0.1:1/scep");
            // A StaticChallenge alone is not returned; UseStaticChallenge must also be true.
            Assert.Null(new GenericScepCertificationAuthorityManager("p", new GenericScepConfiguration { ServiceUrl = url, StaticChallenge = "s3cret" }).GetScepPasswordChallenge());
            Assert.Equal("s3cret", new GenericScepCertificationAuthorityManager("p", new GenericScepConfiguration { ServiceUrl = url, UseStaticChallenge = true, StaticChallenge = "s3cret" }).GetScepPasswordChallenge());
            Assert.False(new GenericScepCertificationAuthorityManager("p", new GenericScepConfiguration { ServiceUrl = url }).TestConnection());
        }

        [Fact]
        public void UnresolvedSubjectReferenceIsRefusedBeforeAnyRequest()
        {
            var manager = new GenericScepCertificationAuthorityManager("p", new GenericScepConfiguration { ServiceUrl = new Uri("http://127.0.0.1:1/scep") });
            var template = new CertificateTemplate { SubjectTemplate = "CN=%UserName%,OU=%Department%", KeySize = 2048 };

            // Department has no value, so %Department% stays unresolved and the manager throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => manager.GetCertificate(template, new Dictionary<string, string> { ["UserName"] = "jdoe" }));
        }
    }
}
