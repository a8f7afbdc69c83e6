/*
 * Adds challenge and fingerprint settings to the base SCEP configuration; the factory passes it on
 * through an as cast.
 */
using System;

namespace Dratavo.CertificateManagement.Model;

public class AdcsScepConfiguration : ScepConfiguration
{
    public Uri ChallengeUrl { get; set; }
    public bool UseStaticChallenge { get; set; }
    public Password? StaticChallenge { get; set; }
    public string Fingerprint { get; set; }
}
