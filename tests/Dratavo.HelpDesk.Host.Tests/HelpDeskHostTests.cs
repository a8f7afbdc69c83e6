using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.HelpDesk.Host.Tests
{
    public class HelpDeskHostTests : IClassFixture<HelpDeskHost>
    {
        private static readonly object Admin = new { SystemAdmin = "true", unique_name = "admin", UserId = "7" };
        private readonly HelpDeskHost _host;

        public HelpDeskHostTests(HelpDeskHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task HostStartsConfiguredServicesOnItsPortAndStopsOnEnter()
        {
            using var host = new HelpDeskHost();
            using (var anonymous = host.Client(null))
            {
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync(host.BaseUri("system") + "services")).StatusCode);
                Assert.Equal("\"pong\"", await anonymous.GetStringAsync(host.BaseUri("echo") + "ping"));
            }

            host.Process.StandardInput.WriteLine();

            Assert.True(host.Process.WaitForExit(30000), host.Output);
            host.Process.WaitForExit(); // the timed wait does not wait for the redirected output to be read to its end
            Assert.Equal(0, host.Process.ExitCode);
            Assert.Contains("Service system stopped", host.Output);
            using var client = host.Client(null);
            await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync(host.BaseUri("echo") + "ping"));
        }

        [Fact]
        public async Task ServiceManagerListsStopsAndStartsServices()
        {
            using var admin = _host.Client(Admin);
            using var anonymous = _host.Client(null);
            string services = _host.BaseUri("system") + "services";

            var listed = JsonDocument.Parse(await admin.GetStringAsync(services)).RootElement.EnumerateArray()
                .ToDictionary(s => s.GetProperty("serviceId").GetString(), s => s.GetProperty("serviceStatus").GetString());
            Assert.Equal("Started", listed["system"]);
            Assert.Equal("Started", listed["echo"]);

            Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsync(services + "/echo/stop", null)).StatusCode);
            Assert.Contains("\"serviceStatus\":\"Stopped\"", await admin.GetStringAsync(services + "/echo"));
            Assert.NotEqual(HttpStatusCode.OK, (await anonymous.GetAsync(_host.BaseUri("echo") + "ping")).StatusCode);

            Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsync(services + "/echo/start", null)).StatusCode);
            Assert.Contains("\"serviceStatus\":\"Started\"", await admin.GetStringAsync(services + "/echo"));
            Assert.Equal("\"pong\"", await anonymous.GetStringAsync(_host.BaseUri("echo") + "ping"));
        }

        [Theory]
        [InlineData("none", HttpStatusCode.Unauthorized)]
        [InlineData("foreign key", HttpStatusCode.Unauthorized)]
        [InlineData("no SystemAdmin claim", HttpStatusCode.Forbidden)]
        [InlineData("unknown service", HttpStatusCode.NotFound)]
        public async Task ServiceManagerNeedsAValidSystemAdminTokenAndAKnownService(string caller, HttpStatusCode expected)
        {
            using HttpClient client = caller switch
            {
                "none" => _host.Client(null),
                "foreign key" => _host.Client(Admin, RandomNumberGenerator.GetBytes(32)),
                "no SystemAdmin claim" => _host.Client(new { unique_name = "tech", UserId = "8" }),
                _ => _host.Client(Admin)
            };
            string service = caller == "unknown service" ? "nosuchservice" : "echo";

            var response = await client.PostAsync(_host.BaseUri("system") + "services/" + service + "/stop", null);

            Assert.Equal(expected, response.StatusCode);
            using var admin = _host.Client(Admin);
            Assert.Contains("\"Started\"", await admin.GetStringAsync(_host.BaseUri("system") + "services/echo"));
        }

        /// <summary>
        /// A message posted to a service's Messaging/Receive as RestMessenger posts it reaches the service's subscribers
        /// (the system service's ApiClient.Created handler answers Completed = 1); a name nobody subscribed to stays
        /// NotRead (0), and a token without the Service=Messaging claim is refused.
        /// </summary>
        [Theory]
        [InlineData("ApiClient.Created", "Messaging", HttpStatusCode.OK, 1)]
        [InlineData("Ticket.Created", "Messaging", HttpStatusCode.OK, 0)]
        [InlineData("ApiClient.Created", null, HttpStatusCode.Forbidden, -1)]
        public async Task ReceivedMessageGoesToTheServicesSubscribers(string name, string service, HttpStatusCode expected, int expectedStatus)
        {
            using var client = _host.Client(service == null ? Admin : new { Service = service });

            var response = await client.PostAsync(_host.BaseUri("system") + "Messaging/Receive",
                new StringContent("{\"Id\":\"" + Guid.NewGuid() + "\",\"Name\":\"" + name + "\",\"Content\":{}}", Encoding.UTF8, "application/json"));

            Assert.Equal(expected, response.StatusCode);
            if (expected == HttpStatusCode.OK)
            {
                Assert.Equal(expectedStatus, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("Status").GetInt32());
            }
        }

        [Fact]
        public async Task ApiClientRegistrationIsRefusedWhileTheLicenseIsNotActive()
        {
            using var admin = _host.Client(Admin);

            var response = await admin.PostAsync(_host.BaseUri("system") + "apiClients",
                new StringContent("{\"name\":\"crm\",\"redirectUri\":\"https://crm.example/callback\"}", Encoding.UTF8, "application/json"));

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Contains("License is Inactive", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task LogControllerReadsTheLogFileOfAnAppender()
        {
            using var admin = _host.Client(Admin);
            string logs = _host.BaseUri("system") + "logs";

            var appender = JsonDocument.Parse(await admin.GetStringAsync(logs)).RootElement.EnumerateArray().Single();
            Assert.Equal("HelpDeskLog", appender.GetProperty("Name").GetString());
            Assert.Equal(_host.LogFile, appender.GetProperty("File").GetString());

            var entries = JsonDocument.Parse(await admin.GetStringAsync(logs + "/HelpDeskLog?maxEntries=5&filter=Level:INFO,Logger:Dratavo.HelpDesk.Hosting.Console.Program")).RootElement;
            Assert.Equal("Starting service hosting", entries.EnumerateArray().Single().GetProperty("Message").GetString());
        }

        [Fact]
        public async Task LogEntriesComeNewestFirstUpToMaxEntriesAndAnUnknownAppenderIsNotFound()
        {
            using var admin = _host.Client(Admin);
            string logs = _host.BaseUri("system") + "logs";

            var entries = JsonDocument.Parse(await admin.GetStringAsync(logs + "/HelpDeskLog?maxEntries=2")).RootElement.EnumerateArray()
                .Select(e => e.GetProperty("Date").GetString()).ToList();
            Assert.Equal(2, entries.Count);
            Assert.True(string.CompareOrdinal(entries[0], entries[1]) >= 0);
            Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync(logs + "/NoSuchAppender")).StatusCode);
        }
    }
}
