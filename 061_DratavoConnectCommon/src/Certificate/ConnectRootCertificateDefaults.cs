using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Common.Certificate;

/// <summary>
/// What a generated Connect root certificate is made and stored with: the installer (007) and the
/// management server (165) generate it and save it as the Ssl root of the management server.
/// </summary>
public static class ConnectRootCertificateDefaults
{
    public static X500DistinguishedName RootDistinguishedName =>
        new("CN=DratavoConnectRoot, O=DRATAVO RIL, L=Waterloo, S=ON, C=CA");

    public static CertificateType CertificateType => CertificateType.root;

    public static Protocol Protocol => Protocol.Ssl;

    public static ComponentType ComponentType => ComponentType.ManagementServer;

    public static ComponentType ComponentTypeConnectedTo => ComponentType.ManagementServer;

    /// <summary>
    /// A new random password for the root certificate's .pfx (32 hex digits).
    /// </summary>
    public static string GeneratePassword() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
}
