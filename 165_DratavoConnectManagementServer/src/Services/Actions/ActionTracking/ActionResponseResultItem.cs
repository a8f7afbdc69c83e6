/*
 * Wraps an ActionResponse so it can be stored in an ActionContextBag and read back with
 * TryGet<ActionResponseResultItem>.
 */
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public class ActionResponseResultItem : IActionContextBagItem
{
    public ActionResponse ActionResponse { get; private set; }

    public ActionResponseResultItem(ActionResponse actionResponse)
    {
        ActionResponse = actionResponse;
    }
}
