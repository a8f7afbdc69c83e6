namespace Dratavo.IoT.ManagementServer.Services.Messaging;

/// <summary>
/// Used to classify MessageTypes of Email Messages
/// </summary>
public enum EmailMessageTypes : byte
{
    /// <summary>
    /// The values are implicit, starting at 0 with a byte base type. Inserting a member in the
    /// middle shifts every later value.
    /// </summary>
    Common,
    EmailFeedBack,
    DevicesRelated
}
