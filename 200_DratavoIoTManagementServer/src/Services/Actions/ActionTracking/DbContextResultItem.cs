/*
 * Wraps an ApplicationDbContext as an action result item; the context is set once in the
 * constructor and cannot be changed from outside.
 */
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

public class DbContextResultItem : ActionResultItem
{
    public ApplicationDbContext DbContext { get; private set; }

    public DbContextResultItem(ApplicationDbContext dbContext)
    {
        DbContext = dbContext;
    }
}
