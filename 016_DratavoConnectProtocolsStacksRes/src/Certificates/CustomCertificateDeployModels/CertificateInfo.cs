namespace Dratavo.Connect.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;

using System.Text.Json.Serialization;

/// <summary>
/// Model holding information about printer certificate used in Epson JSON messages
/// </summary>
public class CertificateInfo
{
    /// <summary>
    /// Gets or sets type of certificate: "CLIENT" / "CA" / "SELFSIGNED"
    /// </summary>
    public CertificateType Type { get; set; }

    /// <summary>
    /// Gets or sets purpose of certificate: "WIRELESSLAN" / "WIREDLAN" / "SSLTLS" / "IPSEC" / "IEEE8021X"
    /// </summary>
    public CertificatePurpose Purpose { get; set; }

    /// <summary>
    /// Gets or sets certificate index
    /// </summary>
    public int Index { get; set; }
    
    /// <summary>
    /// Gets or sets device certificate CN
    /// </summary>
    public string CN { get; set; }

    /// <summary>
    /// Gets or sets device certificate SerialNumber
    /// </summary>
    public string SerialNumber { get; set; }
}

/// <summary>
/// JsonStringEnumConverter reads and writes member names, so these names are the JSON wire values
/// and renaming one changes the message format.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum CertificateType
{
    CLIENT,
    CA,
    SELFSIGNED,
}

/// <summary>
/// Same rule as CertificateType: the names as written are the strings sent and expected in JSON.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum CertificatePurpose
{
    WIRELESSLAN,
    WIREDLAN,
    SSLTLS,
    IPSEC,
    IEEE8021X,
}
