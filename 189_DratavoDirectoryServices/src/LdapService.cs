/*
 * Builds directory contexts and default schemas by provider type, using two lookup tables that the
 * constructor fills once, each keyed by ContextProviderType with one factory per provider.
 * CreateContext picks the factory for the connection's provider type and passes it the shared
 * logger and timeout settings. Any failure there is logged and rethrown as a
 * DirectoryServiceException. TestConnection builds a context through CreateContext and disposes it
 * at once, so it succeeds only when a context can be built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;
using Dratavo.DirectoryServices.Providers;
using Dratavo.Utilities;

namespace Dratavo.DirectoryServices
{
    public sealed class LdapService : ILdapService, IDirectoryService
    {
        private readonly ILogger _trace;

        private readonly ILdapTimeoutSettings _connectionSettings;

        /// <summary>
        /// Filled by RegisteContextFactories; a provider type without an entry makes the indexer
        /// throw KeyNotFoundException.
        /// </summary>
        private Dictionary<ContextProviderType, Func<LdapConnectionInfo, IDirectoryServiceContext>> _contextFactories;

        private Dictionary<ContextProviderType, Func<Schema>> _schemaFactories;

        public LdapService(ILogger trace, ILdapTimeoutSettings connectionSettings)
        {
            _trace = trace ?? throw new ArgumentNullException("trace");
            _connectionSettings = connectionSettings ?? throw new ArgumentNullException(nameof(connectionSettings));
            // Both factory tables stay null until this runs, so it must precede any use of the
            // other members.
            RegisteContextFactories();
        }

        public IDirectoryServiceContext CreateContext(LdapConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            try
            {
                // A provider type missing from the table throws KeyNotFoundException, which, like
                // any constructor failure, is logged and rethrown wrapped with the original as
                // inner exception.
                return _contextFactories[connectionInfo.ProviderType](connectionInfo);
            }
            catch (Exception exception)
            {
                _trace.LogError(exception.Message + exception.StackTrace);
                throw new DirectoryServiceException("Unable to establish LDAP connection.", exception);
            }
        }

        public void TestConnection(LdapConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            try
            {
                // The context is disposed straight away; a failure is already wrapped by
                // CreateContext, is logged a second time here and is rethrown with its stack
                // intact.
                CreateContext(connectionInfo).DisposeSafely();
            }
            catch (Exception e)
            {
                _trace.LogError(e.ToString());
                throw;
            }
        }

        public Schema GetDefaultSchema(ContextProviderType contextProviderType)
        {
            // Unlike CreateContext, an unregistered type throws KeyNotFoundException here without
            // being wrapped or logged.
            return _schemaFactories[contextProviderType]();
        }

        private void RegisteContextFactories()
        {
            _contextFactories = new Dictionary<ContextProviderType, Func<LdapConnectionInfo, IDirectoryServiceContext>>();

            _contextFactories.Add(ContextProviderType.Undefined, ldapConnection => new UndefinedContext(ldapConnection, _trace, _connectionSettings));
            _contextFactories.Add(ContextProviderType.ActiveDirectory, ldapConnection => new ActiveDirectoryContext(ldapConnection, _trace, _connectionSettings));
            _contextFactories.Add(ContextProviderType.OpenDirectory, ldapConnection => new OpenDirectoryContext(ldapConnection, _trace, _connectionSettings));
            _contextFactories.Add(ContextProviderType.Domino, ldapConnection => new DominoContext(ldapConnection, _trace, _connectionSettings));

            _schemaFactories = new Dictionary<ContextProviderType, Func<Schema>>();
            _schemaFactories.Add(ContextProviderType.Undefined, UndefinedContext.CreateDefaultSchema);
            _schemaFactories.Add(ContextProviderType.ActiveDirectory, ActiveDirectoryContext.CreateDefaultSchema);
            _schemaFactories.Add(ContextProviderType.OpenDirectory, OpenDirectoryContext.CreateDefaultSchema);
            _schemaFactories.Add(ContextProviderType.Domino, DominoContext.CreateDefaultSchema);
        }
    }
}
