using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Dratavo.CertificateManagement.Implementation.Interop;
using Dratavo.CertificateManagement.Model;
using Dratavo.Cryptography;
using Dratavo.Cryptography.CertEnrol;

namespace Dratavo.CertificateManagement.Implementation.AdcsRequestBuilders;

/// <summary>
/// Implementation of <see cref="AdcsRequestBuilder"/> based on CertEnroll API.
/// </summary>
/// <seealso cref="AdcsRequestBuilder" />
/// <seealso cref="IAdcsRequestBuilder" />
internal class AdcsRequestBuilderCertEnroll : AdcsRequestBuilder
{
    private const string TraceCategory = "General";
    /// <summary>
    /// Each lock guards the add/use/remove sequences on the MY store that touch the same
    /// certificate. The locks are static, so they cover every instance in the process.
    /// </summary>
    private static readonly object RequestMessageStoreLock = new();
    private static readonly object RenewalRequestMessageStoreLock1 = new();
    private static readonly object RenewalRequestMessageStoreLock2 = new();

    private readonly ILogger _trace;

    /// <summary>
    /// Initializes a new instance of the <see cref="AdcsRequestBuilderCertEnroll"/> class.
    /// </summary>
    /// <param name="enrollmentAgentCertificate">The enrollment agent certificate.</param>
    /// <param name="trace">For logging.</param>
    /// <exception cref="ArgumentNullException">if <paramref name="trace"/> is null.</exception>
    public AdcsRequestBuilderCertEnroll(X509Certificate2 enrollmentAgentCertificate, ILogger trace)
        : base(enrollmentAgentCertificate)
    {
        // The logger is required because store failures are logged here before being rethrown.
        _trace = trace ?? throw new ArgumentNullException(nameof(trace));
    }

    /// <summary>
    /// Gets a value indicating whether the implementation is supported by the operating system.
    /// </summary>
    public override bool IsSupportedByOs => ComHelper.CreateComObject("884E200C-217D-11DA-B2A4-000E7BBB2B09") != null;   // IX509EnrollmentPolicyServerSetup,  supported since Vista.

    /// <summary>
    /// Builds the inner enrollment object from the template: key usage, template name, an optional
    /// alternative subject, and the subject DN. Placeholders in both subject templates are filled
    /// from subjectParameters.
    /// </summary>
    private static object CertEnrollCreatePksc10Request(CertificateTemplate certificateTemplate, IDictionary<string, string> subjectParameters, RSACryptoServiceProvider rsa)
    {
        try
        {
            var privateKey = PrivateKeyFactory.Create(rsa);

            var x509Enrollment = ComHelper.CreateComObject("884E2042-217D-11DA-B2A4-000E7BBB2B09");    // IX509Enrollment
            // The enrollment is bound to the supplied key in user context.
            x509Enrollment.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextUser, privateKey, string.Empty);

            dynamic x509ExtensionKeyUsage = ComObjectFactory.CreateComObject(ComGuids.X509ExtensionKeyUsageGuid);
            x509ExtensionKeyUsage.InitializeEncode(certificateTemplate.CertificateUsage);
            x509Enrollment.X509Extensions.Add(x509ExtensionKeyUsage);

            var x509ExtensionTemplate = ComHelper.CreateComObject("884E2011-217D-11DA-B2A4-000E7BBB2B09"); // IX509ExtensionTemplateName
            x509ExtensionTemplate.InitializeEncode(certificateTemplate.CertificationAuthorityTemplateName);
            x509Enrollment.X509Extensions.Add(x509ExtensionTemplate);

            // The alternative name extension is added only when the template defines an
            // alternative subject. Null, empty or whitespace values skip it.
            if (!string.IsNullOrWhiteSpace(certificateTemplate.AlternativeSubjectTemplate))
            {
                var alternativeSubject = ProcessSubjectParameters(certificateTemplate.AlternativeSubjectTemplate, subjectParameters);
                x509Enrollment.X509Extensions.Add(AlternativeSubjectNameFactory.Create(alternativeSubject));
            }

            var x500SubjectDn = ComHelper.CreateComObject("884E2003-217D-11DA-B2A4-000E7BBB2B09");  // IX500DistinguishedName
            x500SubjectDn.Encode(ProcessSubjectParameters(certificateTemplate.SubjectTemplate, subjectParameters), X500NameFlags.XcnCertNameStrNone);
            x509Enrollment.Subject = x500SubjectDn;

