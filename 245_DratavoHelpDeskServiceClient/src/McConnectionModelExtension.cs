/*
 * Turns a connection model into a REST config whose base URI is absolute where possible. It
 * prefers the local access URL over the general one. A relative URL is resolved against the
 * caller's current host, and the port is then taken from the resulting URI. The config carries no
 * endpoints and no certificate settings.
 */
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Account;
using System;

namespace Dratavo.HelpDesk.Service.Client
{
    public static class McConnectionModelExtension
    {
        public static IRestApiConfig ToRestApiConfig(this McConnectionModel mcConnectionModel, Uri currentHostUri)
        {
            if (mcConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(mcConnectionModel));
            }

            // LocalAccessUrl wins whenever it is non-null. If both URLs are null, constructing the
            // Uri below throws ArgumentNullException.
            string accessUrl = mcConnectionModel.LocalAccessUrl ?? mcConnectionModel.AccessUrl;
            if (!new Uri(accessUrl, UriKind.RelativeOrAbsolute).IsAbsoluteUri && currentHostUri != null)
            {
                // The path used here is the URL picked above.
                accessUrl = new UriBuilder(currentHostUri.Scheme, currentHostUri.Host, currentHostUri.Port, accessUrl).Uri.AbsoluteUri;
            }

            // PortNumber is read from the final URL. If the URL is still relative at this point,
            // new Uri(accessUrl) throws UriFormatException.
            return new RestApiConfigModel
            {
                Name = mcConnectionModel.ConnectionName,
                BaseUri = accessUrl,
                CertificatePath = string.Empty,
                CertificateSerialNumber = string.Empty,
                ApiEndPoints = new System.Collections.Generic.List<IEndPointConfig>(),
                IsUntrustedCertificate = false,
                PortNumber = new Uri(accessUrl).Port
            };
        }
    }
}
