/*
 * Manages MobiControl connection records, and the tokens and integration data that go with them,
 * behind feature toggles. The read methods combine a default connection built from configuration,
 * which always has Id 0, with rows from the data provider; each row becomes a model through
 * ToModel and the RSA key. Add, update and delete also require the SystemAdmin claim. The token
 * methods look up a connection through GetByIdAsync and build a service client from it unless
 * McPublicServiceClient has been set. Failures of the token request itself come back as error
 * fields on the McTokenModel. The integration methods check database credentials, build a quoted,
 * encrypted SQL Server connection string and pass it to the integration provider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Newtonsoft.Json.Linq;
using Dratavo.HelpDesk.Framework.Client.MobiControl;
using Dratavo.HelpDesk.Framework.Client.MobiControl.Models;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Account.Database.Interface;
using Dratavo.HelpDesk.Service.Account.RestApi.Models;
using Dratavo.HelpDesk.Service.Account.RestApi.Properties;
using Dratavo.HelpDesk.Service.Contracts.Account;

namespace Dratavo.HelpDesk.Service.Account.RestApi.Providers
{
    /// <summary>
    ///     Provides methods for working with the Default Mobicontrol connections.
    /// </summary>
    public class DefaultMcConnectionsProvider : IMcConnectionsProvider
    {
        /// <summary>
        /// Shared by every instance and by the static GetMcServiceClient, which has no instance to
        /// hold its own logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultMcConnectionsProvider));

        /// <summary>
        /// BuildConnectionString uses this when the database uses Windows authentication instead of
        /// a SQL Server login.
        /// </summary>
        private const string UseIntegratedSecurity = "Integrated Security=True";
        /// <summary>
        /// Appended to every connection string BuildConnectionString returns, so the database
        /// server's certificate must validate.
        /// </summary>
        private const string EncryptionSettingString = "Encrypt=True;TrustServerCertificate=False";

        /// <summary>
        ///     Gets the DataProvider.
        /// </summary>
        /// <value>The DataProvider.</value>
        private IMcConnectionsDataProvider DataProvider { get; }

        /// <summary>
        ///     Gets the Principal.
        /// </summary>
        /// <value>The principal.</value>
        private ClaimsPrincipal CurrentPrincipal { get; }

        /// <summary>
        ///     Gets the McIntegrationProvider.
        /// </summary>
        /// <value>The integration provider.</value>
        private IMcIntegrationProvider McIntegrationProvider { get; }

        /// <summary>
        ///     Gets or sets the McPublicServiceClient.
        /// </summary>
        /// <value>The mc public service client.</value>
        public IMcPublicService McPublicServiceClient { get; set; }

        /// <summary>
        ///     Gets the RsaKey.
        /// </summary>
        /// <value>The RSA key.</value>
        private IRsaKey RsaKey { get; }

        /// <summary>
        ///     Gets the Configuration Provider.
        /// </summary>
        /// <value>The Configuration Provider.</value>
        private IConfigurationProvider ConfigurationProvider { get; }

        /// <summary>
        ///     Gets the MC Client OAuthConfig Default.
        /// </summary>
        /// <value>The MC Client Default OAuth Config.</value>
        private JwtAudience DefaultMcClientOAuthConfig { get; }

        /// <summary>
        ///     Gets the MC Client Default ApiConfig.
        /// </summary>
        /// <value>The MC Client Default ApiConfig.</value>
        private IRestApiConfig DefaultMcClientApiConfig { get; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DefaultMcConnectionsProvider" /> class.
        /// </summary>
        /// <param name="configurationProvider">The ConfigurationProvider.</param>
        /// <param name="dataProvider">The McConnections data provider.</param>
        /// <param name="integrationProvider">The MC integration provider.</param>
        /// <param name="principal">The Claims Principal.</param>
        /// <param name="rsaKey">The Rsa key.</param>
        /// <param name="mcClientApiConfig">The Default Mobicontrol Client ApiConfig.</param>
        /// <param name="mcClientOAuthConfig">The Default Mobicontrol Client OAuthConfig.</param>
        public DefaultMcConnectionsProvider(IConfigurationProvider configurationProvider, IMcConnectionsDataProvider dataProvider,
            IMcIntegrationProvider integrationProvider, ClaimsPrincipal principal, IRsaKey rsaKey,
            IRestApiConfig mcClientApiConfig, JwtAudience mcClientOAuthConfig)
        {
            // McPublicServiceClient is not set here. While it stays null, each token call builds
            // its own client from that connection's URL.
            ConfigurationProvider = configurationProvider;
            DataProvider = dataProvider;
            McIntegrationProvider = integrationProvider;
            CurrentPrincipal = principal;
            RsaKey = rsaKey;
            DefaultMcClientApiConfig = mcClientApiConfig;
            DefaultMcClientOAuthConfig = mcClientOAuthConfig;
        }

        /// <summary>
        /// Gets the Mobicontrol connection by id.
        /// </summary>
        /// <param name="id">The Mobicontrol Connection identifier.</param>
        /// <returns>The Mobicontrol Connection.</returns>
        public async Task<McConnectionModel> GetByIdAsync(int id)
        {
            Log.TraceBegin();

            // Each public method other than GetAllAsync and the constructor checks this toggle
            // first and reports a disabled feature as NotFoundException, not as a separate error.
            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            McConnectionModel mcConnectionModel = null;

            // Id 0 is reserved for the default connection built from configuration. With this
            // toggle off, id 0 is looked up in the data provider like any other id.
            if (FeatureToggles.IsEnabled("MobiControlConnectionDefault") && id == 0)
            {
                // The secret is requested because the token methods read StoreClientSecret from
                // the model returned here to build their OAuth settings.
                mcConnectionModel = GetDefaultMCConnection(true) ?? throw new NotFoundException(); ;
            }

            if (mcConnectionModel == null)
            {
                //Get the MC Connection data.
                var mcConnectionsData = await DataProvider.GetAsync(id) ?? throw new NotFoundException();
                // By this point a missing row has already thrown NotFoundException, so the model
                // is built from an existing row.
                mcConnectionModel = mcConnectionsData.ToModel(RsaKey);
            }

            Log.DebugFormat("Got MC Connection with Id: {0}, Name: '{1}'",
                mcConnectionModel.Id, mcConnectionModel.ConnectionName);
            Log.TraceEnd();

            return mcConnectionModel;
        }


        /// <summary>
        /// Gets the Mobicontrol connection by connection name.
        /// </summary>
        /// <param name="connectionName">The connection name.</param>
        /// <returns>The Mobicontrol Connection.</returns>
        public async Task<McConnectionModel> GetByNameAsync(string connectionName)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            // Null or empty names throw. The name isn't trimmed, so surrounding spaces reach the
            // comparisons below unchanged.
            if (string.IsNullOrEmpty(connectionName))
            {
                throw new ArgumentNullException(nameof(connectionName));
            }

            McConnectionModel mcConnectionModel = null;

            // Unlike GetByIdAsync, the default is built here without its client secret, so a
            // default model returned by name carries no StoreClientSecret.
            if (FeatureToggles.IsEnabled("MobiControlConnectionDefault"))
            {
                var defaultMCConnection = GetDefaultMCConnection();

                // The match ignores case, so a request for "default instance" returns the default
                // named "Default Instance" without querying the data provider.
                if (defaultMCConnection.ConnectionName.Equals(connectionName, StringComparison.InvariantCultureIgnoreCase))
                {
                    mcConnectionModel = defaultMCConnection;
                }
            }

            if (mcConnectionModel == null)
            {
                var mcConnectionsDataList = (await DataProvider.GetByConnectionNameAsync(connectionName)).ToList();
                if (mcConnectionsDataList == null || !mcConnectionsDataList.Any())
                {
                    throw new NotFoundException();
                }

                // Single throws InvalidOperationException if more than one row comes back for the
                // name. AddAsync and UpdateAsync each reject a name already in use before writing.
                mcConnectionModel = mcConnectionsDataList.Single().ToModel(RsaKey);
            }

            Log.DebugFormat("Got MC Connection with Id: {0}, Name: '{1}'",
                mcConnectionModel.Id, mcConnectionModel.ConnectionName);
            Log.TraceEnd();

            return mcConnectionModel;
        }

        /// <summary>
        /// Gets all Mobicontrol connections from database.
        /// </summary>
        /// <param name="excludeIds">An optional list of Ids to exclude from retrieval.</param>
        /// <returns>The list of Mobicontrol connections.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for correct service resolution")]
        public async Task<IEnumerable<McConnectionModel>> GetAllAsync(IEnumerable<string> excludeIds = null)
        {
            Log.TraceBegin();

            var result = new List<McConnectionModel>();

            // The default connection goes first in the result. It is added even when the
            // MobiControlConnections toggle is off, so with only this toggle on, the list holds
            // just the default.
            if (FeatureToggles.IsEnabled("MobiControlConnectionDefault"))
            {
                // Only the exact string "0" in excludeIds drops the default. For example,
                // ["0","7"] drops both the default and the row with Id 7.
                if (excludeIds == null ||
                    !excludeIds.Any(id => id.Equals("0", StringComparison.InvariantCultureIgnoreCase)))
                {
                    result.Add(GetDefaultMCConnection(true));
                    Log.Debug("Master MC Connection config has been appended to the list.");
                }
            }

            if (FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                var mcConnections = await DataProvider.GetAllAsync();

                if (mcConnections != null)
                {
                    if (excludeIds != null)
                    {
                        // Ids are compared as strings, so "07" doesn't exclude the row with Id 7.
                        // The filter is lazy and runs as the loop below enumerates it.
                        mcConnections = mcConnections.Where(c => !excludeIds.Contains(c.Id.ToString()));
                    }
                    foreach (var mcConnection in mcConnections)
                    {
                        result.Add(mcConnection.ToModel(RsaKey));
                    }
                }
            }

            Log.DebugFormat("Got {0} MC Connections from database", result.Count);
            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Adds the new Mobicontrol connection.
        /// </summary>
        /// <param name="newConnection">The new Mobicontrol connection model.</param>
        /// <returns>The new added Mobicontrol connection model.</returns>
        public async Task<McConnectionModel> AddAsync(McConnectionModel newConnection)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            // A caller without the admin claim gets NotFoundException, the same answer as a
            // disabled feature, not an authorization error.
            if (!IsSystemAdministrator())
            {
                Log.Error("Current user doesn't have enough privileges for this operation.");
                throw new NotFoundException();
            }

            // This null check comes after the toggle and privilege checks, so a disabled feature
            // or a non-admin caller is reported first even when the input is null.
            if (newConnection == null)
            {
                throw new ArgumentNullException(nameof(newConnection));
            }

            bool isDuplicateWithDefaultExists = false;

            // With this toggle on, a name equal to the configured default name, ignoring case,
            // also counts as a duplicate. The default appears next to stored rows in GetAllAsync.
            if (FeatureToggles.IsEnabled("MobiControlConnectionName"))
            {
                var defaultMCconfig = ConfigurationProvider.ReadConfiguration<MCIntegrateConfiguration>();
                isDuplicateWithDefaultExists = defaultMCconfig.MCConnectionName.Equals(newConnection.ConnectionName,
                    StringComparison.InvariantCultureIgnoreCase);
            }

            //Verify the MC Connection using this name doesn't exists.
            if ((await DataProvider.GetByConnectionNameAsync(newConnection.ConnectionName)).ToList().Any() || isDuplicateWithDefaultExists)
            {
                // Thrown when any stored row already has this name or when the name matches the
                // default's configured name.
                throw new InvalidInputException("Duplicate MC Connection Name.");
            }

            //Extra setup for new connection.
            newConnection.StoreClientSecret = newConnection.ClientSecret;

            // StoreClientSecret was copied from ClientSecret just before this call, so ToData
            // writes the submitted secret, using the same RSA key that ToModel uses when reading.
            var affectedRows = await DataProvider.InsertAsync(newConnection.ToData(RsaKey));

            // The inserted row is read back by name to get its assigned Id. The value InsertAsync
            // returns is only logged as the affected row count.
            var insertedConnectionsData = (await DataProvider.GetByConnectionNameAsync(newConnection.ConnectionName)).ToList();

            McConnectionModel connection;

            if (insertedConnectionsData.Any())
            {
                connection = insertedConnectionsData.Single().ToModel(RsaKey);
                Log.DebugFormat("Added MC Connection with Id: {0}, Name: '{1}'. Total affected rows: {2}",
                    connection.Id, connection.ConnectionName, affectedRows);
            }
            else
            {
                // If the read-back is empty after the insert, NotFoundException is thrown with the
                // name.
                throw new NotFoundException(
                    string.Format(CultureInfo.InvariantCulture,
                        "The just created MC Connection with Name: '{0}' was not found.",
                        newConnection.ConnectionName));
            }

            Log.TraceEnd();

            return connection;
        }

        /// <summary>
        /// Deletes the Mobicontrol connection by Id.
        /// </summary>
        /// <param name="id">The identifier to delelte by.</param>
        public async Task DeleteAsync(int id)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            if (!IsSystemAdministrator())
            {
                Log.Error("Current user doesn't have enough privileges for this operation.");
                throw new NotFoundException();
            }

            // The id goes to the data provider with no lookup first, so the debug line below is
            // written whenever this call returns without throwing.
            await DataProvider.DeleteAsync(id);

            Log.DebugFormat("The MC Connection with Id: {0} has been removed from database.", id);
            Log.TraceEnd();
        }

        /// <summary>
        /// Updates the Mobicontrol connection.
        /// </summary>
        /// <param name="updateConnection">The updated Mobicontrol connection.</param>
        /// <returns>The Mobicontrol connection.</returns>
        public async Task<McConnectionModel> UpdateAsync(McConnectionModel updateConnection)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            if (!IsSystemAdministrator())
            {
                Log.Error("Current user doesn't have enough privileges for this operation.");
                throw new NotFoundException();
            }

            if (updateConnection == null)
            {
                throw new ArgumentNullException(nameof(updateConnection));
            }

            // The existing row proves the Id is present. It also supplies the stored secret that
            // is kept when no new secret is sent.
            var existingConnection = await DataProvider.GetAsync(updateConnection.Id);

            if (existingConnection == null)
            {
                throw new NotFoundException(
                    string.Format(CultureInfo.InvariantCulture,
                        "The requested for removing MC Connection with Id: {0} is not exists in the database.",
                        updateConnection.Id));
            }

            // Unlike the rename check below, this default-name check runs even when the name isn't
            // changing.
            if (FeatureToggles.IsEnabled("MobiControlConnectionName"))
            {
                var defaultMCconfig = ConfigurationProvider.ReadConfiguration<MCIntegrateConfiguration>();
                if (defaultMCconfig.MCConnectionName.Equals(updateConnection.ConnectionName,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new InvalidInputException(Resources.MCConnection_DuplicateName_Error);
                }
            }

            // The duplicate lookup runs only when the name changes, ignoring case. Renaming
            // "Alpha" to "ALPHA" skips it, so a connection is never reported as a duplicate of
            // itself.
            if (!String.Equals(updateConnection.ConnectionName, existingConnection.ConnectionName,
                StringComparison.OrdinalIgnoreCase))
            {
                var mcConnectionsDataList =
                    await DataProvider.GetByConnectionNameAsync(updateConnection.ConnectionName);
                if (mcConnectionsDataList.Any())
                {
                    throw new InvalidInputException(Resources.MCConnection_DuplicateName_Error);
                }
            }

            // The stored row is turned into a model so that its current StoreClientSecret can be
            // carried into the update.
            var currentValueModel = existingConnection.ToModel(RsaKey);

            // The stored secret is taken first and then replaced by ClientSecret only when
            // UpdateClientSecret is true. For example, UpdateClientSecret false with an empty
            // ClientSecret keeps the old secret.
            updateConnection.StoreClientSecret = currentValueModel.StoreClientSecret;
            updateConnection.StoreClientSecret = updateConnection.UpdateClientSecret
                ? updateConnection.ClientSecret
                : updateConnection.StoreClientSecret;
            // The column argument names the columns the data provider leaves unchanged; none is
            // left, so every column is written. The row is then read back by Id so the result
            // reflects what was written.
            var affectedRows = await DataProvider.UpdateAsync(updateConnection.ToData(RsaKey),
                McConnectionsDataColumns.None);

            // The row is read back by Id so the returned model reflects what storage now holds. A
            // null here is reported as NotFoundException naming the connection.
            var updatedConnectionData = await DataProvider.GetAsync(updateConnection.Id);

            if (updatedConnectionData == null)
            {
                throw new NotFoundException(
                    string.Format(CultureInfo.InvariantCulture,
                        "The updating of MC Connection with Name: '{0}' has been failed.",
                        updateConnection.ConnectionName));
            }

            var updatedConnection = updatedConnectionData.ToModel(RsaKey);

            Log.DebugFormat("Updated MC Connection with Id: {0}, Name: '{1}'. Total affected rows: {2}.",
                updatedConnection.Id, updatedConnection.ConnectionName, affectedRows);
            Log.TraceEnd();

            return updatedConnection;
        }

        /// <summary>
        /// Gets the tokens for all Mobicontrol connections.
        /// </summary>
        /// <param name="accountCredential">The user account credentials.</param>
        /// <returns>The list authentication tokens.</returns>
        public async Task<IEnumerable<McTokenModel>> GetMcTokensAsync(AccountCredentialModel accountCredential)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            if (accountCredential == null)
            {
                throw new ArgumentNullException(nameof(accountCredential));
            }

            var result = new List<McTokenModel>();
            // Tokens are requested for the same set that GetAllAsync returns with no exclusions.
            // When its toggle is on, that set includes the default connection with Id 0.
            var mcConnections = await GetAllAsync();
            foreach (var mcConnection in mcConnections)
            {
                // Each request is awaited before the next starts, so the connections are contacted
                // one after another.
                var authToken = await GetMcTokenAsync(mcConnection.Id, accountCredential);

                // Only results with a nonzero ErrorCode are logged. Every result, failed or not,
                // is added, so the list holds one entry per connection in GetAllAsync order.
                if (authToken.ErrorCode != 0 )
                {
                    Log.ErrorFormat("Failed to obtain token for McConnection {0} with error: {1}.",
                         mcConnection?.ConnectionName ?? "[null]",
                         authToken?.ErrorReason ?? "[null]");
                }

                result.Add(authToken);
            }

            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Gets the authentication token for the Mobicontrol connection by connection Id.
        /// </summary>
        /// <param name="id">The connection identifier.</param>
        /// <param name="accountCredential">The user account credentials.</param>
        /// <returns>The Mobicontrol authentication token.</returns>
        public async Task<McTokenModel> GetMcTokenAsync(int id, AccountCredentialModel accountCredential)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }
            
            if (accountCredential == null)
            {
                throw new ArgumentNullException(nameof(accountCredential));
            }

            // This empty model is returned with only ErrorReason set when credentials are missing
            // or the server returns no usable token. It then carries neither Id nor
            // ConnectionName.
            var result = new McTokenModel();

            // Both user name and password must be non-empty. Otherwise no connection lookup or
            // network call is made.
            if (!accountCredential.UserName.IsNullOrEmpty() && !accountCredential.Password.IsNullOrEmpty())
            {
                // This lookup sits outside the try below, so a missing connection still throws
                // NotFoundException to the caller instead of becoming an error result.
                var mcConnection = await GetByIdAsync(id);
                //Create the connection client to Mobicontrol.
                var mobicontrolClient = McPublicServiceClient ?? GetMcServiceClient(mcConnection);
                // The connection's client id, stored secret and grant type make up the OAuth
                // settings. For the default connection, GetByIdAsync requested the secret, so
                // Base64Secret is filled.
                var oauthConfig = new JwtAudience
                {
                    ClientId = mcConnection.ClientId,
                    Base64Secret = mcConnection.StoreClientSecret,
                    GrantType = mcConnection.GrantType
                };

                try
                {
                    var token = await mobicontrolClient.RequestToken(
                        oauthConfig, accountCredential.UserName, accountCredential.Password);
                    // A token object whose Token string is null or empty counts the same as no
                    // token.
                    if (token != null && !string.IsNullOrEmpty(token.Token))
                    {
                        result = new McTokenModel
                        {
                            Id = mcConnection.Id,
                            ConnectionName = mcConnection.ConnectionName,
                            Token = token
                        };
                    }
                    else
                    {
                        result.ErrorReason = Resources.MCServiceTokenRequest_NullResponse;
                    }

                }
                catch (PublicSecurityException pse)
                {
                    // Each catch below keeps the exception's HResult as ErrorCode and pairs it
                    // with a reason, so callers receive a result rather than an exception.
                    result = new McTokenModel
                    {
                        Id = mcConnection.Id,
                        ConnectionName = mcConnection.ConnectionName,
                        Token = null,
                        ErrorCode = pse.HResult,
                        ErrorReason = Resources.Error_MCNotRegistered
                    };
                }
                catch (SecurityException se)
                {
                    result = new McTokenModel
                    {
                        Id = mcConnection.Id,
                        ConnectionName = mcConnection.ConnectionName,
                        Token = null,
                        ErrorCode = se.HResult,
                        ErrorReason = Resources.Authorization_NotAuthorized
                    };
                }
                catch (RestRequestException rre)
                {
                    // Collects extra detail from the response body. It stays empty when the body
                    // is empty or can't be parsed as a JSON object.
                    StringBuilder errorMessage = new StringBuilder();

                    //Try to pull exact error
                    if (!String.IsNullOrEmpty(rre.ResponseContent))
                    {
                        try
                        {
                            // Each top-level property value goes on its own line. For example,
                            // {"error":"invalid_grant","error_description":"bad password"} adds
                            // "invalid_grant" and "bad password".
                            var th = JObject.Parse(rre.ResponseContent, new JsonLoadSettings());

                            foreach (KeyValuePair<string, JToken> kvp in th)
                            {
                                errorMessage.AppendLine(kvp.Value.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            // A parse failure is logged and swallowed, so the reason below falls
                            // back to the exception messages alone.
                            Log.Error("Failed to parse response as JSON", e);
                        }
                    }

                    // The reason is the combined exception messages, a space, then any lines taken
                    // from the response body.
                    result = new McTokenModel
                    {
                        Id = mcConnection.Id,
                        ConnectionName = mcConnection.ConnectionName,
                        Token = null,
                        ErrorCode = rre.HResult,
                        ErrorReason = $"{rre.CombineMessages()} {errorMessage}"
                    };
                    Log.DebugFormat("reseived msg: {0}", errorMessage);
                }
                catch (Exception e)
                {
                    // Any other exception also becomes an error result that keeps its HResult and
                    // combined messages.
                    result = new McTokenModel
                    {
                        Id = mcConnection.Id,
                        ConnectionName = mcConnection.ConnectionName,
                        Token = null,
                        ErrorCode = e.HResult,
                        ErrorReason = e.CombineMessages()
                    };
                }
            }
            else
            {
                // ErrorCode is left as it was on the new model, so GetMcTokensAsync treats this
                // result by its ErrorCode, not by this reason.
                result.ErrorReason = Resources.Error_NullPassword;
            }
            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Refreshes the authentication tokens for Mobicontrol connections.
        /// </summary>
        /// <param name="mcTokens">The Mobicontrol tokens.</param>
        /// <returns>The list of Mobicontrol authentication tokens.</returns>
        public async Task<IEnumerable<McTokenModel>> RefreshMcTokensAsync(IEnumerable<McTokenModel> mcTokens)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            if (mcTokens == null)
            {
                throw new ArgumentNullException(nameof(mcTokens));
            }

            var result = new List<McTokenModel>();

            // Tokens are refreshed one at a time in input order, and each result keeps the
            // position of its input.
            foreach (var mcToken in mcTokens)
            {
                var refreshedToken = await RefreshMcTokenAsync(mcToken);

                result.Add(refreshedToken);
            }

            Log.TraceEnd();

            return result;
        }


        /// <summary>
        /// Refreshes the authentication token for the Mobicontrol connection.
        /// </summary>
        /// <param name="mcToken">The Mobicontrol token.</param>
        /// <returns>The Mobicontrol authentication token.</returns>
        public async Task<McTokenModel> RefreshMcTokenAsync(McTokenModel mcToken)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            if (mcToken == null)
            {
                throw new ArgumentNullException(nameof(mcToken));
            }

            // The result starts as a copy of the input's Id, name and token, so the old token is
            // returned unchanged if the refresh call returns null.
            var result = new McTokenModel
            {
                Id = mcToken.Id,
                ConnectionName = mcToken.ConnectionName,
                Token = mcToken.Token
            };

            // A missing refresh token throws instead of producing an error result. Inside
            // RefreshMcTokensAsync this also stops the remaining tokens.
            if (string.IsNullOrEmpty(mcToken.Token.RefreshToken))
            {
                Log.WarnFormat("MC token `{0}` doesn`t have the refresh token.", mcToken.ConnectionName);
                throw new ArgumentNullException(nameof(mcToken.Token.RefreshToken));
            }

            // The connection is looked up again by Id for its client id, secret and URL. If the
            // connection no longer exists, NotFoundException is thrown here, outside the try.
            var mcConnection = await GetByIdAsync(mcToken.Id);

            //Create the connection client to Mobicontrol.
            var mobicontrolClient = McPublicServiceClient ?? GetMcServiceClient(mcConnection);
            var oauthConfig = new JwtAudience
            {
                ClientId = mcConnection.ClientId,
                Base64Secret = mcConnection.StoreClientSecret,
                GrantType = mcConnection.GrantType
            };

            try
            {
                // The refresh uses OAuth settings built the same way as the original request in
                // GetMcTokenAsync.
                var token = await mobicontrolClient.RequestToRefreshToken(
                    oauthConfig, mcToken.Token.RefreshToken);

                if (token != null)
                {
                    result.Token = token;
                }
            }
            catch (PublicSecurityException pse)
            {
                // On failure the token is cleared and the error fields are set, mapping exceptions
                // as GetMcTokenAsync does except that response bodies aren't parsed.
                result.Token = null;
                result.ErrorCode = pse.HResult;
                result.ErrorReason = Resources.Error_MCNotRegistered;
            }
            catch (SecurityException se)
            {
                result.Token = null;
                result.ErrorCode = se.HResult;
                result.ErrorReason = Resources.Authorization_NotAuthorized;
            }
            catch (Exception e)
            {
                result.Token = null;
                result.ErrorCode = e.HResult;
                result.ErrorReason = e.CombineMessages();
            }
            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Gets the Mobicontrol integration information.
        /// </summary>
        /// <param name="dbConnectionModel">The database connection information.</param>
        /// <param name="saAccessUri">The ValraNix access uri.</param>
        /// <returns>The Mobicontrol integration information.</returns>
        public async Task<McConnectionClientModel> GetMcIntegrationInfoAsync(DatabaseConnectionModel dbConnectionModel, ValraNixUri saAccessUri)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            if (dbConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(dbConnectionModel));
            }

            // SQL Server login mode needs both user name and password. Other modes get integrated
            // security in BuildConnectionString and skip these checks.
            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.SqlServer)
            {
                if (string.IsNullOrEmpty(dbConnectionModel.UserName))
                {
                    throw new ArgumentException(nameof(dbConnectionModel.UserName));
                }

                if (string.IsNullOrEmpty(dbConnectionModel.Password))
                {
                    throw new ArgumentException(nameof(dbConnectionModel.Password));
                }
            }

            // Format "N" gives 32 hex digits with no hyphens.
            var clientId = Guid.NewGuid().ToString("N");
            // 32 random bytes from the cryptographic generator encode to a 44-character Base64
            // secret.
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            var clientSecret = Convert.ToBase64String(bytes);
            // The secret's UTF-8 bytes are hashed with SHA-256. The loop below turns the 32-byte
            // hash into 64 lowercase hex characters, two per byte through "x2".
            var hash = new SHA256CryptoServiceProvider()
                .ComputeHash(Encoding.UTF8.GetBytes(clientSecret), 0, Encoding.UTF8.GetByteCount(clientSecret));
            var clientSecretHash = new StringBuilder(2 * hash.Length);
            foreach (var t in hash)
            {
                clientSecretHash.AppendFormat("{0:x2}", t);
            }

            // Only the hash goes to the integration provider, together with the new client id. The
            // plain secret is returned to the caller below.
            var connectionString = BuildConnectionString(dbConnectionModel);
            var mcIntegrationModel = await McIntegrationProvider.GetMcIntegrationInfoAsync(
                connectionString, clientId, clientSecretHash.ToString(), saAccessUri.Uri);
            McConnectionClientModel result = null;

            if (mcIntegrationModel != null)
            {
                // The Update flags are set so that a caller saving this model as a connection
                // writes the new secret and certificate data. UpdateAsync, for example, reads
                // UpdateClientSecret.
                result = new McConnectionClientModel
                {
                    McApiClientId = mcIntegrationModel.McApiClientId,
                    AccessUrl = dbConnectionModel.AccessUrl,
                    ClientId = clientId,
                    UpdateClientSecret = true,
                    ClientSecret = clientSecret,
                    UpdateRCCertificateData = true,
                    RCCertificateData = mcIntegrationModel.RCCertificateData,
                    UpdateRCKeyData = true,
                    RCKeyData = mcIntegrationModel.RCKeyData
                };
            }
            else
            {
                // A null result from the integration provider becomes an HTTP 500 response for the
                // caller.
                Log.Error("Certificate Data was not returned.");
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            Log.TraceEnd();

            return result;
        }


        /// <summary>
        /// Updates the Mobicontrol integration associate information.
        /// </summary>
        /// <param name="dbConnectionModel">The sqlServer connection information.</param>
        /// <param name="mcConnectionId">The Mobicontrol connection Id.</param>
        /// <param name="saAccessUri">The ValraNix access uri.</param>
        /// <returns>The task.</returns>
        public async Task UpdateMcAssociationInfoAsync(DatabaseConnectionModel dbConnectionModel, int mcConnectionId, ValraNixUri saAccessUri)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            if (dbConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(dbConnectionModel));
            }

            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.SqlServer)
            {
                if (string.IsNullOrEmpty(dbConnectionModel.UserName))
                {
                    throw new ArgumentException(nameof(dbConnectionModel.UserName));
                }

                if (string.IsNullOrEmpty(dbConnectionModel.Password))
                {
                    throw new ArgumentException(nameof(dbConnectionModel.Password));
                }
            }

            var connectionString = BuildConnectionString(dbConnectionModel);
            // For example, mcConnectionId 5 gives
            // "/#/home/dashboard/remoteControl?mcId=mc-5&deviceId=", which ends with an empty
            // deviceId value.
            var urlFragment = $"/#/home/dashboard/remoteControl?mcId=mc-{mcConnectionId}&deviceId=";

            await McIntegrationProvider.UpdateMcAssociationInfoAsync(connectionString, urlFragment, saAccessUri.Uri);

            Log.TraceEnd();
        }

        /// <summary>
        /// Deletes the Mobicontrol integration information.
        /// </summary>
        /// <param name="dbConnectionModel">The database connection information.</param>
        /// <param name="mcApiClientId">The Mobicontrol ApiClientId.</param>
        /// <returns>The task.</returns>
        public async Task DeleteMcIntegrationInfoAsync(DatabaseConnectionModel dbConnectionModel,
            int mcApiClientId)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            if (dbConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(dbConnectionModel));
            }

            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.SqlServer)
            {
                if (string.IsNullOrEmpty(dbConnectionModel.UserName))
                {
                    throw new ArgumentException(nameof(dbConnectionModel.UserName));
                }

                if (string.IsNullOrEmpty(dbConnectionModel.Password))
                {
                    throw new ArgumentException(nameof(dbConnectionModel.Password));
                }
            }

            var connectionString = BuildConnectionString(dbConnectionModel);

            await McIntegrationProvider.DeleteMcIntegrationInfoAsync(connectionString, mcApiClientId);

            Log.TraceEnd();
        }

        /// <summary>
        /// Gets the Mobicontrol Service client.
        /// </summary>
        /// <param name="mcConnectionModel">The Mobicontrol connection model.</param>
        /// <returns>The Mobicontrol service client.</returns>
        public static McPublicServiceClient GetMcServiceClient(McConnectionModel mcConnectionModel)
        {
            if (!FeatureToggles.IsEnabled("MobiControlConnections"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "MobiControlConnections");
                throw new NotFoundException();
            }

            if (mcConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(mcConnectionModel));
            }

            // A null AccessUrl throws ArgumentNullException, and a relative or malformed one
            // throws UriFormatException. Port returns the scheme's default, such as 443 for https,
            // when the URL names no port.
            var accessUri = new Uri(mcConnectionModel.AccessUrl);

            // IsUntrustedCertificate is false, so the built client keeps certificate checks on.
            var mcApiConfig = new RestApiConfigSection
            {
                Name = mcConnectionModel.ConnectionName,
                BaseUri = mcConnectionModel.AccessUrl,
                PortNumber = accessUri.Port,
                IsUntrustedCertificate = false
            };

            return new McPublicServiceClient(mcApiConfig);

        }

        /// <summary>
        /// Determines whether this instance is system administrator.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is system administrator; otherwise, <c>false</c>.
        /// </returns>
        private bool IsSystemAdministrator()
        {
            // True only when the principal holds a claim of type "SystemAdmin" with the value
            // "true". AddAsync, UpdateAsync and DeleteAsync depend on it.
            return CurrentPrincipal.HasClaim("SystemAdmin", "true");
        }

        /// <summary>
        /// Builds the database connection string.
        /// </summary>
        /// <param name="dbConnectionModel">The database connection information.</param>
        /// <returns>The database connection string.</returns>
        private static string BuildConnectionString(DatabaseConnectionModel dbConnectionModel)
        {
            // Integrated security is the default. Only SqlServer mode replaces it with a quoted
            // user id and password.
            var authenticationString = UseIntegratedSecurity;
            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.SqlServer)
            {
                authenticationString = string.Format(CultureInfo.InvariantCulture, "User ID={0};Password={1}",
                    QuoteConnectionValue(dbConnectionModel.UserName), QuoteConnectionValue(dbConnectionModel.Password));
            }

            // For example, server "srv" and database "db" in integrated mode give "Data
            // Source="srv";Initial Catalog="db";Integrated
            // Security=True;Encrypt=True;TrustServerCertificate=False". The values are enclosed in
            // double quotes, with embedded double quotes doubled.
            return string.Format(CultureInfo.InvariantCulture, "Data Source={0};Initial Catalog={1};{2};{3}",
                QuoteConnectionValue(dbConnectionModel.ServerName), QuoteConnectionValue(dbConnectionModel.DatabaseName),
                authenticationString, EncryptionSettingString);
        }

        /// <summary>
        /// Encloses a connection string value in double quotes so it is read as a single value.
        /// </summary>
        private static string QuoteConnectionValue(string value)
        {
            // Null passes through, and string.Format renders it as empty, so a null server name
            // gives "Data Source=;".
            if (value == null)
            {
                return value;
            }

            // For example, a"b becomes "a""b" with the outer quotes, so semicolons or quotes
            // inside the value can't split the string.
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Builds the default connection from configuration on each call, with Id 0. It includes
        /// the client secret only when withClientSecret is true, and the name falls back to
        /// "Default Instance" when configuration gives none.
        /// </summary>
        private McConnectionModel GetDefaultMCConnection(bool withClientSecret=false)
        { 
            var availableConfig = ConfigurationProvider?.ReadConfiguration<MCIntegrateConfiguration>();

            // The configured base URI keeps its scheme, host and path, but its port is replaced by
            // PortNumber. AbsoluteUri below turns the result into a string.
            var mcServiceUri = new UriBuilder(new Uri(DefaultMcClientApiConfig.BaseUri))
            {
                Port = DefaultMcClientApiConfig.PortNumber
            };

            var nativeLogOnConfig = ConfigurationProvider?.ReadConfiguration<NativeLogOnConfig>();

            // GrantType is "password" when native log-on is enabled or its configuration is
            // missing, and "code" only when native log-on is explicitly disabled.
            return new McConnectionModel
            {
                Id = 0,
                ConnectionName = availableConfig?.MCConnectionName ?? "Default Instance",
                AccessUrl = mcServiceUri.Uri.AbsoluteUri,
                ClientId = DefaultMcClientOAuthConfig?.ClientId,
                StoreClientSecret = withClientSecret ? DefaultMcClientOAuthConfig?.Base64Secret : null,
                GrantType = (nativeLogOnConfig?.Enabled ?? true) ? "password" : "code"
            };

        }
    }
}
