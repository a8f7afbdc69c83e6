using Dratavo.Connect.Common.Definitions;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// One device reported by an adapter. Unlike DeviceIdentificationInfo it has no numeric DeviceId.
/// </summary>
public class NewDevice
{
    public string DeviceInternalId { get; set; }
    public string ProtocolAdapterInternalId { get; set; }
    public string DeviceProfileInternalId { get; set; }
    public string ProtocolInternalId { get; set; }
    public string ProtocolInstanceAddress { get; set; }
    public string ApiTypeId { get; set; }
    public ConnectionStatusEvent ConnectionStatusEvent { get; set; }
    /// <summary>
    /// Maybe set by LUGI if <see cref="ApiTypeId"/> is enabled for it.
    /// The id on ZeroTouch for a device statically registered on API.
    /// </summary>
    public string ApiDeviceId { get; set; }
}
