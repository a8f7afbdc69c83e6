using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Models;

namespace Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Providers
{
    /// <summary>
    /// Provides <see cref="ApiClientModel"/> via data layer for use in <see cref="ApiClientController"/>
    /// </summary>
    public interface IApiClientProvider
    {
        /// <summary>
        /// Adds an Api Client to the data store, unless it already exists
        /// </summary>
        /// <param name="identity">The identity that corresponds to the API calling client</param>
        /// <returns><see cref="ApiClientModel"/> of newly created API client or null</returns>
        Task<ApiClientModel> AddAsync(ApiClientModel newApiClientModel, IIdentity identity);

        /// <summary>
        /// Deletes the API client with a matching <see cref="ApiClientModel.ClientId"/> from the data store.
        /// </summary>
        /// <remarks>Cannot delete self</remarks>
        /// <param name="clientId">The <see cref="ApiClientModel.ClientId"/> of the client to delete.</param>
        /// <returns>Completed Task</returns>
        Task DeleteAsync(string clientId);

        /// <summary>
        /// Retrieves a list of all API Clients.
        /// </summary>
        /// <returns>List of client Api Clients</returns>
        Task<IEnumerable<ApiClientModel>> GetAllAsync();

        /// <summary>
        /// Retrieves an API Client that matches the requested client Id.
        /// </summary>
        /// <param name="clientId">The requested Client Id.</param>
        /// <returns><see cref="ApiClientModel"/> that matches the requested client Id.</returns>
        Task<ApiClientModel> GetByClientIdAsync(string clientId);
    }
}
