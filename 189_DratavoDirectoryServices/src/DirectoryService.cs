/*
 * Builds directory-service contexts and default schemas by looking up a factory keyed by provider
 * type. The constructor fills both lookup tables, so every public method relies on them.
 * CreateContext logs any failure, including an unregistered provider type, and rethrows it wrapped
 * in a DirectoryServiceException. TestConnection only builds a context and disposes it at once.
 */
using System;
using System.Collections.Generic;
using Unity;
using Dratavo.Diagnostics;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;
using Dratavo.DirectoryServices.Providers;
using Dratavo.Utilities;

namespace Dratavo.DirectoryServices
{
	public sealed class DirectoryService : IDirectoryService
	{
		private readonly IProgramTrace _trace;
		/// <summary>
		/// Each entry builds a context from the connection details plus this service's trace.
		/// </summary>
		private Dictionary<ContextProviderType, Func<LdapConnectionInfo, IDirectoryServiceContext>> _contextFactories;
		private Dictionary<ContextProviderType, Func<Schema>> _schemaFactories;

		[InjectionConstructor]
		public DirectoryService(IProgramTrace trace)
		{
			if (trace == null)
				throw new ArgumentNullException(nameof(trace));

			_trace = trace;

			// Both dictionaries stay null until this runs, so it must finish before any lookup.
			this.RegisteContextFactories();
		}

		public IDirectoryServiceContext CreateContext(LdapConnectionInfo connectionInfo)
		{
			if (connectionInfo == null)
				throw new ArgumentNullException(nameof(connectionInfo));

			try
			{
				// An unregistered provider type throws KeyNotFoundException here, which the catch
				// below wraps like any connection failure.
				var factory = this._contextFactories[connectionInfo.ProviderType];
				return factory(connectionInfo);
			}
			catch (Exception e)
			{
				_trace.LogError(e);

				DirectoryServiceException directoryServiceException = new DirectoryServiceException($"Unable to establish LDAP connection.", e);
				throw directoryServiceException;
			}
		}

		public void TestConnection(LdapConnectionInfo connectionInfo)
		{
			if (connectionInfo == null)
				throw new ArgumentNullException(nameof(connectionInfo));

			try
			{
				// Success means the context was built without throwing; it is disposed
				// immediately. A failure is logged inside CreateContext and again below.
				CreateContext(connectionInfo).DisposeSafely();
			}
			catch (Exception e)
			{
				_trace.LogError(e);
				throw;
			}
		}

		public Schema GetDefaultSchema(ContextProviderType contextProviderType)
		{
			// No wrapping here, so an unregistered type reaches the caller as
			// KeyNotFoundException.
			var factory = this._schemaFactories[contextProviderType];
			return factory();
		}

		private void RegisteContextFactories()
		{
			_contextFactories = new Dictionary<ContextProviderType, Func<LdapConnectionInfo, IDirectoryServiceContext>>();

			// Dictionary.Add throws on a duplicate key, so each provider type can be registered
			// only once.
			_contextFactories.Add(value: ldapConnection => new UndefinedContext(ldapConnection, this._trace), key: ContextProviderType.Undefined);
			_contextFactories.Add(value: ldapConnection => new ActiveDirectoryContext(ldapConnection, this._trace), key: ContextProviderType.ActiveDirectory);
			_contextFactories.Add(value: (ldapConnection) => new OpenDirectoryContext(ldapConnection, this._trace), key: ContextProviderType.OpenDirectory);
			_contextFactories.Add(value: (ldapConnection) => new DominoContext(ldapConnection, this._trace), key: ContextProviderType.Domino);

			_schemaFactories = new Dictionary<ContextProviderType, Func<Schema>>();

			_schemaFactories.Add(key: ContextProviderType.Undefined, value: UndefinedContext.CreateDefaultSchema);
			_schemaFactories.Add(key: ContextProviderType.ActiveDirectory, value: ActiveDirectoryContext.CreateDefaultSchema);
			_schemaFactories.Add(key: ContextProviderType.OpenDirectory, value: OpenDirectoryContext.CreateDefaultSchema);
			_schemaFactories.Add(key: ContextProviderType.Domino, value: DominoContext.CreateDefaultSchema);
		}
	}
}
