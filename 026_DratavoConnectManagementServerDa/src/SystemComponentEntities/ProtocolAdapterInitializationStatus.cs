using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Holds an initialization status of a specified protocol adapter.
/// </summary>
/// <param name="protocolAdapterId">Protocol adapter that this status belongs to.</param>
public class ProtocolAdapterInitializationStatus(int protocolAdapterId)
{
    /// <summary>
    /// The id of the protocol adapter.
    /// </summary>
    public int ProtocolAdapterId { get; } = protocolAdapterId;

    /// <summary>
    /// Dictionary of protocol ids that describes its initialization status.
    /// </summary>
    public Dictionary<int, ProtocolAdapterProtocolInitializationStatus> ProtocolsInitializedStatuses { get; } = new();

    /// <summary>
    /// Check that all protocols are initialized.
    /// </summary>
    /// <returns>True if all are initialized, otherwise false.</returns>
    public bool AllProtocolsAreInitialized() => ProtocolsInitializedStatuses.Values.All(status => status == ProtocolAdapterProtocolInitializationStatus.Success);

    /// <summary>
    /// Single-line form for logs, with the dictionary formatted through DictionaryExtensions.
    /// </summary>
    public override string ToString() => $"[PaId={ProtocolAdapterId} ProtocolsInitializedStatuses={DictionaryExtensions.ToString(ProtocolsInitializedStatuses)}]";
}
