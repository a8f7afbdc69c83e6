using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Common
{
    /// <summary>
    /// Abstraction over JSON HTTP calls and Basic auth, so callers can swap the transport in tests.
    /// </summary>
    public interface IHttpRequestHandler
    {
        #region Get

        /// <summary>
        /// Method to perform GET operation on given url
        /// </summary>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="cancellationToken"> The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        Task<HttpResponseMessage> GetAsync(string resourceUrl, CancellationToken cancellationToken = default(CancellationToken));
        #endregion

        #region Post

        /// <summary>
        /// Method to perform POST operation on given url
        /// </summary>
        /// <typeparam name="T">Type of the model being passed</typeparam>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="model">The model being passed to send</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        Task<HttpResponseMessage> PostAsync<T>(string resourceUrl, T model, CancellationToken cancellationToken = default(CancellationToken));
        #endregion

        #region Put

        /// <summary>
        /// Method to perform PUT operation on given url
        /// </summary>
        /// <typeparam name="T">Type of the model being passed</typeparam>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="model">The model being passed to send</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        Task<HttpResponseMessage> PutAsync<T>(string resourceUrl, T model, CancellationToken cancellationToken = default(CancellationToken));
        #endregion

        #region Patch

        /// <summary>
        /// Method to perform PATCH operation on given url
        /// </summary>
        /// <typeparam name="T">Type of the model being passed</typeparam>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="model">The model being passed to send</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        Task<HttpResponseMessage> PatchAsync<T>(string resourceUrl, T model, CancellationToken cancellationToken = default(CancellationToken));
        #endregion

        #region Delete

        /// <summary>
        /// Method to perform DELETE operation on given url
        /// </summary>
        /// <param name="resourceUrl">The resource URL</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Get the asynchronous response</returns>
        Task<HttpResponseMessage> DeleteAsync(string resourceUrl, CancellationToken cancellationToken = default(CancellationToken));
        #endregion

        #region Authentication
        
        /// <summary>
        /// Add BASIC authorization to api call request header
        /// </summary>
        /// <param name="clientId">The client ID being passed</param>
        /// <param name="clientSecret">The client secret being passed</param>
        void AddBasicAuthentication(string clientId, string clientSecret);
        #endregion
    }
}
