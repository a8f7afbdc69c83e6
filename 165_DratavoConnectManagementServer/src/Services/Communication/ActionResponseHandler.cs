/*
 * Callback signature receiving the database context, an ActionResponse message from the
 * transaction engine, and a rule history id that may be null.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
    public delegate void ActionResponseHandler(ApplicationDbContext context, ActionResponse actionResponse, int? ruleHistoryId);
}
