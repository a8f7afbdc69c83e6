using Dratavo.Utilities;

namespace Dratavo.CertificateManagement.Model;

/// <summary>
///     Generic SCEP configuration
/// </summary>
public class GenericScepConfiguration : ScepConfiguration
{
    /// <summary>
    /// A value indicating whether to use a static challenge.
    /// </summary>
    public bool UseStaticChallenge { get; set; }

    /// <summary>
    /// The static challenge to use if the <see cref="UseStaticChallenge"/> value is set to <c>True</c>.
    /// </summary>
    [Secure]
    public Password? StaticChallenge { get; set; }

    /// <summary>
    /// The desired fingerprint hash algorithm is to use in the SCEP server.
    /// </summary>
    public string Fingerprint { get; set; }
}
