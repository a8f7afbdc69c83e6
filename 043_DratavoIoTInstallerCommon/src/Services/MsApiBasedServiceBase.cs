/*
 * Base for services that call an HTTP API after an OAuth sign-in. Each instance owns one
 * HttpClient, and the sign-in step passes that client to OAuthAuthorizer along with the stored
 * base URL, user credentials and client id and secret, so later requests from derived classes go
 * through the same client.
 */
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Common.OAuthAuthorize;

namespace Dratavo.IoT.Installer.Common.Services
{
    public class MsApiBasedServiceBase
    {
        protected readonly HttpClient HttpClient;
        protected string BaseUrl;
        protected string ClientId;
        protected string ClientSecret;
        protected string UserName;
        protected string UserPassword;

        public MsApiBasedServiceBase()
        {
            var handler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = (_, _, _, _) => true
            };

            HttpClient = new HttpClient(handler);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the HttpClient exists before the fields are
        /// set; clientSecret may stay null.
        /// </summary>
        public MsApiBasedServiceBase(string baseUrl, string userName, string userPassword, string clientId, string clientSecret = null)
            : this()
        {
            BaseUrl = baseUrl;
            UserName = userName;
            UserPassword = userPassword;
            ClientId = clientId;
            ClientSecret = clientSecret;
        }

        /// <summary>
        /// Returns true whenever the awaited SignInAsync completes without throwing;
        /// ConfigureAwait(false) lets the continuation run off the caller's synchronization
        /// context.
        /// </summary>
        protected async Task<bool> MakeSignInStepAsync(CancellationToken cancellationToken = default)
        {
            await OAuthAuthorizer.SignInAsync(HttpClient, BaseUrl, UserName, UserPassword, ClientId, ClientSecret, cancellationToken)
                                 .ConfigureAwait(false);
            return true;
        }
    }
}
