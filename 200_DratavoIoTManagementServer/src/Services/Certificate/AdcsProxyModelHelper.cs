/*
 * Maps management-server template entities onto the legacy cloud link contract types sent to the
 * remote ADCS manager. Password and static challenge are sent as base64 of their UTF-8 bytes,
 * which is an encoding and not encryption. Protocol and authentication enums map member by member,
 * and null or unrecognized values become None.
 */
using System;
using System.Text;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using AdcsAuthenticationType = Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.AdcsAuthenticationType;
using AdcsProtocol = Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.AdcsProtocol;
using CertificateTemplate = Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.CertificateTemplate;

// ReSharper disable InconsistentNaming
namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    public static class AdcsProxyModelHelper
    {
        /// <summary>
        /// When AdcsPkiTemplate is null, the ?. chains give null host and URLs and None for
        /// protocol and authentication. Username and password come from the outer template.
        /// </summary>
        public static AdcsConfiguration ConvertAdcsConfig(AdcsTemplate adcsTemplate)
        {
            return new AdcsConfiguration()
            {
                Protocol = ConvertAdcsProtocol(adcsTemplate.AdcsPkiTemplate?.Protocol),
                ServerHostName = adcsTemplate.AdcsPkiTemplate?.ServerHostName,
                PolicyServiceAddress = adcsTemplate.AdcsPkiTemplate?.PolicyUrl.AbsoluteUri,
                EnrolmentServiceAddress = adcsTemplate.AdcsPkiTemplate?.EnrollmentUrl.AbsoluteUri,
                AuthenticationType = ConvertAdcsAuthenticationType(adcsTemplate.AdcsPkiTemplate?.AdcsAuthenticationType),
                UserName = adcsTemplate.Username,
                Password = !string.IsNullOrEmpty(adcsTemplate.Password)
                    ? Convert.ToBase64String(Encoding.UTF8.GetBytes(adcsTemplate.Password))
                    : null
            };
        }
        /// <summary>
        /// A null SCEP template gives a null configuration, which the proxy stores as-is. UseClient
        /// is always true, and the retry delay in seconds feeds RetryTimeout.
        /// </summary>
        public static AdcsScepConfiguration ConvertAdcsScepConfig(AdcsScepTemplate scepTemplate)
        {
            AdcsScepConfiguration config = null;

            if (scepTemplate != null)
            {
                config = new AdcsScepConfiguration()
                {
                    ServiceAddress = scepTemplate.ServiceUrl,
                    UseClient = true,
                    RetryTimeout = scepTemplate.RetryDelayInSeconds,
                    MaxRetries = scepTemplate.RetryAttempts,
                    ChallengeAddress = scepTemplate.ChallengeUrl.AbsoluteUri,
                    UseStaticChallenge = scepTemplate.UseStaticChallenge,
                    StaticChallenge = !string.IsNullOrEmpty(scepTemplate.StaticChallengeKey)
                    ? Convert.ToBase64String(Encoding.UTF8.GetBytes(scepTemplate.StaticChallengeKey))
                    : null
                };
            }

            return config;
        }
        /// <summary>
        /// The subject and alternative subject are passed in already resolved. The target is always
        /// Machine, and the key size enum is cast to its underlying int.
        /// </summary>
        public static CertificateTemplate ConvertCertTemplate(
            ManagementServer.DataStructures.CertificateEntities.CertificateTemplate certTemplate,
            string subjectLine, string altSubjectLine)
        {
            return new CertificateTemplate()
            {
                Name = certTemplate.Name,
                CertificationAuthorityTemplateName = certTemplate.CaAuthorityName,
                CertificateTarget = CertificateTarget.Machine,
                SubjectTemplate = subjectLine,
                AlternativeSubjectTemplate = altSubjectLine,
                CertificateUsage = certTemplate.CertificateUsage.ToKeyUsageFlags(),
                KeySize = (int)certTemplate.KeySize
            };
        }

        #region Helpers
        /// <summary>
        /// Null and any value other than LDAP or ADWS both map to None.
        /// </summary>
        private static AdcsProtocol ConvertAdcsProtocol(ManagementServer.DataStructures.CertificateEntities.AdcsProtocol? protocol)
        {
            if (protocol == null)
            {
                return AdcsProtocol.None;
            }

            return protocol switch
            {
                ManagementServer.DataStructures.CertificateEntities.AdcsProtocol.LDAP => AdcsProtocol.Ldap,
                ManagementServer.DataStructures.CertificateEntities.AdcsProtocol.ADWS => AdcsProtocol.Adws,
                _ => AdcsProtocol.None
            };
        }

        /// <summary>
        /// Null and any value other than Kerberos, Basic or Certificate both map to None.
        /// </summary>
        private static AdcsAuthenticationType ConvertAdcsAuthenticationType(ManagementServer.DataStructures.CertificateEntities.AdcsAuthenticationType? type)
        {
            if (type == null)
            {
                return AdcsAuthenticationType.None;
            }

            return type switch
            {
                ManagementServer.DataStructures.CertificateEntities.AdcsAuthenticationType.Kerberos => AdcsAuthenticationType.Kerberos,
                ManagementServer.DataStructures.CertificateEntities.AdcsAuthenticationType.Basic => AdcsAuthenticationType.Basic,
                ManagementServer.DataStructures.CertificateEntities.AdcsAuthenticationType.Certificate => AdcsAuthenticationType.Certificate,
                _ => AdcsAuthenticationType.None
            };
        }
        #endregion
    }


}
