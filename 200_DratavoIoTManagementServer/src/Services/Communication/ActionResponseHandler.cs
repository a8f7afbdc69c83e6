using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// ruleHistoryId is nullable, so a response with no rule history arrives as null.
    /// </summary>
    public delegate void ActionResponseHandler(ApplicationDbContext context, ActionResponse actionResponse, int? ruleHistoryId);
}
