/*
 * Answers per action id: its property reservations and whether external integration is enabled for
 * it.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

public interface IActionInfoResolverService
{
    IList<string> GetActionPropertyReservations(string actionId);

    bool IsExternalIntegrationEnabledForAction(string actionId);
}