            return x509Enrollment;
        }
        catch
        {
            rsa.Dispose();

            throw;
        }
    }

    /// <summary>
    /// Gets a renewal request message (for certificate re-enrollment).
    /// </summary>
    /// <param name="certificate">The certificate for which renewal request message should be generated.</param>
    /// <param name="machineContext">if set to <c>true</c> the message will be generated in machine context, otherwise in user context.</param>
    /// <returns>KeyRequestData.</returns>
    public override KeyRequestData GetRenewalRequestMessage(X509Certificate2 certificate, bool machineContext)
    {
        if (certificate == null)
        {
            throw new ArgumentNullException(nameof(certificate));
        }

        // Every request is countersigned by the enrollment agent, so nothing can be built without
        // it.
        if (EnrollmentAgentCertificate == null)
        {
            throw new InvalidOperationException("No enrollment agent certificate specified");
        }

        /*
            You can only use the "Renew with same key" method on certificates where you created the key pair, as CertEnroll works only with certificates you create and/or accept via IX509CertificateRequestCertificate::Accept.
            You can’t use it to import a key pair from another application, service or computer, as there is no way to establish that you have rights to the private key under those circumstances.
        */
        var cert64Encoded = Convert.ToBase64String(certificate.RawData);

        var x509Enrollment = ComHelper.CreateComObject("884E2042-217D-11DA-B2A4-000E7BBB2B09");    // IX509Enrollment
        // The store location follows the machineContext value, so CertEnroll finds the certificate.
        var store = new X509Store(StoreName.My, machineContext ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);

        // Held around the add, use and remove so that one call cannot remove a certificate from
        // the shared store while another call still needs it there.
        lock (RenewalRequestMessageStoreLock1)
        {
            store.Open(OpenFlags.ReadWrite);

            try
            {
                store.Add(certificate);
                // CertEnroll finds the certificate's private key only through the MY store, so the
                // certificate is added just for this call and removed again in the finally block.
                // The inherit flags carry the key, template, subject and subject alternative name
                // over from the old certificate into the renewal.
                x509Enrollment.InitializeFromCertificate(machineContext ? X509CertificateEnrollmentContext.ContextMachine : X509CertificateEnrollmentContext.ContextUser, cert64Encoded, 1, X509RequestInheritOptionFlags.InheritPrivateKey | X509RequestInheritOptionFlags.InheritTemplateFlag | X509RequestInheritOptionFlags.InheritSubjectFlag | X509RequestInheritOptionFlags.InheritSubjectAltNameFlag);
            }
            catch (Exception ex)
            {
                _trace.LogError(ex, "Failed to add RenewalCertificate to the MY store.");
                throw;
            }
            finally
            {
                store.Remove(certificate);
            }
        }

        var x509Request = ComHelper.CreateComObject("884E2045-217D-11DA-B2A4-000E7BBB2B09"); // IX509CertificateRequestPkcs10
        // Wraps the enrollment in a PKCS #10 request so that the request can carry a requester
        // name and a signer.
        x509Request.InitializeFromInnerRequest(x509Enrollment);

        // The requester name comes from the certificate's UPN. A certificate without a UPN cannot
        // be renewed here.
        var fqdn = certificate.GetNameInfo(X509NameType.UpnName, false) ?? throw new InvalidOperationException("Cannot extract requested name. UPN is empty");
        var separator = fqdn.IndexOf('@');
        // The part before the first '@' is kept, so "user@domain" becomes "user". A value without
        // '@' is used whole.
        var username = separator != -1 ? fqdn[..separator] : fqdn;
        x509Request.RequesterName = username;

        var signerCertificateChain = ComHelper.CreateComObject("884E203D-217D-11DA-B2A4-000E7BBB2B09");   // IX509CertificateChain

        // A separate lock from the one above, shared with every other step that adds and removes
        // the enrollment agent certificate.
        lock (RequestMessageStoreLock)
        {
            var alreadyPresent = store.Certificates.Contains(EnrollmentAgentCertificate!);
            try
            {
                // The enrollment agent certificate must sit in the MY store while the signer chain
                // is built, so that its private key can be located. It is taken out again right
                // after, unless it was already there.
                store.Add(EnrollmentAgentCertificate!);
                signerCertificateChain.Initialize(machineContext, X509PrivateKeyVerify.VerifyAllowUi, EncodingType.XcnCryptStringBase64, Convert.ToBase64String(EnrollmentAgentCertificate!.GetRawCertData()!));
                x509Request.SignerCertificate = signerCertificateChain;
            }
            catch (Exception ex)
            {
                _trace.LogError(ex, "Failed to add Renewal EnrollmentAgentCertificate to the MY store.");
                throw;
            }
            finally
            {
                if (!alreadyPresent)
                {
                    store.Remove(EnrollmentAgentCertificate!);
                }
                store.Close();
            }
        }

        // Set again outside the lock.
        x509Request.SignerCertificate = signerCertificateChain;
        // Encode must run after the requester name and signer are set, so that both are included
        // in the signed request.
        x509Request.Encode();

        var certificateRequest3 = ComHelper.CreateComObject("884E2046-217D-11DA-B2A4-000E7BBB2B09");  // IX509CertificateRequest
        // The outer request wraps the signed PKCS #10 request, and CreateRequest produces the
        // message that is sent to the authority.
        certificateRequest3.InitializeFromRequest(x509Request);

        // The "as" cast gives null when the certificate's key is not an RSACryptoServiceProvider.
        return new KeyRequestData
        {
            PrivateKey = certificate.PrivateKey as RSACryptoServiceProvider,
            RequestMessage = certificateRequest3.CreateRequest()
        };
    }

    /// <summary>
    /// Gets the request message.
    /// </summary>
    /// <param name="certificateTemplate">The certificate template.</param>
    /// <param name="subjectParameters">The subject parameters.</param>
    /// <param name="providerType">Type of the provider.</param>
    /// <param name="machineContext">if set to <c>true</c> the message will be generated in machine context, otherwise in user context.</param>
    /// <returns>KeyRequestData.</returns>
    /// <exception cref="System.ArgumentNullException">if <paramref name="certificateTemplate"/> or <paramref name="subjectParameters"/> is null.</exception>
    /// <exception cref="InvalidOperationException">No enrollment agent certificate specified</exception>
    public override KeyRequestData GetRequestMessage(CertificateTemplate certificateTemplate, IDictionary<string, string> subjectParameters, int providerType, bool machineContext)
    {
        if (certificateTemplate == null)
        {
            throw new ArgumentNullException(nameof(certificateTemplate));
        }

        if (subjectParameters == null)
        {
            throw new ArgumentNullException(nameof(subjectParameters));
        }

        if (EnrollmentAgentCertificate == null)
        {
            throw new InvalidOperationException("No enrollment agent certificate specified");
        }

        var keySize = certificateTemplate.KeySize;
        RSACryptoServiceProvider rsa;

        // IX509PrivateKey::ContainerName must be set, or the key won’t be persisted.
        var containerName = Guid.NewGuid();
        // A fresh GUID gives every request its own key container, so a new key never reuses or
        // overwrites an existing one.
        rsa = (RSACryptoServiceProvider)AsymmetricAlgorithmFactory.CreateRSAServiceProvider(keySize, containerName.ToString(), providerType, machineContext);

        try
        {
            var x509Enrollment = CertEnrollCreatePksc10Request(certificateTemplate, subjectParameters, rsa);

            var certificateRequest = ComHelper.CreateComObject("884E2045-217D-11DA-B2A4-000E7BBB2B09");    // IX509CertificateRequestPkcs10
            certificateRequest.InitializeFromInnerRequest(x509Enrollment);

            // Request user name used for populating PKCS #7 Extended/"Client Information"
            certificateRequest.RequesterName = ExtractRequester(certificateTemplate.SubjectTemplate, subjectParameters);

            var signerCertificateChain = ComHelper.CreateComObject("884E203D-217D-11DA-B2A4-000E7BBB2B09");   // IX509CertificateChain
            var store = new X509Store("My");

            lock (RequestMessageStoreLock)
            {
                store.Open(OpenFlags.ReadWrite);
                var alreadyPresent = store.Certificates.Contains(EnrollmentAgentCertificate!);

                try
                {
                    store.Add(EnrollmentAgentCertificate!);
                    // The signer chain is always built in user context here, whatever
                    // machineContext is.
                    signerCertificateChain.Initialize(false, X509PrivateKeyVerify.VerifyAllowUi, EncodingType.XcnCryptStringBase64, Convert.ToBase64String(EnrollmentAgentCertificate.GetRawCertData()!));
                    certificateRequest.SignerCertificate = signerCertificateChain;
                }
                catch (Exception ex)
                {
                    _trace.LogError(ex, "Failed to add EnrollmentAgentCertificate to the MY store.");
                    throw;
                }
                finally
                {
                    if (!alreadyPresent)
                    {
                        store.Remove(EnrollmentAgentCertificate!);
                    }
                    store.Close();
                }
            }

            certificateRequest.Encode();

            var certificateRequest3 = ComHelper.CreateComObject("884E2046-217D-11DA-B2A4-000E7BBB2B09");  // IX509CertificateRequest
            certificateRequest3.InitializeFromRequest(certificateRequest);

            // On success the caller owns the returned key and must dispose it.
            return new KeyRequestData
            {
                RequestMessage = certificateRequest3.CreateRequest(),
                PrivateKey = rsa
            };
        }
        catch
        {
            rsa.Dispose();

            throw;
        }
    }
}
