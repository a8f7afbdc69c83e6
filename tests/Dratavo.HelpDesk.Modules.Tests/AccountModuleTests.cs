using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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
        public async Task TokenEndpointRefusesALoginTheDeviceManagementServerRefuses()
        {
            Assert.Contains("Service account started", _host.Output);
            // The device-management (MC) server at the address of the shipped config refuses every login.
            using var mc = new HttpListener();
            mc.Prefixes.Add(_host.RestApi("mobiControlRestApi"));
            mc.Start();
            string asked = null;
            _ = Task.Run(async () =>
            {
                while (mc.IsListening)
                {
                    var context = await mc.GetContextAsync();
                    Interlocked.CompareExchange(ref asked, context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, null);
                    byte[] body = Encoding.UTF8.GetBytes("{\"error\":\"invalid_grant\"}");
                    context.Response.StatusCode = 400;
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });

            using var client = _host.Client(null);
            var response = await client.PostAsync(_host.BaseUri("account") + "token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = "alice", ["password"] = "wrong", ["client_id"] = "valranix"
            }));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("\"error\":\"invalid_credentials\"", await response.Content.ReadAsStringAsync());
            Assert.Equal("POST /MobiControl/api/token", asked);
        }
    }
}
