using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.DirectoryServices
{
	/// <summary>
	/// Opens, checks and describes directory connections for each supported directory type.
	/// </summary>
	public interface IDirectoryService
	{
		/// <summary>
		/// Establishes new Directory Service Context using connection details provided.
		/// </summary>
		IDirectoryServiceContext CreateContext(LdapConnectionInfo connectionInfo);

		/// <summary>
		/// Tries to establish new Directory Service Context using connection details provided.
		/// </summary>
		void TestConnection(LdapConnectionInfo connectionInfo);

		/// <summary>
		/// Generates default schema for specific provider type;
		/// </summary>
		Schema GetDefaultSchema(ContextProviderType contextProviderType);
	}
}
