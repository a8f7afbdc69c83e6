/*
 * Creates application database contexts, either for the default database or for a remote database
 * given by connection string, optionally read-only.
 */
using Microsoft.EntityFrameworkCore;

namespace Dratavo.IoT.ManagementServer.Database;
public interface IMsDbContextFactory
{
    ApplicationDbContext CreateNewApplicationDbContext();
    ApplicationDbContext CreateNewApplicationDbContextForRemoteDb(string remoteConnectionString, bool isReadOnly);
}
