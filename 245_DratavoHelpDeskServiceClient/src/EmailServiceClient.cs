using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Email;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the e-mail service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class EmailServiceClient : BasicConnection, IEmailService
    {
        public EmailServiceClient(IRestApiConfig config)
        {
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Email",
                BaseUri = "https://localhost/sotixsight/email/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "ValidateRecipients", Path = "recipients/validate" },
                    new EndPointConfigElement { Name = "Notification", Path = "notification" }
                }
            });
        }

        public async Task<string> SendNotification(NotificationEmailModel notification)
        {
            using (var response = await Connection.HttpPostJsonAsync("Notification", notification))
            {
                EnsureSuccessStatusCode(response);
                // The body is returned as raw text without JSON decoding. If the service sends a
                // JSON string, its quotes remain.
                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task<List<RecipientEmailAddressModel>> ValidateRecipients(List<RecipientEmailAddressModel> recipients)
        {
            // The returned list is read from the response body, not the list passed in.
            using (var response = await Connection.HttpPostJsonAsync("ValidateRecipients", recipients))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<List<RecipientEmailAddressModel>>();
            }
        }
    }
}
