using System;
using System.Linq;
using System.Text;
using Xunit;

namespace Dratavo.HelpDesk.Framework.Tests
{
    /// <summary>
    /// McPublicServiceClient gets a token from the device-management server's api/token and sends it with later
    /// requests.
    /// </summary>
    public class MobiControlClientTests
    {
        [Fact]
        public void TokenFromTheServerAuthorizesTheDeviceRequest()
        {
            using var server = new Recipient(request => request.Path.EndsWith("/api/token")
                ? (200, "{\"access_token\":\"token-1\",\"refresh_token\":\"refresh-1\",\"expires_in\":3600}")
                : (200, "{\"DeviceId\":\"d1\",\"DeviceName\":\"Front desk tablet\"}"));

            string deviceName = Recipient.RunDriver("mc", server.BaseUri + "MobiControl", "helpdesk", "client-secret", "admin", "p@ss word", "dev/1");

            Assert.Equal("Front desk tablet", deviceName);
            Assert.Equal(2, server.Requests.Count);
            var token = server.Requests[0];
            Assert.Equal("POST /MobiControl/api/token", token.Method + " " + token.Path);
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("helpdesk:client-secret")), token.Authorization);
            Assert.Equal("grant_type=password&username=admin&password=p%40ss+word", token.Body);
            var device = server.Requests[1];
            Assert.Equal("GET /MobiControl/api/devices/dev%252F1", device.Method + " " + device.Path);
            Assert.Equal("Bearer token-1", device.Authorization);
        }

        [Fact]
        public void RefusedTokenRequestEndsTheFlowWithItsStatus()
        {
            using var server = new Recipient(request => (400, "{\"error\":\"invalid_grant\"}"));

            string outcome = Recipient.RunDriver("mc", server.BaseUri + "MobiControl", "helpdesk", "client-secret", "admin", "wrong", "dev1");

            Assert.Equal("RestRequestException BadRequest", outcome);
            Assert.Equal("/MobiControl/api/token", server.Requests.Single().Path);
        }
    }
}
