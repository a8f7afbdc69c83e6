using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.HelpDesk.Modules.Tests
{
    [Collection(ModuleHostCollection.Name)]
    public class ReporterModuleTests
    {
        private readonly ModuleHost _host;

        public ReporterModuleTests(ModuleHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task ReporterRouteAnswersUpToTheSettingsDatabase()
        {
            Assert.Contains("Service reporter started", _host.Output);
            using var user = _host.Client(new { unique_name = "user", Feature = "EditReporter" });
            // The controller is built from the module's container, then reads its search limit from the settings in
            // SQL Server, which this machine does not run: the route answers 500 before any check of the caller.
            var response = await user.GetAsync(_host.BaseUri("reporter") + "1");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("ReporterController", await response.Content.ReadAsStringAsync());
        }
    }
}
