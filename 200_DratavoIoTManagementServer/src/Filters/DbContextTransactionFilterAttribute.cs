using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Filters;

public class DbContextTransactionFilterAttribute : TypeFilterAttribute
{
    public DbContextTransactionFilterAttribute() : base(typeof(DbContextTransactionFilter))
    {
    }
}

public class DbContextTransactionFilter : IAsyncActionFilter
{
    private ApplicationDbContext DbContext { get; }

    public DbContextTransactionFilter(ApplicationDbContext dbContext)
    {
        DbContext = dbContext;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // The transaction is opened before the action runs, so all of the action's database work
        // falls inside it.
        IDbContextTransactionProxy transaction = DbContext.BeginTransaction(true);

        try
        {
            var executedContext = await next().ConfigureAwait(false);

            // Commit happens only for a 2xx status; for example, a 404 or 500 result rolls back.
            // The result has not run yet, so its own status is read first, and an unhandled
            // exception from the action always rolls back.
            var statusCode = (executedContext.Result as IStatusCodeActionResult)?.StatusCode
                ?? context.HttpContext.Response.StatusCode;
            if ((executedContext.Exception == null || executedContext.ExceptionHandled)
                && statusCode is >= 200 and <= 299)
            {
                transaction.Commit();
            }
            else
            {
                transaction.Rollback();
            }
           
            transaction.Dispose();
        }
        catch
        {
            // An exception thrown by the action always rolls back, then is rethrown unchanged.
            transaction.Rollback();
            transaction.Dispose();
            throw;
        }
    }

    public bool IsSuccessStatusCode(HttpResponse response)
    {
        // Both bounds are inclusive, so 200 through 299 count as success.
        return response.StatusCode >= StatusCodes.Status200OK && response.StatusCode <= 299;
    }
}
