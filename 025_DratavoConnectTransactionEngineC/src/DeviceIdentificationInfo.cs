namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// This class is used to share information about the device.
/// </summary>
public class DeviceIdentificationInfo
{
    /// <summary>
    /// Gets or sets the device identifier.
    /// </summary>
    /// <value>
    /// The device identifier.
    /// </value>
    public int DeviceId
    {
        // The numeric id travels with the string DeviceInternalId. DeviceActionInvocation pairs
        // each entry with the request id at the same position.
        get; set;
    }

    /// <summary>
    /// Gets or sets the name of the protocol adapter.
    /// </summary>
    /// <value>
    /// The name of the protocol adapter.
    /// </value>
    public string ProtocolAdapterInternalId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the device internal id.
    /// </summary>
    /// <value>
    /// The device internal id.
    /// </value>
    public string DeviceInternalId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the name of the protocol instance.
    /// </summary>
    /// <value>
    /// The name of the protocol instance.
    /// </value>
    public string ProtocolInstanceAddress
    {
        get; set;
    }
}
