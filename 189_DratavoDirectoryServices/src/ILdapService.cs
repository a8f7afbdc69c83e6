using System.DirectoryServices.Protocols;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.DirectoryServices;

/// <summary>
/// Entry point for directory access: builds a context from connection info, checks connectivity and
/// returns the default schema for a provider type.
/// </summary>
public interface ILdapService
{
    /// <summary>
    /// Creates the context.
    /// </summary>
    IDirectoryServiceContext CreateContext(LdapConnectionInfo connectionInfo);

    /// <summary>
    /// Tests the connection.
    /// </summary>
    void TestConnection(LdapConnectionInfo connectionInfo);

    /// <summary>
    /// Gets the default schema as per the specified provider type.
    /// </summary>
    /// <param name="contextProviderType">Type of the context provider.</param>
    Schema GetDefaultSchema(ContextProviderType contextProviderType);
}
