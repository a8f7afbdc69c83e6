using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.Tests.StandIns;
using Xunit;

namespace Dratavo.HelpDesk.Modules.Tests
{
    [Collection(ModuleHostCollection.Name)]
    public class AccountModuleTests
    {
        private readonly ModuleHost _host;

        public AccountModuleTests(ModuleHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task TokenEndpointForwardsTheLoginToTheDeviceManagementServer()
        {
            Assert.Contains("Service account started", _host.Output);
            // The device-management server stand-in at the address of the shipped config knows one user.
            using var mc = new StandIn("DeviceManagementServer", "{\"Users\":{\"alice\":{\"Password\":\"right\"}}}",
                new Uri(_host.RestApi("mobiControlRestApi")).Port);

            using var client = _host.Client(null);
            Task<HttpResponseMessage> LogIn(string password) => client.PostAsync(_host.BaseUri("account") + "token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = "alice", ["password"] = password, ["client_id"] = "valranix"
            }));

            var refused = await LogIn("wrong");
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("\"error\":\"invalid_credentials\"", await refused.Content.ReadAsStringAsync());

            // The right login passes the device-management server; the module then reads its SQL Server, absent here.
            var accepted = await LogIn("right");
            Assert.DoesNotContain("invalid_credentials", await accepted.Content.ReadAsStringAsync());
        }
    }
}
