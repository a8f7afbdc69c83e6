/*
 * Holds a global action's optional error code and group name as an action context bag item.
 */
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global;

    /// <summary>
    /// GroupName is null when omitted.
    /// </summary>
    public record GlobalActionResponseBagItem(ErrorCode? ErrorCode, string GroupName = null) : IActionContextBagItem;
