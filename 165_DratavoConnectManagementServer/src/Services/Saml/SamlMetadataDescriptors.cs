using System.Security.Cryptography.X509Certificates;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// The signed SAML metadata this server publishes for one service-provider descriptor.
/// </summary>
public class MetadataDescriptor : EntityDescriptor
{
    public MetadataDescriptor(string entityId, SpMetadataDescriptor spDescriptor)
        : base(new Saml2Configuration { Issuer = entityId })
    {
        SPSsoDescriptor = spDescriptor;
    }

    public string SignatureAlgorithm
    {
        get => Config.SignatureAlgorithm;
        set => Config.SignatureAlgorithm = value;
    }

    public new X509Certificate2 MetadataSigningCertificate
    {
        get => base.MetadataSigningCertificate;
        set => base.MetadataSigningCertificate = value;
    }
}

/// <summary>
/// The service-provider part of the metadata: where assertions are posted, what must be signed,
/// and the certificates for signing and encryption.
/// </summary>
public class SpMetadataDescriptor : SPSsoDescriptor
{
    public SpMetadataDescriptor(
        List<AssertionConsumerService> assertionConsumerServices,
        bool authnRequestsSigned,
        bool wantAssertionsSigned,
        X509Certificate2 signingCertificate,
        X509Certificate2 encryptionCertificate,
        Uri nameIdFormat)
    {
        AssertionConsumerServices = assertionConsumerServices;
        AuthnRequestsSigned = authnRequestsSigned;
        WantAssertionsSigned = wantAssertionsSigned;
        SigningCertificates = [signingCertificate];
        EncryptionCertificates = [encryptionCertificate];
        NameIDFormats = [nameIdFormat];
    }
}
