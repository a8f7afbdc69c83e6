/*
 * Defines hidden actions that run on a protocol adapter, split by whether the UI may start them.
 * It also maps the remote update's external id to an internal one. Static fields initialize top to
 * bottom, so All sees both lists already filled.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services.ProtocolAdapters;

internal class ProtocolAdapterLevelActions
{
    public static readonly Action RemoteUpdate = new()
    {
        Id = "UpdateProtocolAdapterVersionRemotely",
        Hint = "Have the PA fetch a portable installer package from the File Store and update itself",
        Hidden = true
    };

    public static readonly Action UpdateWebhookReceiverSettings = new()
    {
        Id = "UpdateWebhookReceiverSettings",
        Hidden = true,
    };

    /// <summary>
    /// Only RemoteUpdate has an entry, so lookups for UpdateWebhookReceiverSettings find nothing
    /// here.
    /// </summary>
    public static readonly Dictionary<string, string> ExternalToInternalIdMap = new()
    {
        { RemoteUpdate.Id, "UpdatePAFromPortableInstaller" },
    };

    public static List<Action> CanBeRunFromUi = [RemoteUpdate];

    public static List<Action> CanOnlyBeRunInternally = [UpdateWebhookReceiverSettings];

    /// <summary>
    /// This must stay below both lists; if moved above, Concat would receive null and type
    /// initialization would fail.
    /// </summary>
    public static List<Action> All = CanBeRunFromUi.Concat(CanOnlyBeRunInternally).ToList();
}
