using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.HelpDesk.Modules.Tests
{
    [Collection(ModuleHostCollection.Name)]
    public class SearchModuleTests
    {
        private readonly ModuleHost _host;

        public SearchModuleTests(ModuleHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task CsvTicketSearchStaysInTheModuleAndAnswersWithItsLicenceRefusal()
        {
            Assert.Contains("Service search started", _host.Output);
            string tickets = _host.BaseUri("search") + "tickets";
            using (var anonymous = _host.Client(null))
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync(tickets)).StatusCode);
            // A CSV search is never passed on to the ticket service; the module's own controller keeps no licence
            // details, which its licence check reads as Inactive.
            using var user = _host.Client(new { unique_name = "user" });
            var request = new HttpRequestMessage(HttpMethod.Get, tickets + "?searchText=printer");
            request.Headers.Accept.ParseAdd("text/csv");
            var response = await user.SendAsync(request);
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Contains("License is Inactive", await response.Content.ReadAsStringAsync());
        }
    }
}
