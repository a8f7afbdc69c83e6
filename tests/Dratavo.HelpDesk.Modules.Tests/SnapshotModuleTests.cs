using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.HelpDesk.Modules.Tests
{
    [Collection(ModuleHostCollection.Name)]
    public class SnapshotModuleTests
    {
        private readonly ModuleHost _host;

        public SnapshotModuleTests(ModuleHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task SnapshotRoutesReachTheControllerUpToTheSettingsDatabase()
        {
            Assert.Contains("Service snapshot started", _host.Output);
            // The controller's snapshot provider takes the snapshot settings, which are read from SQL Server; this
            // machine runs none, so the controller of the route cannot be made.
            using var user = _host.Client(new { unique_name = "user" });
            var response = await user.GetAsync(_host.BaseUri("snapshot") + "config");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("SnapshotController", await response.Content.ReadAsStringAsync());
            var failure = new Regex("'SnapshotController'.*---> System.Data.SqlClient.SqlException");
            for (var deadline = DateTime.UtcNow.AddSeconds(10); !failure.IsMatch(_host.Output) && DateTime.UtcNow < deadline;)
                Thread.Sleep(100);
            Assert.Matches(failure, _host.Output);
        }
    }
}
