/*
 * Wraps each action marked with the attribute in a database transaction on the request's
 * ApplicationDbContext. The transaction commits only when the action succeeds and rolls back
 * otherwise; an exception thrown through next() also rolls back and is rethrown.
 */
using Dratavo.Connect.ManagementServer.Database;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace Dratavo.Connect.ManagementServer.Filters;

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
        // Opened before next() so the action's database work runs inside the transaction.
        using var transaction = DbContext.BeginTransaction(true);
        try
        {
            var executedContext = await next().ConfigureAwait(false);

            // Checks the status of the action result when it declares one, else the status as set
            // when the action has run; an unhandled exception from the action always rolls back.
            var statusCode = (executedContext.Result as IStatusCodeActionResult)?.StatusCode
                ?? context.HttpContext.Response.StatusCode;
            // An action returning 404, or one whose exception was not handled, rolls back even
            // though no exception escapes next().
            if ((executedContext.Exception == null || executedContext.ExceptionHandled)
                && statusCode is >= 200 and <= 299)
            {
                transaction.Commit();
            }
            else
            {
                transaction.Rollback();
            }
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    public bool IsSuccessStatusCode(HttpResponse response)
    {
        return response.StatusCode is >= 200 and <= 299;
    }
}
