/*
 * Builds the manager object for one configured certification authority by switching on its type
 * and handing each concrete manager the configuration, certificates and shared services it needs.
 * The constructor stores a logger, a certificate password provider and an EST client factory, and
 * CreateManager reads them on every call, so one factory can serve many authorities. The
 * certificates dictionary is read by fixed keys such as "root", "enrollment", "user" and "ra", so
 * callers must supply the keys the chosen branch reads. Any type the switch does not list ends in
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Dratavo.CertificateManagement.Implementation;
using Dratavo.CertificateManagement.Model;
using Dratavo.Cryptography.Est;

namespace Dratavo.CertificateManagement;

/// <summary>
///     Provides a Certification Authority Manager creation factory.
/// </summary>
public class CertificationAuthorityManagerFactory : ICertificationAuthorityManagerFactory
{
    private readonly ILogger _programTrace;
    private readonly ICertificatePasswordProvider _certificatePasswordProvider;
    private readonly IEstClientFactory _estClientFactory;

    /// <summary>
    ///     Initializes a new instance of the <see cref="T:Dratavo.CertificateManagement.CertificationAuthorityManagerFactory" /> class.
    /// </summary>
    /// <param name="programTrace">Instance of ILogger enables logging. This is used to log events that are important to viewing the flow of program execution in a debug trace or system log.</param>
    /// <param name="certificatePasswordProvider">Helper for protecting/unprotecting certificate passwords</param>
    /// <param name="estClientFactory">Instance of Cryptography.Est enables EST. </param>
    [global::System.CLSCompliant(false)]
    public CertificationAuthorityManagerFactory(
        ILogger programTrace,
        ICertificatePasswordProvider certificatePasswordProvider,
        IEstClientFactory estClientFactory)
    {
        _programTrace = programTrace ?? throw new ArgumentNullException(nameof(programTrace));
        _certificatePasswordProvider = certificatePasswordProvider ?? throw new ArgumentNullException(nameof(certificatePasswordProvider));
        // Stored as given, without a null check; it is read only when an EST-based manager is
        // created.
        _estClientFactory = estClientFactory;
    }

    /// <inheritdoc />
    public ICertificationAuthorityManager CreateManager(CertificationAuthority certificationAuthority, IDictionary<string, global::System.Security.Cryptography.X509Certificates.X509Certificate2> certificates)
    {
        if (certificationAuthority == null)
        {
            throw new ArgumentNullException(nameof(certificationAuthority));
        }

        switch (certificationAuthority.CertificationAuthorityType)
        {
            case CertificationAuthorityType.ADCS:
                // The pattern match both tests the type and binds adcsConfiguration, so a missing
                // or differently typed PkiConfiguration throws before the certificates are looked
                // at.
                if (!(certificationAuthority.PkiConfiguration is AdcsConfiguration adcsConfiguration))
                {
                    throw new ArgumentException("Invalid CA configuration, missing PKI information.");
                }

                if (certificates == null)
                {
                    throw new ArgumentNullException(nameof(certificates));
                }

                // The dictionary indexer throws KeyNotFoundException if "root", "enrollment" or
                // "user" is absent, so all three keys are required here; the SCEP configuration is
                // cast with as and arrives as null if it is another type.
                return new AdcsCertificationAuthorityManager(
                    certificationAuthority.Name,
                    certificates["root"],
                    certificates["enrollment"],
                    adcsConfiguration,
                    certificationAuthority.ScepConfiguration as AdcsScepConfiguration,
                    certificates["user"],
                    _programTrace);

            case CertificationAuthorityType.Entrust:
                
                // The as cast gives null instead of throwing when PkiConfiguration is another
                // type, and the certificates dictionary is not read in this branch.
                return new EntrustCertificationAuthorityManager(certificationAuthority.PkiConfiguration as EntrustConfiguration, _programTrace);

            case CertificationAuthorityType.GenericScep:

                // Only the SCEP configuration is used here; a mismatched type arrives as null.
                return new GenericScepCertificationAuthorityManager(certificationAuthority.Name, certificationAuthority.ScepConfiguration as GenericScepConfiguration);

            case CertificationAuthorityType.SymantecPKI:

                // Only the "ra" key is read, and this is the only manager that receives the
                // password provider.
                return new SymantecCertificationAuthorityManager(
                    certificationAuthority.PkiConfiguration as SymantecPKIConfiguration,
                    certificates["ra"],
                    _programTrace,
                    _certificatePasswordProvider);

            case CertificationAuthorityType.EJBCA:
                // This branch reads EstConfiguration rather than PkiConfiguration.
                var estConfiguration = certificationAuthority.EstConfiguration;
                if (estConfiguration == null)
                {
                    throw new ArgumentException("Invalid CA configuration, missing EST configuration.");
                }

                // The client is chosen by the configured service URL and alias.
                var estClient = _estClientFactory.GetClient(estConfiguration.ServiceUrl, estConfiguration.Alias);
                // TryGetValue leaves the certificate null when "user" is missing; the manager
                // decides later, by authentication type, whether it is required.
                certificates.TryGetValue("user", out var userCredentialsCertificate);
                return new EjbcaCertificationAuthorityManager(estConfiguration, userCredentialsCertificate, estClient);

            default:
                throw new NotImplementedException();
        }
    }
}
