// Written from its one caller (SecurityDatabaseService's constructor), which takes it but calls no
// member of it; declared nowhere in the repository.
namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>The query executor the security database service is built with.</summary>
    public class DbQueryExecutor
    {
    }
}
