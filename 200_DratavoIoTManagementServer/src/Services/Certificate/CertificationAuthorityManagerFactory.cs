/*
 * Builds the certification authority manager that matches a stored authority template's type. It
 * first deserializes the template's TemplateJson into the type-specific template and checks that
 * configuration. Software authorities get a generic SCEP manager. ADCS authorities get a direct
 * manager, or a proxy that uses the injected connection factory when a cloud link agent is set.
 * EJBCA authorities get a manager that receives the injected encryption service. Any other type
 * throws NotImplementedException.
 */
using System;
using System.Text.Json;
using Dratavo.IoT.CloudLinkIntegration;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Services.Encryption;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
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
        /// When caAuthorityNameServerSide is not null, it replaces the template's Name as the
        /// authority name given to the SCEP and ADCS managers. The EJBCA manager is built without a
        /// name.
        /// </summary>
        public ICertificationAuthorityManager CreateManager(
            CertificateAuthorityTemplate certificationAuthority,
            string? caAuthorityNameServerSide = null)
        {
            if (certificationAuthority == null)
            {
                throw new InvalidArgumentException(ErrorCode.BadArgument, nameof(certificationAuthority));
            }

            var authorizationAuthorityName = caAuthorityNameServerSide ?? certificationAuthority.Name;
            switch (certificationAuthority.AuthorityType)
            {
                case CAType.SoftwareCertificateAuthority:
                    // TemplateJson is parsed with default JsonSerializer options, so property
                    // names must match case exactly. Malformed JSON throws JsonException, and a
                    // JSON null yields a null template that is handed on as is.
                    var genericScepTemplate = JsonSerializer.Deserialize<GenericSCEPTemplate>(certificationAuthority.TemplateJson);
                    return new GenericScepCertificationAuthorityManager(authorizationAuthorityName, genericScepTemplate);
                case CAType.Windows_ADCS:
                    var adcsTemplate = JsonSerializer.Deserialize<AdcsTemplate>(certificationAuthority.TemplateJson);

                    // Without SCEP, the PKI template must be present and must specify NTLM with
                    // default credentials over DCOM. Any other authentication type or protocol is
                    // rejected.
                    if (!adcsTemplate.UseScep)
                    {
                        if (adcsTemplate.AdcsPkiTemplate == null)
                        {
                            throw new InvalidArgumentException(ErrorCode.AdcsPkiTemplateIsNull, nameof(adcsTemplate.AdcsPkiTemplate));
                        }

                        if (adcsTemplate.AdcsPkiTemplate.AdcsAuthenticationType != AdcsAuthenticationType.NtlmWithDefaultCredentials)
                        {
                            throw new InvalidArgumentException(ErrorCode.UnsupportedConfigurationForThisCaType, nameof(adcsTemplate.AdcsPkiTemplate.AdcsAuthenticationType));
                        }

                        if (adcsTemplate.AdcsPkiTemplate.Protocol != AdcsProtocol.Dcom)
                        {
                            throw new InvalidArgumentException(ErrorCode.UnsupportedProtocolForThisCaType, nameof(adcsTemplate.AdcsPkiTemplate.Protocol));
                        }
                    }
                    else
                    {
                        if (adcsTemplate.AdcsScepTemplate == null)
                        {
                            throw new InvalidArgumentException(ErrorCode.AdcsScepTemplateIsNull, nameof(adcsTemplate.AdcsScepTemplate));
                        }
                    }

                    // Template validation runs before this check, so a bad template is reported
                    // ahead of a missing ClaId. With an agent present, the proxy is returned
                    // instead of the direct manager.
                    if (certificationAuthority.CloudLinkAgent != null)
                    {
                        if (string.IsNullOrEmpty(certificationAuthority.CloudLinkAgent.ClaId))
                        {
                            throw new InvalidStateException(WebEntities.ErrorCode.MissingClaId);
                        }

                        return new AdcsCertificationAuthorityManagerProxy(authorizationAuthorityName, adcsTemplate, CloudLinkConnectionFactory, certificationAuthority.CloudLinkAgent);
                    }

                    // This value is passed even when UseScep is false, and then it can be null
                    // because only the SCEP branch requires it.
                    var adcsScepTemplate = adcsTemplate.AdcsScepTemplate;
                    return new AdcsCertificationAuthorityManager(authorizationAuthorityName, adcsTemplate, adcsScepTemplate);
                case CAType.Windows_EJBCA:
                    var ejbcaTemplate = JsonSerializer.Deserialize<EjbcaTemplate>(certificationAuthority.TemplateJson);

                    // This is the only branch that rejects a null deserialized template.
                    if (ejbcaTemplate == null)
                    {
                        throw new InvalidArgumentException(ErrorCode.EjbcaEstConfigurationIsNull, "ejbcaEstConfiguration");
                    }

                    return new EjbcaCertificationAuthorityManager(ejbcaTemplate, EncryptionService);

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
