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
using Dratavo.Cryptography.Est;
using Xunit;

namespace Dratavo.CloudLink.Agent.Tests
{
    public class EjbcaManagerTests
    {
        /// <summary>An EJBCA stand-in on 127.0.0.1 recording the paths it is asked for.</summary>
        private static async Task<(WebApplication, Uri, List<string>)> StartEjbcaAsync()
        {
            var paths = new List<string>();
            // An empty content root: the broker (referenced for the agent test) copies its appsettings.json beside the tests.
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = System.IO.Directory.CreateTempSubdirectory().FullName });
            builder.Logging.ClearProviders();
            // Port 0 lets the system pick a free port; the real address is read back only after
            // StartAsync.
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0));
            var app = builder.Build();
            app.Run(context =>
            {
                paths.Add(context.Request.Path.Value);
                // Only the status path answers 200, and every request path is recorded, so the
                // test shows which endpoint TestConnection asked for.
                context.Response.StatusCode = context.Request.Path.Value == "/ejbca/ejbca-rest-api/v1/certificate/status" ? 200 : 404;
                return Task.CompletedTask;
            });
            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return (app, new Uri(address + "/"), paths);
        }

        private static EjbcaCertificationAuthorityManager Manager(Uri url, EjbcaRaAuthenticationType authentication, string user = null) =>
            new EjbcaCertificationAuthorityManager(
                new EstConfiguration { ServiceUrl = url, Alias = "devices", AuthenticationType = authentication, UserName = user, Password = user == null ? null : "secret" },
                null,
                new Dratavo.Cryptography.Implementation.Est.EstClientFactory().GetClient(new Uri("https://127.0.0.1:1"), "devices"));

        [Fact]
        public async Task TestConnectionAsksTheEjbcaStatusApi()
        {
            var (app, url, paths) = await StartEjbcaAsync();
            await using (app)
            {
                Assert.True(Manager(url, EjbcaRaAuthenticationType.Basic, "ra").TestConnection());
                // Exactly one request is expected: the status call and nothing else.
                Assert.Equal(new[] { "/ejbca/ejbca-rest-api/v1/certificate/status" }, paths);
            }
        }

        [Fact]
        public void EnrollmentIsRefusedBeforeAnyRequestWhenItCannotBeComplete()
        {
            var template = new CertificateTemplate { SubjectTemplate = "CN=%UserName%,O=%Company%", KeySize = 2048 };
            // Nothing listens on port 1; each case has to throw before any request is made.
            var url = new Uri("http://127.0.0.1:1/");

            // A placeholder with no parameter, and basic authentication without credentials.
            Assert.Throws<InvalidOperationException>(() => Manager(url, EjbcaRaAuthenticationType.Basic, "ra")
                .GetCertificate(template, new Dictionary<string, string> { ["UserName"] = "jdoe" }));
            var error = Assert.Throws<InvalidOperationException>(() => Manager(url, EjbcaRaAuthenticationType.Basic)
                .GetCertificate(template, new Dictionary<string, string> { ["UserName"] = "jdoe", ["Company"] = "Dratavo" }));
            Assert.Contains("Username/Password", error.Message);
            Assert.Throws<InvalidOperationException>(() => Manager(url, EjbcaRaAuthenticationType.Certificate)
                .GetCertificate(template, new Dictionary<string, string> { ["UserName"] = "jdoe", ["Company"] = "Dratavo" }));
        }
    }
}
