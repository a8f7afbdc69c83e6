using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.OAuthHelpers;

/// <summary>
/// Validates API clients and manages their refresh tokens and external client records.
/// </summary>
public interface IOAuthApiService
{
	/// <summary>
	/// Returns true only when the id and secret match a known client.
	/// </summary>
	bool CheckClient(ApplicationDbContext context, string clientId, string clientSecret);

	/// <summary>
	/// The token is stored under its handle, which is the key used later for lookup.
	/// </summary>
	bool StoreRefreshToken(ApplicationDbContext context, int userId, string clientId, string tokenHandle, string refreshToken);

	/// <summary>
	/// Looks up a stored token by the handle given when it was stored.
	/// </summary>
	ApiRefreshToken GetRefreshToken(ApplicationDbContext context, string tokenHandle);

	/// <summary>
	/// Removes every refresh token for the user, so the user must authenticate again.
	/// </summary>
	void DeleteRefreshTokens(ApplicationDbContext context, int userId);

	Task DeleteRefreshTokensAsync(ApplicationDbContext context, IEnumerable<int> userIds);

	/// <summary>
	/// Check the token with this before issuing new access tokens from it.
	/// </summary>
	bool IsRefreshTokenValid(ApplicationDbContext context, ApiRefreshToken refreshToken);

	/// <summary>
	/// Creates a new external api client.
	/// </summary>
	/// <param name="context">The database context.</param>
	/// <param name="apiClientView">The api client details.</param>
	/// <param name="category">The category of the api client.</param>
	/// <param name="isEditable">Flag to indicate if the api client is editable.</param>
	/// <returns>The created api client.</returns>
	Task<ApiClient> AddExternalApiClientAsync(ApplicationDbContext context, ApiClientView apiClientView, ApiClientCategory category, bool isEditable);
	/// <summary>
	/// Deletes by id, so the caller has to know the client exists.
	/// </summary>
	Task DeleteExternalApiClientAsync(ApplicationDbContext context, int apiClientId);
	Task<ApiClient> UpdateExternalApiClientAsync(ApplicationDbContext context, int apiClientId, ApiClientView apiClientView);
	/// <summary>
	/// Results are sorted by sortProperty and paged with skip and take.
	/// </summary>
	PaginatedItems<ApiClientView> GetExternalApiClients(ApplicationDbContext context, string sortProperty, bool sortAsc, 
		int skip, int take);
	/// <summary>
	/// Lets a client be switched on or off without deleting it.
	/// </summary>
	Task EnableDisableExternalApiClientAsync(ApplicationDbContext context, int apiClientId, bool isEnabled);
}
