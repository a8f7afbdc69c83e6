using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Filters;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class DbContextTransactionFilterTests
{
    [Fact]
    public async Task WritesOfAnActionThatAnswersNotFoundAreRolledBack()
    {
        // An in-memory SQLite database lasts only while this connection stays open, and the
        // context shares it.
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        using var context = new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(connection).Options, false);
        // The table is created outside the filter, so only the insert is inside its transaction.
        context.Database.ExecuteSqlRaw("CREATE TABLE Items (Id INTEGER)");
        var actionContext = new ActionContext(new DefaultHttpContext(), new RouteData(), new ActionDescriptor());
        var filters = new List<IFilterMetadata>();

        await new DbContextTransactionFilter(context).OnActionExecutionAsync(
            new ActionExecutingContext(actionContext, filters, new Dictionary<string, object>(), null),
            () =>
            {
                context.Database.ExecuteSqlRaw("INSERT INTO Items VALUES (1)");
                // The action throws nothing; the not-found result alone has to cause the rollback.
                return Task.FromResult(new ActionExecutedContext(actionContext, filters, null) { Result = new NotFoundResult() });
            });

        using var count = connection.CreateCommand();
        count.CommandText = "SELECT COUNT(*) FROM Items";
        // SQLite returns COUNT(*) as a long.
        Assert.Equal(0L, count.ExecuteScalar());
    }
}
