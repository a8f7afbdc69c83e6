using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.HelpDesk.Modules.Tests
{
    [Collection(ModuleHostCollection.Name)]
    public class WorkflowModuleTests
    {
        private readonly ModuleHost _host;

        public WorkflowModuleTests(ModuleHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task TicketUpdatedMessageReachesTheNotificationHandler()
        {
            Assert.Contains("Service workflow started", _host.Output);
            // The ticket service's "Ticket.Updated"; the handler looks the reporter up in the reporter service of this host,
            // which answers 500 without its settings database, so the delivery fails and is left to the sender's retries
            // (1 of 1 + maxRetries).
            var id = Guid.NewGuid();
            using var messaging = _host.Client(new { Service = "Messaging" });
            var response = await messaging.PostAsJsonAsync(_host.BaseUri("workflow") + "Messaging/Receive", new
            {
                Id = id, Name = "Ticket.Updated", TimeStamp = DateTime.UtcNow,
                Content = new { operation = "Update", newValue = new { ticketId = "T-1", reporterId = 5 } }
            });

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Message Ticket.Updated " + id + " failed (1 of 6 tries)", _host.Output);
        }
    }
}
