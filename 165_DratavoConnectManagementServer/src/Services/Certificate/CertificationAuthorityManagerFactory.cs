/*
 * Builds the certificate-authority manager that matches a stored authority template. It reads the
 * template's authority type, deserializes its JSON settings into the type-specific configuration
 * and returns the manager for that backend. ADCS settings are checked before a manager is built:
 * the settings for the chosen mode must be present, and in non-SCEP mode only certain protocol and
 * authentication pairs pass. The encryption service goes only to the EJBCA manager, and the
 * CloudLink connection factory goes only to the ADCS proxy.
 */
using System.Text.Json;
using Dratavo.Connect.CloudLinkIntegration;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public class CertificationAuthorityManagerFactory : ICertificationAuthorityManagerFactory
{
    public CertificationAuthorityManagerFactory(IEncryptionService encryptionService, ICloudLinkConnectionFactory cloudLinkConnectionFactory)
    {
        EncryptionService = encryptionService;
        CloudLinkConnectionFactory = cloudLinkConnectionFactory;
    }

    private IEncryptionService EncryptionService { get; }

    private ICloudLinkConnectionFactory CloudLinkConnectionFactory { get; }

    /// <summary>
    /// A null template is rejected with NullCertificateAuthority before anything is deserialized.
    /// </summary>
    public ICertificationAuthorityManager CreateManager(CertificateAuthorityTemplate certificationAuthority, string? caAuthorityNameServerSide = null)
    {
        if (certificationAuthority == null)
        {
            throw new InvalidArgumentException(ErrorCode.NullCertificateAuthority, nameof(certificationAuthority));
        }
        // A server-side name, when given, replaces the template's own name; the EJBCA manager is
        // built without any name.
        string certificationAuthorityName = caAuthorityNameServerSide ?? certificationAuthority.Name;
        switch (certificationAuthority.AuthorityType)
        {
            case CAType.Generic_SCEP:
                {
                    var configuration = JsonSerializer.Deserialize<GenericSCEPTemplate>(certificationAuthority.TemplateJson!);
                    return new GenericScepCertificationAuthorityManager(certificationAuthorityName!, configuration);
                }
            case CAType.ADCS:
                {
                    var configuration = JsonSerializer.Deserialize<AdcsTemplate>(certificationAuthority.TemplateJson!);
                    // UseScep decides which sub-template is required: the PKI template when it is
                    // false and the SCEP template when it is true.
                    if (!configuration.UseScep && configuration.AdcsPkiTemplate == null)
                    {
                        throw new InvalidArgumentException(ErrorCode.PkiConfigurationNull, nameof(configuration.AdcsPkiTemplate));
                    }
                    else if (configuration.UseScep && configuration.AdcsScepTemplate == null)
                    {
                        throw new InvalidArgumentException(ErrorCode.ScepConfigurationNull, nameof(configuration.AdcsScepTemplate));
                    }
                    if (!configuration.UseScep)
                    {
                        // Only two protocol and authentication pairs are accepted. For example,
                        // (Https, Kerberos) matches the DCOM/Https catch-all and throws
                        // InvalidAdcsAuthenticationtype, while a protocol other than DCOM or Https
                        // reaches the default case and throws InvalidAdcsProtocol.
                        switch (configuration.AdcsPkiTemplate!.Protocol, configuration.AdcsPkiTemplate.AdcsAuthenticationType)
                        {
                            case (AdcsProtocol.DCOM, AdcsAuthenticationType.Kerberos):
                                break;
                            case (AdcsProtocol.Https, AdcsAuthenticationType.UserNamePassword):
                                break;
                            case (AdcsProtocol.DCOM, _):
                            case (AdcsProtocol.Https, _):
                                throw new InvalidArgumentException(ErrorCode.InvalidAdcsAuthenticationtype, nameof(configuration.AdcsPkiTemplate.AdcsAuthenticationType));
                            default:
                                throw new InvalidArgumentException(ErrorCode.InvalidAdcsProtocol, nameof(configuration.AdcsPkiTemplate.Protocol));
                        }
                    }

                    // When a CloudLink agent is attached, the request goes through a proxy over
                    // that agent, which needs a non-empty ClaId; otherwise a local ADCS manager is
                    // built.
                    if (certificationAuthority.CloudLinkAgent != null)
                    {
                        if (string.IsNullOrEmpty(certificationAuthority.CloudLinkAgent.ClaId))
                        {
                            throw new InvalidStateException(ErrorCode.CloudLinkAgentIsNotConfigured);
                        }
                        return new AdcsCertificationAuthorityManagerProxy(certificationAuthorityName!, configuration, CloudLinkConnectionFactory, certificationAuthority.CloudLinkAgent);
                    }
                    return new AdcsCertificationAuthorityManager(certificationAuthorityName!, configuration, configuration.AdcsScepTemplate!);
                }
            case CAType.EJBCA:
                {
                    // Unlike the other branches, a null EJBCA configuration gets its own
                    // EbjcaConfigurationNull error.
                    var ejbcaEstConfiguration = JsonSerializer.Deserialize<EjbcaTemplate>(certificationAuthority.TemplateJson!);
                    if (ejbcaEstConfiguration == null)
                    {
                        throw new InvalidArgumentException(ErrorCode.EbjcaConfigurationNull, nameof(ejbcaEstConfiguration));
                    }
                    return new EjbcaCertificationAuthorityManager(ejbcaEstConfiguration, EncryptionService);
                }
            // Any authority type without a case above throws NotImplementedException.
            default:
                throw new NotImplementedException();
        }
    }
}
