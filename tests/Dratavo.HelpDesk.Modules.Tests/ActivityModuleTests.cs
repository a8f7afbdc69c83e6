using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.HelpDesk.Modules.Tests
{
    [Collection(ModuleHostCollection.Name)]
    public class ActivityModuleTests
    {
        private readonly ModuleHost _host;

        public ActivityModuleTests(ModuleHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task ActivityRoutesAnswerUpToTheirLicenceCheck()
        {
            Assert.Contains("Service activity started", _host.Output);
            string activities = _host.BaseUri("activity");
            using (var anonymous = _host.Client(null))
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync(activities + "activityTypes")).StatusCode);
            // The controller and its type providers are made for the request; the module keeps no licence details,
            // which read as Inactive, so the activity service refuses before reading its database.
            using var service = _host.Client(new { Service = "Activity", UserId = "7" });
            var response = await service.GetAsync(activities + "activityTypes");
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Contains("License is Inactive", await response.Content.ReadAsStringAsync());
        }
    }
}
