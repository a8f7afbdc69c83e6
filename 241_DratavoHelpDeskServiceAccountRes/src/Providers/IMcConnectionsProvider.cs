namespace Dratavo.HelpDesk.Service.Account.RestApi.Providers
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;

    using Dratavo.HelpDesk.Service.Contracts.Account;

    /// <summary>
    /// Provides <see cref="McConnectionModel"/> instances.
    /// </summary>
    public interface IMcConnectionsProvider
    {
        /// <summary>
        /// Retrieves the mc connection details of the given Id asynchronously.
        /// </summary>
        /// <param name="id">The mc connection identifier.</param>
        /// <returns>
        /// <see cref="McConnectionModel"/> instance for the matching MC connections ID in the database, if any, otherwise null.
        /// </returns>
        /// <exception cref="McConnectionsException">Connection to the database failed.</exception>
        Task<McConnectionModel> GetByIdAsync(int id);

        /// <summary>
        /// Retrieves the mc connection details of a given connection name asynchronously.
        /// </summary>
        /// <param name="connectionName">Name of the mc connection.</param>
        /// <returns>
        /// <see cref="McConnectionModel"/> instance for the matching connection in the database, if any, otherwise null.
        /// Either <paramref name="connectionName" /> is not present in the database. 
        /// </returns>
        Task<McConnectionModel> GetByNameAsync(string connectionName);

        /// <summary>
        /// Retrieves all the mc connections except the given MC connection ID's.
        /// </summary>
        /// <param name="excludeIds">The MC connection ID's to exclude.</param>
        /// <returns>
        /// Collection of mc connection models that exist in the database.
        /// </returns>
        /// <exception cref="McConnectionsException">Connection to the database failed.</exception>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1026:DefaultParametersShouldNotBeUsed",
            Justification = "Required for correct service resolution")]
        Task<IEnumerable<McConnectionModel>> GetAllAsync(IEnumerable<string> excludeIds = null);

        /// <summary>
        /// Adds the new connection to the database asynchronously.
        /// </summary>
        /// <param name="newConnection">The new connection.</param>
        /// <returns>The new added connection.</returns>
        /// <exception cref="McConnectionsException">Connection to the database failed.</exception>
        /// <exception cref="DuplicateConnectionNameException"> The connection name already exist in the database.</exception>
        Task<McConnectionModel> AddAsync(McConnectionModel newConnection);

        /// <summary>
        /// Updates a specific connection to the database asynchronously.
        /// </summary>
        /// <param name="updateConnection">The update connection.</param>
        /// <returns>The updated connection.</returns>
        /// <exception cref="McConnectionsException">Connection to the database failed.</exception>
        /// <exception cref="DuplicateConnectionNameException"> The connection name already exist in the database.</exception>
        /// <exception cref="ConnectionDatabaseRowCountException"> The connection name already exist in the database.</exception>
        Task<McConnectionModel> UpdateAsync(McConnectionModel updateConnection);

        /// <summary>
        /// Deletes the connection from the database asynchronously.
        /// </summary>
        /// <param name="id">The connection ID to delete.</param>
        /// <exception cref="McConnectionsException">Connection to the database failed.</exception>
        /// <exception cref="ConnectionDatabaseRowCountException"> The connection name already exist in the database.</exception>
        Task DeleteAsync(int id);

        /// <summary>
        /// Gets all the mc tokens asynchronously given an Enterprise account credential.
        /// </summary>
        /// <param name="accountCredential">The enterprise account credential.</param>
        /// <returns>The list of mc tokens.</returns>
        Task<IEnumerable<McTokenModel>> GetMcTokensAsync(AccountCredentialModel accountCredential);

        /// <summary>
        /// Gets a refreshed mc token given an Enterprise account credential and mc token Id asynchronously.
        /// </summary>
        /// <param name="id">The mc token id.</param>
        /// <param name="accountCredential">The enterprise account credential.</param>
        /// <returns>The mc token.</returns>
        /// <exception cref="TokenNotFoundException">Token of given id does not exist.</exception>
        Task<McTokenModel> GetMcTokenAsync(int id, AccountCredentialModel accountCredential);

        /// <summary>
        /// Gets the refreshed mc tokens given json web tokens asynchronously.
        /// </summary>
        /// <param name="mcTokens">json web tokens to refresh.</param>
        /// <returns>The list of mc tokens.</returns>
        Task<IEnumerable<McTokenModel>> RefreshMcTokensAsync(IEnumerable<McTokenModel> mcTokens);

        /// <summary>
        /// Gets a refreshed mc token given a json web tokens asynchronously.
        /// </summary>
        /// <param name="mcToken">json web token to refresh.</param>
        /// <returns>The mc token.</returns>
        /// <exception cref="TokenNotFoundException">Token of given id does not exist.</exception>
        Task<McTokenModel> RefreshMcTokenAsync(McTokenModel mcToken);

        /// <summary>
        /// Gets Valranix integrated information of the mc api client associated with the mc connection identified by the database connection model asynchronously.
        /// </summary>
        /// <param name="dbConnectionModel">The mc connection identifying database connection model.</param>
        /// <param name="saAccessUri">The Valranix Access Uri.</param>
        /// <returns>Valranix integrated information for the mc api client.</returns>
        Task<McConnectionClientModel> GetMcIntegrationInfoAsync(
            DatabaseConnectionModel dbConnectionModel,
            ValraNixUri saAccessUri);

        /// <summary>
        /// Updates the ValraNix integrated information for the mc connection associated with the database connection model asynchronously. 
        /// </summary>
        /// <param name="dbConnectionModel">The database connection model to obtain the mc connection association from.</param>
        /// <param name="mcConnectionId">The mc connection Id.</param>
        /// <param name="saAccessUri">The Valranix Access Uri.</param>
        Task UpdateMcAssociationInfoAsync(
            DatabaseConnectionModel dbConnectionModel,
            int mcConnectionId,
            ValraNixUri saAccessUri);

        /// <summary>
        /// Deletes the integrated information of the mc api client identified by the database connection model and the id asynchronously. 
        /// </summary>
        /// <param name="dbConnectionModel">The database connection model to obtain the mc connection association from.</param>
        /// <param name="mcApiClientId">The mc Api client Id.</param>
        Task DeleteMcIntegrationInfoAsync(
            DatabaseConnectionModel dbConnectionModel,
            int mcApiClientId);
    }

    /// <summary>
    /// Describes the group types in MC that can be supported as enumeration values.
    /// </summary>
    public enum McGroupType
    {
        /// <summary>
        /// Mc group which has Administrator permissions and all related rights.
        /// </summary>
        Administrator,

        /// <summary>
        /// Mc group which has Technician permissions and limited rights.
        /// </summary>
        Technician
    }
}
