using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Attachment;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the attachment service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AttachmentServiceClient : BasicConnection, IAttachmentService
    {
        public AttachmentServiceClient(IRestApiConfig config)
        {
            // "{0}" is filled with the file id, so each delete goes to attachment/{fileId}.
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Attachment",
                BaseUri = "https://localhost/sotixsight/attachment/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "Attachment", Path = "{0}" }
                }
            });
        }

        public async Task DeleteAttachment(string fileId)
        {
            // Nothing is read from the response; only its status is checked.
            using (var response = await Connection.HttpDeleteAsync("Attachment", null, fileId))
            {
                EnsureSuccessStatusCode(response);
            }
        }
    }
}
