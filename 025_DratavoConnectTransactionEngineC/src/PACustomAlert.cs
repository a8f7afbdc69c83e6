using Dratavo.Connect.Common.Definitions;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// Mqtt protocol adapter custom alert.
/// </summary>
public class PACustomAlert
{
    /// <summary>
    /// ProtocolInternalId and ProtocolInstanceAddress identify which configured instance raised the
    /// alert.
    /// </summary>
    public string ProtocolAdapterInternalId { get; set; }

    /// <summary>
    /// Defined in the toml file for each instance
    /// </summary>
    public string ProtocolInternalId { get; set; }

    /// <summary>
    /// Defined in the toml file for each instance
    /// </summary>
    public string ProtocolInstanceAddress { get; set; }

    public PACustomAlertMessage Message { get; set; }
}
