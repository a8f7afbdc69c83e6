// Stands in for Dratavo.NotificationService.Client's NotificationServiceClient (package not served here).
// It calls the service's INotificationService operations (Dratavo.NotificationService.Api.Contracts) over HTTP with JSON.
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Dratavo.NotificationService.Api.Contracts;
using Dratavo.NotificationService.Client.Model;

namespace Dratavo.NotificationService.Client.Implementation
{
    /// <summary>
    /// GET {uri}notifications?productName=&amp;productVersion=&amp;userName= and
    /// POST {uri}notifications/{id}/feedback, with the product's Authorization header.
    /// </summary>
    public class NotificationServiceClient
    {
        private readonly INotificationServerClientConfiguration configuration;

        public NotificationServiceClient(INotificationServerClientConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// With throwOnError false a failed call gives null instead of an exception.
        /// </summary>
        public async Task<Notification[]> GetNotificationsAsync(ProductUser user, bool throwOnError)
        {
            var product = configuration.Product;
            var uri = new Uri(BaseUri, "notifications?productName=" + Uri.EscapeDataString(product.Name)
                + "&productVersion=" + Uri.EscapeDataString(product.Version.ToString())
                + "&userName=" + Uri.EscapeDataString(user.UserName));
            try
            {
                using var client = CreateHttpClient();
                return await client.GetFromJsonAsync<Notification[]>(uri).ConfigureAwait(false);
            }
            catch (Exception) when (!throwOnError)
            {
                return null;
            }
        }

        public void SendFeedback(string notificationId, NotificationFeedback feedback)
        {
            using var client = CreateHttpClient();
            var uri = new Uri(BaseUri, "notifications/" + Uri.EscapeDataString(notificationId) + "/feedback");
            using var response = client.PostAsJsonAsync(uri, feedback).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
        }

        private Uri BaseUri => configuration.NotificationServiceUri.AbsoluteUri.EndsWith("/")
            ? configuration.NotificationServiceUri
            : new Uri(configuration.NotificationServiceUri.AbsoluteUri + "/");

        private HttpClient CreateHttpClient()
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = configuration.Product.GetAuthorization();
            return client;
        }
    }
}
