namespace Dratavo.IoT.ManagementServer.Services.Messaging;

/// <summary>
/// Used to classify MessageTypes of Sms Messages
/// </summary>
public enum SmsMessageTypes : byte
{
    /// <summary>
    /// The values are implicit, starting at 0 with a byte base type. Inserting a member shifts
    /// every later value.
    /// </summary>
    Common,
    DevicesRelated
}
