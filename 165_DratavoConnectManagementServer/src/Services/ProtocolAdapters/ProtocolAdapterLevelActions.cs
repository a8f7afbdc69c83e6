using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;

/// <summary>
/// Fixed catalogue of actions run at protocol adapter level rather than defined by a protocol.
/// </summary>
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
        Hidden = true
    };

    //Only add to this list if we accept running the UI-level action.
    //NOTE: This is isn't provided in PA version release metadata because the id won't be user-friendly.
    //NOTE2: Dictionary<string, string> external action id to action id
    public static readonly Dictionary<string, string> ExternalToInternalIdMap = new()
    {
        { RemoteUpdate.Id, "UpdatePAFromPortableInstaller" } //external-to-internal-action-id
    };

    //Actions that are meant to be shown and run in/from the UI
    public static List<Action> CanBeRunFromUi = new()
    {
        RemoteUpdate
    };

    //Actions that can only be used internally.
    public static List<Action> CanOnlyBeRunInternally = new()
    {
        UpdateWebhookReceiverSettings
    };

    //A list of actions available to an app/PA to run remotely.
    public static List<Action> All = CanBeRunFromUi.Concat(CanOnlyBeRunInternally).ToList();
}
