/*
 * Issues device certificates from Active Directory Certificate Services by one of two paths chosen
 * from configuration: SCEP over HTTP, or a CertEnroll COM request built by an enrollment helper
 * and sent over DCOM or an enrollment URL. The constructor fixes the path. It builds the request
 * helper for the PKI path and an HttpClient carrying per-URL credentials for the SCEP path, and
 * both paths validate server certificates against the optional trust store certificate.
 * GetCertificateForDeviceAsync resolves the template's macros first. On the SCEP path it fetches a
 * challenge password and hands everything to the SCEP client; on the PKI path it submits on a
 * worker thread and then retrieves the issued certificate by request ID, attaching the generated
 * private key. TestConnectionAsync probes whichever path is configured, and the CA fingerprint
 * read from a challenge page is kept in instance state across calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Concurrency;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Cryptography;
using Dratavo.Cryptography.CertEnrol;
using Dratavo.Cryptography.Scep;
using Dratavo.Utilities.Extensions;
using Dratavo.Connect.Common.Extensions;

using Log = Serilog.Log;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    /// <summary>
    /// The mode is decided by UseScep plus the presence of a PKI template, and the same test is
    /// repeated in the constructor, GetCertificateForDeviceAsync and TestConnectionAsync so that
    /// all three agree on the path.
    /// </summary>
    public class AdcsCertificationAuthorityManager : ICertificationAuthorityManager
    {
        public const string TraceCategory = "General";

        /// <summary>
        /// Both constants are handed unchanged to RequestHelper.GetRequestMessage for every PKI
        /// request.
        /// </summary>
        private const bool MachineContext = false;
        private const int ProviderType = 1;

        /// <summary>
        /// This static field shadows the Serilog alias inside the class, so every Log call here
        /// writes with the declaring type as source context.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly AdcsTemplate AdcsConfiguration;
        private readonly AdcsScepTemplate ScepConfiguration;
        private readonly AdcsRequestHelper RequestHelper;
        private readonly X509Certificate2 TrustStoreCertificate;
        private readonly HttpClient HttpClient;
        private readonly string Profile;

        /// <summary>
        /// Empty until a dynamic challenge page yields a CA thumbprint; once set, later calls to
        /// GetScepPasswordChallenge skip the thumbprint match.
        /// </summary>
        private string Fingerprint;

        public AdcsCertificationAuthorityManager(
           string profile, AdcsTemplate authorityConfiguration, AdcsScepTemplate scepConfiguration)
        {
            AdcsConfiguration = authorityConfiguration;
            ScepConfiguration = scepConfiguration;

            // The trust store certificate arrives as base64 and is opened with an empty password;
            // when it is absent the field stays null and GetCertificateHandler adds no CA.
            if(!authorityConfiguration.TrustStoreCertificate.IsNullOrEmpty())
            {
                var trustStoreCertContent = Convert.FromBase64String(authorityConfiguration.TrustStoreCertificate!);
                TrustStoreCertificate = new X509Certificate2(trustStoreCertContent, string.Empty,
                    X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }

            // Only this combination builds RequestHelper; every other combination, including
            // UseScep false with no PKI template, takes the else branch and builds an HttpClient
            // instead.
            if(!authorityConfiguration.UseScep && authorityConfiguration.AdcsPkiTemplate is not null)
            {
                // The enrollment certificate is base64 PKCS#12 data, and a null password is
                // treated as an empty one.
                var enrollmentCertificate = new X509Certificate2(
                    Convert.FromBase64String(authorityConfiguration.AdcsPkiTemplate.EnrollmentCertificateInfo),
                    authorityConfiguration.AdcsPkiTemplate.EnrollmentCertificatePassword ?? string.Empty,
                    X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                RequestHelper = new AdcsRequestHelper(enrollmentCertificate);

                Log.Information("ADCS CA manager created with PKI configuration type and enrollment certificate {EnrollmentCertificateThumbprint} and Truststore certificate {Thumbprint}",
                    enrollmentCertificate.Thumbprint, TrustStoreCertificate?.Thumbprint);
            }
            else
            {
                // The handler from GetHttpClientHandler carries credentials for the service and
                // challenge URLs plus trust-store validation.
                HttpClient = new HttpClient(GetHttpClientHandler());
                Log.Information("ADCS CA manager created with scep configuration type and Truststore certificate {Thumbprint}",
                    TrustStoreCertificate?.Thumbprint);
            }

            Profile = profile;
        }

        /// <summary>
        /// Runs the main constructor first and then replaces its HttpClient with one over the
        /// caller's handler, so in either mode HttpClient is set; the credentials and validation
        /// callback from GetHttpClientHandler do not apply to this client unless the supplied
        /// handler carries its own.
        /// </summary>
        public AdcsCertificationAuthorityManager(
            string profile, AdcsTemplate authorityConfiguration, AdcsScepTemplate scepConfiguration,
            HttpClientHandler httpClientHandler)
            : this(profile, authorityConfiguration, scepConfiguration)
        {
            HttpClient = new HttpClient(httpClientHandler);
        }

        public async Task<X509Certificate2> GetCertificateForDeviceAsync(
           IDeviceMacrosResolver macrosResolver, CertificateTemplate certificateTemplate, CancellationToken cancellationToken)
        {
            // The template is checked before the resolver, so when both are null the caller sees
            // NullCertificateTemplate.
            if(certificateTemplate is null)
            {
                Log.Error("Certificate template is null");
                throw new InvalidArgumentException(ErrorCode.NullCertificateTemplate, nameof(certificateTemplate));
            }
            if(macrosResolver is null)
            {
                Log.Error("MacrosResolver parameter is null");
                throw new InvalidArgumentException(ErrorCode.InvalidMacroParameter, nameof(macrosResolver));
            }

            // The SCEP path needs both a SCEP configuration and UseScep; UseScep alone falls
            // through to the final throw.
            if(ScepConfiguration is not null && AdcsConfiguration.UseScep)
            {
                var subject = await macrosResolver.ResolveAsync(certificateTemplate.SubjectName, cancellationToken);
                // The subject alternative name is resolved only when the template has one;
                // otherwise null is passed on to the SCEP client.
                var subjectAlternativeName = string.IsNullOrEmpty(certificateTemplate.SubjectAlternativeName)
                    ? null
                    : await macrosResolver.ResolveAsync(certificateTemplate.SubjectAlternativeName, cancellationToken);

                // A resolved subject that still contains '%' is taken to hold an unresolved
                // reference and is rejected; the alternative name gets no such check.
                if(subject.IndexOf('%') >= 0)
                {
                    Log.Error("Subject parameter is invalid");
                    throw new InvalidArgumentException(ErrorCode.InvalidMacroParameter, "Cannot resolve all device/user references in the subject line.");
                }

                // Fetched before the SCEP exchange and possibly null when the challenge page did
                // not contain a password.
                var challenge = GetScepPasswordChallenge();

                var serviceUri = new Uri(ScepConfiguration.ServiceUrl!);

                // The SCEP client gets its own handler with trust-store validation and no proxy,
                // but without the credential cache used by HttpClient.
                var httpClientHandler = new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = GetCertificateHandler().VerifyCertificate,
                    UseProxy = false
                };
                var client = new Dratavo.Cryptography.Scep.Client(serviceUri, httpClientHandler);
                // The template's usage becomes two booleans, so a usage mapping only to
                // DigitalSignature sends false for key encipherment and true for signature.
                var keyUsage = CertificateUsageExtension.ToKeyUsageFlags(certificateTemplate.CertificateUsage);
                return await client.GetCertificateAsync(
                    Profile, subject, (int)certificateTemplate.KeySize,
                    keyUsage.HasFlag(X509KeyUsageFlags.KeyEncipherment), keyUsage.HasFlag(X509KeyUsageFlags.DigitalSignature),
                    subjectAlternativeName, challenge, cancellationToken);
            }

            if(!AdcsConfiguration.UseScep && AdcsConfiguration.AdcsPkiTemplate is not null)
            {
                // The helper returns both the encoded request and the private key that must later
                // be joined to the issued certificate.
                var requestData = await RequestHelper.GetRequestMessage(certificateTemplate, macrosResolver, ProviderType, MachineContext, cancellationToken);

                var certificateRequest = CreateRequest();

                if(certificateRequest == null)
                {
                    Log.Error("Failed to create CertEnroll request object");
                    throw new InvalidArgumentException(ErrorCode.CertificateEnrollmentRequestCreateionailed, "Cannot resolve all device/user references in the subject line.");
                }

                // The CA address is computed on the calling thread before the blocking COM work
                // starts.
                var address = GetCertAuthorityAddress(AdcsConfiguration);
               // The COM calls block, so they run on a worker thread; the token is observed only
               // through the wrapper, and the COM calls themselves receive none.
               return await ConcurrencyHelper.WithCancellationAsync(Task.Run(SubmitRequest), cancellationToken);

                X509Certificate2 SubmitRequest()
                {
                    // The request is sent base64-encoded, with the template's CaAuthorityName
                    // given as the template to enroll against.
                    var submissionResult = (CertificateRequestResponse)certificateRequest.Submit(
                        (int)CertificateRequestType.Base64, requestData.RequestMessage, certificateTemplate.CaAuthorityName, address);

                    var certificateRequestDetails = $"CA [{address}] Template [{certificateTemplate.CaAuthorityName}]";

                    switch (submissionResult)
                    {
                        // A denial is logged with the CA, the template, the status text and the
                        // disposition joined by " : ", while the caller only gets a generic
                        // message.
                        case CertificateRequestResponse.Denied:
                            {
                                string disposition = certificateRequest.GetDispositionMessage();
                                var dispositionMessage = string.Join(" : ", certificateRequestDetails,
                                    certificateRequest.GetErrorMessageText(certificateRequest.GetLastStatus(), 0), disposition);
                                Log.Error(dispositionMessage);

                                throw new InvalidArgumentException(ErrorCode.CertificateDenied,
                                    "Certificate request denied");
                            }

                        // Only Issued continues; any other disposition, such as a pending one,
                        // throws CertificateDeclined.
                        case CertificateRequestResponse.Issued:
                            break;

                        default:
                            Log.Error("Certificate request has been declined");
                            throw new InvalidArgumentException(ErrorCode.CertificateDeclined, "Certificate request denied");
                    }

                    // Only the request ID travels to RetrieveCertificate, which uses a new COM
                    // object and returns null if the CA no longer reports the request as issued.
                    int requestId = certificateRequest.GetRequestId();
                    return RetrieveCertificate(requestId, requestData.PrivateKey);
                }
            }

            // Reached when neither mode's condition held, for example when UseScep is false and no
            // PKI template is set.
            throw new InvalidArgumentException(ErrorCode.InvalidADCSTemplate, "ADCS CA template is invalid. It does not support PKI or SCEP");
        }

        /// <summary>
        /// Revocation is not supported by this manager and always throws.
        /// </summary>
        public void RevokeCertificate(string target)
        {
            throw new NotSupportedException();
        }

        public async Task<bool> TestConnectionAsync(CancellationToken cancellationToken)
        {
            if(ScepConfiguration is not null && AdcsConfiguration.UseScep)
            {
                Log.Debug("Testing ADCS configuration with SCEP");

                var uri = new Uri(ScepConfiguration.ServiceUrl!);
                return await TestScepConnectionAsync(uri, cancellationToken);
            }

            if(!AdcsConfiguration.UseScep && AdcsConfiguration.AdcsPkiTemplate is not null)
            {
                Log.Debug("Testing ADCS configuration with PKI");

                // Try to get an enrollment agent certificate
                var enrollmentAgentCertificate = RequestHelper.GetEnrollmentAgentCertificate();

                // A missing enrollment agent certificate fails the test without contacting the CA.
                if(enrollmentAgentCertificate == null)
                {
                    return false;
                }

                // Try to make the test request
                var request = CreateRequest();
                try
                {
                    var address = GetCertAuthorityAddress(AdcsConfiguration);

                    // Any completed round trip counts as reachable; any exception, including
                    // cancellation from the wrapper, is logged and turned into false.
                    await ConcurrencyHelper.WithCancellationAsync(Task.Run(() => (object)request.RetrievePending(
                            (int)CertificateRequestType.Base64, address)), cancellationToken);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error making test request to ADCS CA");
                    return false;
                }

                return true;
            }

            Log.Error("ADCS CA template is invalid. It does not support PKI or SCEP");

            return false;
        }

        /// <summary>
        /// Retrieves the SCEP challenge password from the SCEP configuration
        /// </summary>
        /// <exception cref="InvalidArgumentException"></exception>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="FailedOperationException"></exception>
        public string GetScepPasswordChallenge()
        {
            // A missing configuration is reported as an argument error rather than returning null.
            if(ScepConfiguration == null)
            {
                Log.Error("SCEP configuration was not specified");
                throw new InvalidArgumentException(ErrorCode.ScepConfigurationNull, "SCEP configuration is null");
            }
            // A static challenge is returned directly, with no HTTP request and no fingerprint
            // capture.
            if(ScepConfiguration.UseStaticChallenge)
            {
                return ScepConfiguration.StaticChallengeKey;
            }

            // Stays empty when the request throws HttpRequestException, so none of the patterns
            // below match and the method returns null.
            var content = "";

            var message = new HttpRequestMessage(HttpMethod.Get, ScepConfiguration.ChallengeUrl);
            try
            {
                // A synchronous send blocks the calling thread; a non-OK status is only logged and
                // the body is still read, since the error texts checked below come from the
                // response body.
                var response = HttpClient.Send(message);
                if(response.StatusCode != HttpStatusCode.OK)
                {
                    Log.Warning("GetScepPasswordChallenge Response Status Code: {ResponseStatusCode}", response.StatusCode);
                }

                content = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            }
            catch (HttpRequestException ex)
            {
                Log.Error("Error: {ExMessage}", ex.Message);
            }

            // Two known server messages become typed exceptions: missing enrollment permission
            // becomes UnauthorizedAccessException, and a full password cache becomes
            // FailedOperationException.
            if (content.Contains("You do not have sufficient permission to enroll with SCEP."))
            {
                Log.Error(content);
                throw new UnauthorizedAccessException(ErrorCode.InsufficientPermission);
            }

            if (content.Contains("The password cache is full."))
            {
                Log.Error(content);
                throw new FailedOperationException(ErrorCode.CacheFull, "The password cache is full.");
            }

            // The fingerprint is captured only on the first page that contains it, with its spaces
            // removed, so a match of "ab cd ef " is stored as "abcdef".
            if (string.IsNullOrEmpty(Fingerprint))
            {
                var regexFingerprint = new Regex("The thumbprint \\(hash value\\) for the CA certificate is: <B> (?<thumbprint>(\\w+\\s)+)</B>", RegexOptions.None, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
                var matchFingerprint= regexFingerprint.Match(content);
                if(matchFingerprint.Success)
                {
                    Fingerprint = matchFingerprint.Groups["thumbprint"].Value.Replace(" ",string.Empty).Trim();
                }
            }

            // The password must be a single run of word characters between the markers; both
            // patterns give up after the configured regex timeout.
            var regex = new Regex("The enrollment challenge password is: <B> (?<password>\\w+) </B>", RegexOptions.None, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
            var match = regex.Match(content);

            if(match.Success)
            {
                return match.Groups["password"].Value;
            }

            Log.Warning("Not able to get the Challenge from the response");
            return null;
        }

        /// <summary>
        /// Any non-null service URL is probed with a plain GET.
        /// </summary>
        private async Task<bool> TestScepConnectionAsync(Uri serviceUrl, CancellationToken cancellationToken)
        {
            if(serviceUrl == null)
            {
                return false;
            }

            try
            {
                var message = new HttpRequestMessage(HttpMethod.Get, serviceUrl);
                var response = await HttpClient.SendAsync(message, cancellationToken);
                // A 400 counts as reachable as well as a 200, since either means the service
                // answered; other statuses give false, and exceptions other than
                // HttpRequestException, such as cancellation, propagate.
                return response.StatusCode == HttpStatusCode.OK ||
                       response.StatusCode == HttpStatusCode.BadRequest;
            }
            catch (HttpRequestException ex)
            {
                Log.Error("Error: {ExMessage}", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// The DCOM protocol addresses the CA by host name; the other protocols use the enrollment
        /// URL with spaces escaped, so a URL ending in "Cert Enroll" becomes one ending in
        /// "Cert%20Enroll".
        /// </summary>
        private static string GetCertAuthorityAddress(AdcsTemplate authorityConfiguration)
            => authorityConfiguration.AdcsPkiTemplate!.Protocol == AdcsProtocol.DCOM ?
                authorityConfiguration.AdcsPkiTemplate.ServerHostName :
                (Convert.ToString(authorityConfiguration.AdcsPkiTemplate.EnrollmentUrl, CultureInfo.InvariantCulture)?.Replace(" ", "%20"));

        /// <summary>
        /// Every call creates a new COM object, so submission and retrieval share nothing except
        /// the request ID.
        /// </summary>
        private dynamic CreateRequest()
        {
            dynamic certificateRequest = ComObjectFactory.CreateComObject(ComGuids.CertRequestGuid);

            // Credentials are set only for non-DCOM protocols and only under these authentication
            // types; anonymous mode sets them empty.
            if(AdcsConfiguration.AdcsPkiTemplate!.Protocol != AdcsProtocol.DCOM
                && AdcsConfiguration.AdcsPkiTemplate!.AdcsAuthenticationType is AdcsAuthenticationType.None or AdcsAuthenticationType.UserNamePassword)
            {
                // Set the user info in the request (username and password)
                certificateRequest.SetCredential(
                    0,
                    X509EnrollmentAuthFlags.X509AuthUsername,
                    AdcsConfiguration.AdcsPkiTemplate.AdcsAuthenticationType == AdcsAuthenticationType.None
                        ? null
                        : AdcsConfiguration.Username,
                    AdcsConfiguration.AdcsPkiTemplate.AdcsAuthenticationType == AdcsAuthenticationType.None
                        ? null
                        : AdcsConfiguration.Password);
            }
            return certificateRequest;
        }

        /// <summary>
        ///     Retrieve a user certificate for the specified certificate ID. If a certificate has been issued for the ID then
        ///     the
        ///     certificate identified by the disposition is also returned.
        /// </summary>
        /// <param name="requestId">The ID of the certificate request.</param>
        /// <param name="privateKey">The private key to apply to the created certificate.</param>
        private X509Certificate2 RetrieveCertificate(int requestId, AsymmetricAlgorithm privateKey)
        {
            // A new request object is used, so retrieval depends only on the request ID and the CA
            // address.
            var certificateRequest = CreateRequest();

            var address = GetCertAuthorityAddress(AdcsConfiguration);

            // RetrievePending asks the CA for the current disposition of the request ID returned
            // by Submit.
            switch ((CertificateRequestResponse)certificateRequest.RetrievePending(requestId, address))
            {
                case CertificateRequestResponse.Issued:
                {
                    string certificateBase64 = certificateRequest.GetCertificate(1);
                    var certificateContent = Convert.FromBase64String(certificateBase64);

                    // The private key must be an RSACryptoServiceProvider; a key of any other type
                    // makes this cast throw InvalidCastException.
                    return new X509Certificate2(certificateContent).CopyWithPrivateKey((RSACryptoServiceProvider)privateKey);
                }
            }

            // Any disposition other than Issued yields null, which GetCertificateForDeviceAsync
            // returns to its caller unchanged.
            return null;
        }

        /// <summary>
        /// A new handler is built on each call, and the trust store certificate, when configured,
        /// is added as an accepted CA for the server-certificate callback.
        /// </summary>
        private CertificateHandler GetCertificateHandler() {
            var certificateHandler = new CertificateHandler("AdcsCaCertitifcateHandler");
            if(TrustStoreCertificate != null) {
                certificateHandler.AddCACertificate(TrustStoreCertificate);
            }
            return certificateHandler;
        }

        private HttpClientHandler GetHttpClientHandler() {
            // The same username and password are registered under five authentication schemes for
            // each URL, so the server can negotiate any of them.
            var credentialCache = new CredentialCache();
            var authenticationTypes = new[]{
                "NTLM", "Digest", "Kerberos", "Negotiate", "Basic"
            };
            if (!ScepConfiguration.ServiceUrl.IsNullOrEmpty()) {
                foreach(var authType in authenticationTypes) {
                    // The lookup before Add matters because CredentialCache.Add throws on a
                    // duplicate URL and scheme, which happens when the service URL and challenge
                    // URL are the same.
                    if (credentialCache.GetCredential(new Uri(ScepConfiguration.ServiceUrl!), authType) is null) {
                        credentialCache.Add(new Uri(ScepConfiguration.ServiceUrl!),
                            authType, new NetworkCredential(AdcsConfiguration.Username, AdcsConfiguration.Password));
                    }
                };
            }

            if(ScepConfiguration.ChallengeUrl != null) {
                foreach(var authType in authenticationTypes) {
                    if (credentialCache.GetCredential(ScepConfiguration.ChallengeUrl, authType) is null) {
                        credentialCache.Add(ScepConfiguration.ChallengeUrl,
                            authType, new NetworkCredential(AdcsConfiguration.Username, AdcsConfiguration.Password));
                    }
                };
            }

            // Handler creation goes through a virtual method so a derived class can supply its own
            // handler, which is then configured the same way.
            var httpClientHandler = CreateHttpClientHandler();
            httpClientHandler.ServerCertificateCustomValidationCallback = GetCertificateHandler().VerifyCertificate;
            httpClientHandler.Credentials = credentialCache;
            httpClientHandler.UseProxy = false;
            return httpClientHandler;
        }

        public virtual HttpClientHandler CreateHttpClientHandler()
        {
            return new HttpClientHandler();
        }

        /// <summary>
        /// Returns the configured thumbprint, not the Fingerprint captured from a challenge page;
        /// an empty value or a missing configuration gives null.
        /// </summary>
        public string GetThumbprint()
        {
            if(this.ScepConfiguration != null)
            {
                if(!string.IsNullOrEmpty(this.ScepConfiguration.Thumbprint))
                {
                    return ScepConfiguration!.Thumbprint;
                }

                return null;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetScepPasswordChallenge, this never contacts the server: a dynamic challenge
        /// setting gives null, and only a static key is returned.
        /// </summary>
        public string GetPasswordChallenge()
        {
            if(ScepConfiguration != null)
            {
                if(!ScepConfiguration.UseStaticChallenge)
                {
                    return null;
                }
                return ScepConfiguration.StaticChallengeKey;
            }
            return null;
        }

        // retrieve the retry attempts and delay in seconds for SCEP
        public (int RetryCount, int RetryInterval) GetRetryInfo()
        {
            // Without a SCEP configuration, zero attempts and zero delay are reported.
            if(ScepConfiguration == null)
            {
                return (0, 0);
            }
            return (ScepConfiguration.RetryAttempts, ScepConfiguration.RetryDelayInSeconds);
        }
    }
}
