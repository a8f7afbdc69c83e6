/*
 * Builds a certificate enrollment request that an enrollment agent certificate signs on behalf of
 * another subject, using CertEnroll COM objects. GetRequestMessageAsync creates a new RSA key and
 * passes it to CertEnrollCreatePksc10RequestAsync. That method builds a PKCS#10 request with key
 * usage, template name, subject and an optional subject alternative name, resolving macros in the
 * last two. The PKCS#10 request is wrapped in a CMC request with a requester name and a signer.
 * While the signer is set up, the agent certificate is briefly placed in the current user's My
 * store, under a static lock shared by every instance. On failure the key is disposed; on success
 * it is returned to the caller with the encoded request.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Serilog;

using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Cryptography;
using Dratavo.Cryptography.CertEnrol;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public class AdcsRequestBuilderCertEnroll : AdcsRequestBuilder
    {
        /// <summary>
        /// The logger is tagged with the declaring type, found by reflection, so entries name this
        /// class.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so every instance shares it: it keeps concurrent requests from adding and
        /// removing the agent certificate in the same store at once, where one call's removal could
        /// pull out a certificate another call is still using.
        /// </summary>
        private static readonly object RequestMessageStoreLock = new object();

        /// <summary>
        /// Initializes a new instance of <see cref="AdcsRequestBuilderCertEnroll"/>.
        /// </summary>
        /// <param name="enrollmentAgentCertificate">Enrollment agent to use. Can be null.</param>
        public AdcsRequestBuilderCertEnroll(X509Certificate2 enrollmentAgentCertificate)
            : base(enrollmentAgentCertificate)
        {
        }

        /// <summary>
        /// Whether a request builder is actually supported by the OS.
        /// </summary>
        public override bool IsSupportedByOs =>
            ComObjectFactory.CreateComObject(ComGuids.X509PrivateKeyGuid) != null;

        /// <summary>
        /// AdcsRequestBuilderCertEnroll is recommended for certificates that require SANs.
        /// </summary>
        public override async Task<KeyRequestData> GetRequestMessageAsync(
            CertificateTemplate certificateTemplate,
            IDeviceMacrosResolver macrosResolver,
            int providerType,
            bool machineContext,
            CancellationToken cancellationToken)
        {
            if (certificateTemplate == null)
            {
                throw new ArgumentNullException(nameof(certificateTemplate));
            }

            // The agent certificate is the CMC signer, so no request can be built without it.
            if (EnrollmentAgentCertificate == null)
            {
                throw new InvalidOperationException("No enrollment agent certificate specified");
            }

            // Each call gets its own key container, named by a fresh GUID, so keys from separate
            // requests never share a container. machineContext and providerType are passed
            // straight through to the key factory.
            var rsa = (RSACryptoServiceProvider)AsymmetricAlgorithmFactory.CreateRSAServiceProvider(
                (int)certificateTemplate.KeySize,
                Guid.NewGuid().ToString(),
                providerType,
                machineContext);

            // From here on, any exception disposes the new key and is rethrown. On success the key
            // belongs to the caller through KeyRequestData.PrivateKey.
            try
            {
                var pkcs10Request = await CertEnrollCreatePksc10RequestAsync(
                    certificateTemplate,
                    macrosResolver,
                    rsa,
                    cancellationToken);

                // The CMC wrapper carries the inner PKCS#10 request together with a requester name
                // and a signer, which is how the agent requests on behalf of the subject.
                dynamic cmcRequest = ComObjectFactory.CreateComObject(ComGuids.X509CertificateRequestCmcGuid);
                cmcRequest.InitializeFromInnerRequest(pkcs10Request);
                cmcRequest.RequesterName = await ExtractRequesterAsync(
                    certificateTemplate.SubjectName,
                    macrosResolver,
                    cancellationToken);
                dynamic signerCertificate = ComObjectFactory.CreateComObject(ComGuids.SignerCertificateGuid);

                // The single-argument constructor opens the CurrentUser location.
                var store = new X509Store("My");
                lock (RequestMessageStoreLock)
                {
                    store.Open(OpenFlags.ReadWrite);
                    // Recorded before the add so the finally block only removes a certificate that
                    // this call put there.
                    var alreadyPresent = store.Certificates.Contains(EnrollmentAgentCertificate);
                    try
                    {
                        store.Add(EnrollmentAgentCertificate);
                        // First attempt uses user context (false), allows UI, and identifies the
                        // signer by its base64 raw certificate data.
                        signerCertificate.Initialize(
                            false,
                            X509PrivateKeyVerify.VerifyAllowUi,
                            EncodingType.XcnCryptStringBase64,
                            Convert.ToBase64String(EnrollmentAgentCertificate.GetRawCertData()));

                        cmcRequest.SignerCertificate = signerCertificate;
                    }
                    catch (Exception e)
                    {
                        Log.Debug(e, "Failed to add EnrollmentAgentCertificate to the User MY store, will retry using machine context");

                        // Fallback uses machine context (true), stays silent, and identifies the
                        // signer by its hex thumbprint instead.
                        try
                        {
                            // Enrollment Agent Certificate might exists in the Machine MY store ex.With TLSA Authentication option
                            // Add will fail with User Context and will work with Machine Context
                            signerCertificate.Initialize(
                                true,
                                X509PrivateKeyVerify.VerifySilent,
                                EncodingType.XcnCryptStringHexraw,
                                EnrollmentAgentCertificate.Thumbprint);

                            cmcRequest.SignerCertificate = signerCertificate;
                        }
                        catch (Exception ex)
                        {
                            // If both attempts fail, no request without a signer is built.
                            Log.Error(e, "Failed to add EnrollmentAgentCertificate to the User MY store");
                            Log.Error(ex, "Failed to find EnrollmentAgentCertificate in the Machine store");
                            // Rethrows the machine-context failure; the outer catch then disposes
                            // the key.
                            throw;
                        }

                    }
                    finally
                    {
                        // Removal runs whether or not the add succeeded, unless the certificate
                        // was already in the store before the call.
                        if (!alreadyPresent)
                        {
                            store.Remove(EnrollmentAgentCertificate);
                        }
                        store.Close();
                    }
                }

                // Runs after SignerCertificate is assigned, so the encoded request includes the
                // signer.
                cmcRequest.Encode();

                dynamic request = ComObjectFactory.CreateComObject(ComGuids.X509EnrollmentGuid);

                // The enrollment object is built from the encoded CMC request, and CreateRequest
                // below yields the message returned to the caller.
                request.InitializeFromRequest(cmcRequest);

                var result = new KeyRequestData
                {
                    RequestMessage = request.CreateRequest(),
                    PrivateKey = rsa
                };

                return result;
            }
            catch
            {
                rsa.Dispose();
                throw;
            }
        }

        private static async Task<object> CertEnrollCreatePksc10RequestAsync(CertificateTemplate certificateTemplate,
                                                    IDeviceMacrosResolver macrosResolver,
                                                    RSACryptoServiceProvider rsa,
                                                    CancellationToken cancellationToken)
        {
            // NonRepudiation survives only for Signing, which ORs onto it. For example, Signing
            // gives NonRepudiation|DigitalSignature, while Encryption replaces it with
            // DataEncipherment alone.
            var flags = X509KeyUsageFlags.NonRepudiation;

            switch (certificateTemplate.CertificateUsage)
            {
                case CertificateUsage.Encryption:
                    flags = X509KeyUsageFlags.DataEncipherment;
                    break;
                case CertificateUsage.Signing:
                    flags |= X509KeyUsageFlags.DigitalSignature;
                    break;
                case CertificateUsage.Both:
                    flags = X509KeyUsageFlags.DataEncipherment |
                            X509KeyUsageFlags.KeyEncipherment |
                            X509KeyUsageFlags.DigitalSignature;
                    break;
                default:
                    // Any usage not listed leaves the request with an empty key usage extension.
                    flags = X509KeyUsageFlags.None;
                    break;
            }

            // Checked before any COM object is created; the resolver calls below also receive the
            // token.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Wraps the RSA key so CertEnroll can initialize the request from it.
                var privateKey = PrivateKeyFactory.Create(rsa);

                dynamic pkcsRequest = ComObjectFactory.CreateComObject(ComGuids.X509CertificateRequestPkcs10Guid);

                // The request is always built in user context with an empty template string; the
                // template is named by the extension added below.
                pkcsRequest.InitializeFromPrivateKey(
                    X509CertificateEnrollmentContext.ContextUser,
                    privateKey,
                    string.Empty);

                dynamic keyUsage = ComObjectFactory.CreateComObject(ComGuids.X509ExtensionKeyUsageGuid);
                keyUsage.InitializeEncode(flags);
                pkcsRequest.X509Extensions.Add(keyUsage);

                dynamic objectId = ComObjectFactory.CreateComObject(ComGuids.X509ExtensionTemplateNameGuid);
                // The template name extension is filled from CaAuthorityName.
                objectId.InitializeEncode(certificateTemplate.CaAuthorityName);
                pkcsRequest.X509Extensions.Add(objectId);

                // A null or whitespace SAN adds no extension, so the request then carries only key
                // usage and template name.
                if (!string.IsNullOrWhiteSpace(certificateTemplate.SubjectAlternativeName))
                {
                    var subjectAlternativeName = await macrosResolver.ResolveAsync(
                        certificateTemplate.SubjectAlternativeName,
                        cancellationToken);
                    pkcsRequest.X509Extensions.Add(AlternativeSubjectNameFactory.Create(subjectAlternativeName));
                }

                // The subject name is macro-resolved first, then encoded as an X.500 distinguished
                // name with no extra name flags.
                dynamic objectDn = ComObjectFactory.CreateComObject(ComGuids.X500DistinguishedNameGuid);
                objectDn.Encode(
                    await macrosResolver.ResolveAsync(certificateTemplate.SubjectName, cancellationToken),
                    X500NameFlags.XcnCertNameStrNone);
                pkcsRequest.Subject = objectDn;

                return pkcsRequest;
            }
            catch
            {
                // Disposes the key before rethrowing, so a failure here releases it even before
                // the caller's own catch runs.
                rsa.Dispose();
                throw;
            }
        }
    }
}
