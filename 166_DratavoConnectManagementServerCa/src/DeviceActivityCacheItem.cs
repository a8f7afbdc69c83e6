namespace Dratavo.Connect.ManagementServer.Cache;

/// <summary>
/// Represents an activity that can be put inside the device's activity cache.
/// </summary>
public record struct DeviceActivityCacheItem
{
    /// <summary>
    /// Initializes a new <see cref="DeviceActivityCacheItem" />.
    /// </summary>
    /// <param name="initiatorId">Indicates the initiator's ID that requested of this activity,
    /// if this in null it is considered as user activity</param>
    /// <param name="chainId">Indicates the activity's chain ID when one activity is chained with another</param>
    /// <param name="initiatorType">Indicates the initiator type (user or system) of this activity</param>
    /// <param name="activityId">
    /// Indicates the id which was read from the input Sp Ins_OIE_V2 output parameter:@ActivityID
    /// </param>
    public DeviceActivityCacheItem(
        int? initiatorId,
        uint? chainId,
        DeviceActivityInitiatorType initiatorType,
        int activityId)
    {
        // A missing initiator is stored as 0, so null and an explicit 0 look the same afterwards.
        InitiatorId = initiatorId.GetValueOrDefault();
        // A missing chain is stored as 0 in the same way, which keeps the struct free of nullable
        // fields.
        ChainId = chainId.GetValueOrDefault();
        // The enum is narrowed to a byte; its values must fit in 0 to 255 or they are truncated.
        InitiatorType = (byte)initiatorType;
        ActivityId = activityId;
    }

    /// <summary>
    /// Gets the initiator's ID, or 0 when there is none.
    /// </summary>
    public int InitiatorId { get; init; }

    /// <summary>
    /// Gets the activity's chain ID, or 0 when there is none.
    /// </summary>
    public uint ChainId { get; init; }

    /// <summary>
    /// Gets the initiator type of this activity.
    /// </summary>
    public byte InitiatorType { get; init; }

    /// <summary>
    /// Gets the activity's ID.
    /// </summary>
    public int ActivityId { get; init; }
}
