using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.CustomerStatisticsService;

/// <summary>
/// Simple DataContract to carry the VPN data result to the on-premises server
/// </summary>
[DataContract]
public sealed class VpnData
{
    /// <summary>
    /// Get or set number of VPN Servers configured
    /// </summary>
    [DataMember]
    public int NumberOfVpnServers
    { get; set; }

    /// <summary>
    /// Number of VPN IP pools configured, sent alongside the server count as a plain integer.
    /// </summary>
    [DataMember]
    public int NumberOfIpPools
    { get; set; }
}
