using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.HelpDesk.Modules.Tests
{
    [Collection(ModuleHostCollection.Name)]
    public class ModuleRouteTests
    {
        private readonly ModuleHost _host;

        public ModuleRouteTests(ModuleHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task WatcherRoutesAnswerUpToTheDatabase()
        {
            string watcher = _host.BaseUri("watcher");
            using (var anonymous = _host.Client(null))
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync(watcher + "1")).StatusCode);
            using (var user = _host.Client(new { unique_name = "user" }))
            {
                var response = await user.GetAsync(watcher + "1");
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                Assert.Contains("The Service claim is required.", await response.Content.ReadAsStringAsync());
            }
            using var service = _host.Client(new { Service = "Watcher" });
            Assert.Equal(HttpStatusCode.BadRequest, (await service.GetAsync(watcher + "?elementId=&elementType=ticket")).StatusCode);
            // Past the checks the watcher is read from SQL Server, which this machine does not run.
            Assert.Equal(HttpStatusCode.InternalServerError, (await service.GetAsync(watcher + "1")).StatusCode);
        }

        [Fact]
        public async Task EmailModuleReceivesMessagesAtItsBaseUri()
        {
            Assert.Contains("Service email started at " + _host.BaseUri("email"), _host.Output);
            // The module has no controller of its own: the framework's message receiver answers at its base URI, and a
            // message nobody in the module subscribed to stays NotRead (0).
            using var messaging = _host.Client(new { Service = "Messaging" });
            var response = await messaging.PostAsync(_host.BaseUri("email") + "Messaging/Receive",
                new StringContent("{\"Id\":\"" + Guid.NewGuid() + "\",\"Name\":\"Ticket.Created\",\"Content\":{}}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"Status\":0", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task HistoryAnswersWithItsLicenceRefusal()
        {
            using var service = _host.Client(new { Service = "Account" });
            var response = await service.GetAsync(_host.BaseUri("history"));
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Contains("License is Inactive", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task PrivacyRoutesAnswerUpToTheirLicenceCheck()
        {
            string purge = _host.BaseUri("privacy") + "purgeticket/T1";
            using (var anonymous = _host.Client(null))
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync(_host.BaseUri("privacy") + "anonymizeUser/7", null)).StatusCode);
            using (var user = _host.Client(new { unique_name = "user" }))
                Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync(purge, null)).StatusCode);
            // A system admin passes the claim check; the module keeps no licence details, which read as Inactive.
            using var admin = _host.Client(new { unique_name = "admin", SystemAdmin = "true" });
            var response = await admin.PostAsync(_host.BaseUri("privacy") + "anonymizeUser/7", null);
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Contains("License is Inactive", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TicketActivitiesAnswerWithTheLicenceRefusal()
        {
            string activities = _host.BaseUri("ticket") + "T1/activities";
            using (var anonymous = _host.Client(null))
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync(activities)).StatusCode);
            // No licence is stored for the module, which its licence check reads as Inactive: reads and writes are refused.
            using var user = _host.Client(new { unique_name = "user", UserId = "3" });
            foreach (var response in new[] { await user.GetAsync(activities), await user.PostAsync(activities, new StringContent("{\"activityType\":\"note\"}")) })
            {
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                Assert.Contains("License is Inactive", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task AttachmentModuleStopsAtItsSettingsDatabase()
        {
            // The attachment settings (folders, link lifetime) are stored in SQL Server and read while the module starts.
            Assert.Contains("Service attachment failed to start.", _host.Output);
            Assert.Contains("SqlException", _host.Output);
            using var service = _host.Client(new { Service = "Attachment" });
            // The module is not served, so none of its routes answers.
            Assert.False((await service.GetAsync(_host.BaseUri("attachment") + "config")).IsSuccessStatusCode);
        }

        [Fact]
        public void AttachmentIsDownloadedByItsLinkUntilTheLinkExpires()
        {
            string directory = Path.Combine(Path.GetTempPath(), "helpdesk-attachments-" + Guid.NewGuid().ToString("N"));
            try
            {
                string output = ModuleHost.Drive("attachment", directory);
                // On Linux the upload stops at the Windows file ACL it is given, and the stored file is removed again.
                Assert.Contains("upload refused, files left 0", output);
                Assert.Contains("downloaded log.txt ticket log", output);
                Assert.Contains("expired True", output);
            }
            finally
            {
                try { Directory.Delete(directory, true); } catch { }
            }
        }
    }
}
