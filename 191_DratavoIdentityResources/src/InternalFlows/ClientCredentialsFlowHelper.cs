using Dratavo.Identity.Resources.Enums;
using Dratavo.Identity.Resources.Extensions;
using Dratavo.Identity.Resources.Model;

namespace Dratavo.Identity.Resources.InternalFlows;

internal static class ClientCredentialsFlowHelper
{
    /// <summary>
    /// Puts the client id and secret either in a Basic Authorization header (RFC 6749 form-encodes
    /// them first, RFC 2617 does not) or in the form body as client_id and client_secret.
    /// </summary>
    internal static void PopulateClientCredentials(AuthorizationRequest request, HttpRequestMessage httpRequest)
    {
        if (string.IsNullOrEmpty(request.ClientId))
        {
            return;
        }

        if (request.ClientCredentialType == ClientCredentialsTypes.AuthorizationHeader)
        {
            httpRequest.Headers.Authorization = request.BasicAuthenticationHeaderType == BasicAuthenticationHeaderTypes.Rfc6749
                ? new BasicAuthenticationOAuthHeaderValue(request.ClientId, request.ClientSecret)
                : new BasicAuthenticationHeaderValue(request.ClientId, request.ClientSecret);
        }
        else
        {
            request.Parameters.AddRequiredParameter("client_id", request.ClientId);
            request.Parameters.AddOptionalParameter("client_secret", request.ClientSecret);
        }
    }
}
