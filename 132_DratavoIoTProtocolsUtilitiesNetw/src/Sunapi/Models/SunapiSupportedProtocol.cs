namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Sunapi.Models;

/// <summary>
/// The values are single bits, so a device that supports several protocols can report them
/// combined, for example 0x0C means SUNAPI 2.0 together with SUNAPI2_3_1.
/// </summary>
public enum SunapiSupportedProtocol : byte
{
    /// <summary>
    /// Protocol Specification V3.1
    /// </summary>
    SVNP = 0x01,

    /// <summary>
    /// Legacy SUNAPI 1.0
    /// </summary>
    SUNAPI1_0 = 0x02,

    /// <summary>
    /// Wise/T-Series/V9 SUNAPI 2.0
    /// </summary>
    SUNAPI2_0 = 0x04,

    /// <summary>
    /// G4 and later models SUNAP2 2.0 and 2.0.1
    /// </summary>
    SUNAPI2_3_1 = 0x08,

    /// <summary>
    /// Protocol Specification V3.2 and V3.3
    /// </summary>
    SVP = 0x10
}
