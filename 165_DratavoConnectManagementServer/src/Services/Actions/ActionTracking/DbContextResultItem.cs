/*
 * Carries a database context in the action context bag; the constructor sets it once.
 */
namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

using Dratavo.Connect.ManagementServer.Database;

public class DbContextResultItem : IActionContextBagItem
{
    public ApplicationDbContext DbContext { get; private set; }

    public DbContextResultItem(ApplicationDbContext dbContext)
    {
        DbContext = dbContext;
    }
}
