/*
 * Lets EF Core design-time tools build an ApplicationDbContext, reading the configuration file via
 * DbContextFactory's parameterless constructor.
 */
using Microsoft.EntityFrameworkCore.Design;

namespace Dratavo.Connect.ManagementServer.Database
{
    internal class ApplicationDbContextDesignTimeFactory : IDesignTimeDbContextFactory<ApplicationDbContext>
    {
        public ApplicationDbContext CreateDbContext(string[] args)
            => new DbContextFactory().CreateNewApplicationDbContext();
    }
}
