using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.CloudLink.LegacyAgent.Tests
{
    public class LegacyAgentTests : IClassFixture<LegacyAgent>
    {
        private readonly LegacyAgent _agent;

        public LegacyAgentTests(LegacyAgent agent)
        {
            _agent = agent;
        }

        [Fact]
        public async Task Agent_OpensItsWcfEndpointAndServesDirectoryApiWithAServiceToken()
        {
            using (var tcp = new TcpClient())
                await tcp.ConnectAsync("127.0.0.1", _agent.WcfPort);

            string token = await Token(LegacyAgent.ClientSecret);
            using var client = _agent.Client(token);
            // A directory on a port where no LDAP server listens: it is stored and handed back by key; a lookup on it
            // goes as far as the LDAP connection and fails there.
            string directory = JsonSerializer.Serialize(new { Server = "127.0.0.1", Port = LegacyAgent.FreePort(), ProviderType = 0, EncryptionType = 0, AuthenticationType = 0, RootContainer = "dc=example,dc=org" });
            HttpResponseMessage added = await client.PostAsync(_agent.ApiUri("directory"), new StringContent(directory, Encoding.UTF8, "application/json"));
            string addedBody = await added.Content.ReadAsStringAsync();
            Assert.True(added.IsSuccessStatusCode, addedBody + _agent.Output);
            string key = JsonDocument.Parse(addedBody).RootElement.GetProperty("Token").GetString();
            Assert.False(string.IsNullOrEmpty(key));

            HttpResponseMessage users = await client.GetAsync(_agent.ApiUri("directory/" + key + "/users?searchCriteria=jdoe"));
            Assert.Equal(HttpStatusCode.InternalServerError, users.StatusCode);
        }

        [Fact]
        public async Task Directory_AnswersUnknownDirectoryWithNotFoundAndRefusesCallsWithoutToken()
        {
            using var client = _agent.Client(await Token(LegacyAgent.ClientSecret));
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(_agent.ApiUri("directory/unknown/users?searchCriteria=jdoe"))).StatusCode);

            using var anonymous = _agent.Client();
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync(_agent.ApiUri("directory/unknown/users?searchCriteria=jdoe"))).StatusCode);
        }

        [Fact]
        public async Task TokenEndpoint_RejectsAWrongClientSecret()
        {
            using var client = _agent.Client();
            HttpResponseMessage response = await client.SendAsync(TokenRequest("wrong"));
            Assert.False(response.IsSuccessStatusCode);
            Assert.DoesNotContain("access_token", await response.Content.ReadAsStringAsync());
        }

        private async Task<string> Token(string secret)
        {
            using var client = _agent.Client();
            HttpResponseMessage response = await client.SendAsync(TokenRequest(secret));
            string body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, body + _agent.Output);
            return JsonDocument.Parse(body).RootElement.GetProperty("access_token").GetString();
        }

        private HttpRequestMessage TokenRequest(string secret)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, _agent.ApiUri("token"))
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "client_credentials" })
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(LegacyAgent.ClientId + ":" + secret)));
            return request;
        }
    }
}
