/*
 * Issues, renews and revokes certificates through a PKI web service reached over SOAP, with TLS
 * authenticated by a client certificate. Enroll and Renew first fetch the profile's policy through
 * GetPolicy and log which name-value parameters it needs. They then branch: key-escrow profiles
 * get a server-built PKCS#12 back, while other profiles generate a local RSA key and PKCS#10
 * request and receive a reply that is paired with that key. Each service call opens its own client
 * from the configured service URL plus a fixed path, authenticated with the RA certificate, and
 * disposes it afterwards. Faults from the policy and enrollment calls are rethrown as
 * InvalidOperationException carrying the fault code and reason.
 */
namespace Dratavo.CertificateManagement.Implementation.Symantec
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using CertificateManagement.Model;
    using Interop;
    using Interop.Symantec;
    using Interop.Symantec.CertificateManagementService;
    using Interop.Symantec.VS_WSTEP;
    using AdcsRequestBuilders;
    using Cryptography;
    using Cryptography.CertEnrol;
    using Diagnostics;
    using Utilities.Extensions;
    using Microsoft.Extensions.Logging;
    using Org.BouncyCastle.X509;

    /// <summary>
    /// Holds only readonly configuration, the RA certificate, the logger and the password provider,
    /// so each public operation runs on its own without state carried over from earlier calls.
    /// </summary>
    public class SymantecClient
    {
        /// <summary>
        /// API version strings sent in the version field of enrollment, policy and
        /// certificate-management requests respectively.
        /// </summary>
        private const string CurrentEnrollmentApiVersion = "2.0";
        private const string CurrentPolicyApiVersion = "2.0";
        private const string CurrentCertmgmtApiVersion = "1.0";

        /// <summary>
        /// Token value types for a PKCS#10 request and an X.509 v3 certificate, and the encoding
        /// type that marks a token value as base64 binary.
        /// </summary>
        private const string Pkcs10Request = "http://schemas.verisign.com/pkiservices/2009/07/PKCS10";
        private const string X509Request = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
        private const string Base64BinaryFormat = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd#base64binary";

        /// <summary>
        /// Paths appended to the path of the configured service URL by the Create*Client methods.
        /// </summary>
        private const string PolicyServiceAddress = "/pki-ws/policyService";
        private const string EnrollmentServiceAddress = "/pki-ws/enrollmentService";
        private const string CertificateManagementServiceAddress = "/pki-ws/certificateManagementService";
        private const string UserManagementServiceAddress = "/pki-ws/userManagementService";

        private readonly SymantecPKIConfiguration _configuration;
        /// <summary>
        /// Client certificate presented for TLS authentication on every channel this class opens.
        /// </summary>
        private readonly X509Certificate2 _raCertificate;
        private readonly ILogger _trace;
        /// <summary>
        /// Supplies the password passed when loading the certificate returned for a PKCS#10
        /// enrollment.
        /// </summary>
        private readonly ICertificatePasswordProvider _certificatePasswordProvider;

        public SymantecClient(SymantecPKIConfiguration configuration, X509Certificate2 raCertificate, ILogger trace, ICertificatePasswordProvider certificatePasswordProvider)
        {
            // All four dependencies are required; each null argument throws ArgumentNullException
            // naming that parameter.
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _raCertificate = raCertificate ?? throw new ArgumentNullException(nameof(raCertificate));
            _trace = trace ?? throw new ArgumentNullException(nameof(trace));
            _certificatePasswordProvider = certificatePasswordProvider ?? throw new ArgumentNullException(nameof(certificatePasswordProvider));
        }

#pragma warning disable WCF0016 // Transport security is not configured
        /// <summary>
        /// Builds a new binding on each read: HTTPS transport with the client authenticated by
        /// certificate. Every reader quota and the received message size are raised to
        /// int.MaxValue, so large signed policy or certificate responses are not rejected by the
        /// small WCF defaults.
        /// </summary>
        private BasicHttpBinding BasicTransportBinding
        {
            get
            {
                var result = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                result.ReaderQuotas.MaxDepth = int.MaxValue;
                result.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                result.ReaderQuotas.MaxArrayLength = int.MaxValue;
                result.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                result.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
                result.MaxReceivedMessageSize = int.MaxValue;
                result.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                return result;
            }
        }
#pragma warning restore WCF0016 // Transport security is not configured

        /// <summary>
        /// Issues a new certificate for profileOid, and a null subjectDictionary is sent as no
        /// pairs. Missing mandatory parameters are only logged as a warning, so the request still
        /// goes out and the service decides whether to reject it.
        /// </summary>
        public X509Certificate2 Enroll(string profileOid, IDictionary<string, string> subjectDictionary)
        {
            // A null or empty profile id throws before any network call is made.
            if (profileOid.IsNullOrEmpty())
                throw new ArgumentException(nameof(profileOid));

            if (subjectDictionary == null)
                subjectDictionary = new Dictionary<string, string>();

            // Only this profile's policy is fetched; its parsed form drives both the logging and
            // the choice between server-side and local key generation.
            var policy = GetPolicy(profileOid);
            var certificatePolicy = new SymantecCertificatePolicy(policy);

            // A null result is treated as an empty map, so the log helpers below always receive a
            // dictionary.
            var requiredParameters = certificatePolicy.GetAllNameValuePairs(profileOid) ?? new Dictionary<string, bool>();

            LogRequiredParameters(TraceLevel.Information, "Parameters required by Symantec: ", requiredParameters);
            LogInputParameters(TraceLevel.Information, "Parameters provided for enrolling Symantec certificate: ", subjectDictionary);
            LogMissingParameters(TraceLevel.Warning, requiredParameters, subjectDictionary);

            // Key-escrow profiles: the service creates the key pair and returns it inside a
            // PKCS#12, so no request token is sent.
            if (certificatePolicy.IsKeyEscrowProfile())
            {
                var pkcs12request = GenerateEnrollmentRequest(profileOid, subjectDictionary, RequestTypeEnum.httpdocsoasisopenorgwssxwstrust200512Issue, TokenType.httpschemasverisigncompkiservices200907PKCS12);
                var pkcs12Response = SendEnrollmentRequest(pkcs12request);
                return Pkcs12ResponseToCertificate(pkcs12Response);
            }
            else
            {
                // Otherwise a local RSA key of the policy's size is created, only its PKCS#10
                // request leaves the machine, and the same key is attached to the returned
                // certificate.
                var keySize = certificatePolicy.GetKeySize();
                var request = GeneratePkcs10Request(keySize);
                var enrollment = GenerateEnrollmentRequest(profileOid, subjectDictionary, RequestTypeEnum.httpdocsoasisopenorgwssxwstrust200512Issue, TokenType.httpdocsoasisopenorgwss200401oasis200401wssx509tokenprofile10PKCS7, new BinarySecurityTokenType()
                {
                    ValueType = Pkcs10Request,
                    EncodingType = Base64BinaryFormat,
                    Value = request.RequestMessage
                });
                var pkcs7 = SendEnrollmentRequest(enrollment);
                return Pkcs7ResponseToCertificate(pkcs7, request.PrivateKey);
            }
        }

        /// <summary>
        /// Same flow as Enroll but with the Renew request type, and the base64 of the original
        /// certificate's DER bytes sent as an X.509 token.
        /// </summary>
        public X509Certificate2 Renew(string profileOid, IDictionary<string, string> subjectDictionary, X509Certificate2 originalCertificate)
        {
            if (subjectDictionary == null)
                subjectDictionary = new Dictionary<string, string>();

            var policy = GetPolicy(profileOid);
            var certificatePolicy = new SymantecCertificatePolicy(policy);

            var requiredParameters = certificatePolicy.GetAllNameValuePairs(profileOid) ?? new Dictionary<string, bool>();

            LogRequiredParameters(TraceLevel.Information, "Parameters required by Symantec: ", requiredParameters);
            LogInputParameters(TraceLevel.Information, "Parameters provided for enrolling Symantec certificate: ", subjectDictionary);
            LogMissingParameters(TraceLevel.Warning, requiredParameters, subjectDictionary);

            if (certificatePolicy.IsKeyEscrowProfile())
            {
                var pkcs12request = GenerateEnrollmentRequest(
                    profileOid,
                    subjectDictionary,
                    RequestTypeEnum.httpdocsoasisopenorgwssxwstrust200512Renew,
                    TokenType.httpschemasverisigncompkiservices200907PKCS12,
                    new BinarySecurityTokenType()
                    {
                        ValueType = X509Request,
                        Value = Convert.ToBase64String(originalCertificate.GetRawCertData()),
                        EncodingType = Base64BinaryFormat
                    });
                var pkcs12Response = SendEnrollmentRequest(pkcs12request);
                return Pkcs12ResponseToCertificate(pkcs12Response);
            }
            else
            {
                var keySize = certificatePolicy.GetKeySize();
                var request = GeneratePkcs10Request(keySize);
                // Non-escrow renewals send two tokens in this order: the original certificate,
                // then the PKCS#10 request for a freshly generated key.
                var enrollment = GenerateEnrollmentRequest(
                    profileOid,
                    subjectDictionary,
                    RequestTypeEnum.httpdocsoasisopenorgwssxwstrust200512Renew,
                    TokenType.httpdocsoasisopenorgwss200401oasis200401wssx509tokenprofile10PKCS7,
                    new BinarySecurityTokenType() { ValueType = X509Request, Value = Convert.ToBase64String(originalCertificate.GetRawCertData()), EncodingType = Base64BinaryFormat },
                    new BinarySecurityTokenType()
                    {
                        ValueType = Pkcs10Request,
                        Value = request.RequestMessage,
                        EncodingType = Base64BinaryFormat
                    });
                var pkcs7 = SendEnrollmentRequest(enrollment);
                return Pkcs7ResponseToCertificate(pkcs7, request.PrivateKey);
            }
        }

        /// <summary>
        /// Revokes by serial number, with the reason fixed to PrivilegeWithdrawn; the serial is
        /// passed as given, with no format check.
        /// </summary>
        public void Revoke(string serialNumber)
        {
            // revocationReasonSpecified must be true for the XML serializer to write the
            // value-typed reason field, which is otherwise left out.
            var updateRequest = new UpdateCertificateStatusRequestType
            {
                clientTransactionID = GenerateClientTransactionId(),
                version = CurrentCertmgmtApiVersion,
                revocationReason = RevokeReasonCodeEnum.PrivilegeWithdrawn,
                revocationReasonSpecified = true,
                Item = serialNumber,
                operationType = OperationTypeEnum.Revoke
            };

            using (var client = CreateCertificateManagementClient())
            {
                var response = client.updateCertificateStatus(updateRequest);
                // A nonzero successCode means rejection, and its message goes into the exception.
                // Faults raised by the call itself are not caught here and propagate unchanged.
                if (response.successCode != 0)
                {
                    throw new InvalidOperationException($"Failed to revoke certificate '{serialNumber}'. {response.successMsg}");
                }
            }
        }

        /// <summary>
        /// Probes connectivity by requesting all policies; any exception is logged and reported as
        /// false instead of being thrown.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                GetPolicy();
                return true;
            }
            catch (Exception ex)
            {
                _trace!.LogWarning("Failed test connection with Symantec.");
                if (ex is FaultException faultEx)
                {
                    var details = ProcessPkiServiceFault(faultEx);
                    _trace.LogWarning(details);
                }

                _trace!.LogWarning(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A null or whitespace profileOid sends no filter, so the service returns every policy;
        /// otherwise only the named one is requested. A signed response is always asked for.
        /// </summary>
        public getPoliciesResponse GetPolicy(string? profileOid = null)
        {
            var policyRequest = new getPolicies()
            {
                version = CurrentPolicyApiVersion,
                clientTransactionID = GenerateClientTransactionId(),
                requestFilter = !profileOid.IsNullOrWhiteSpace() ? new RequestFilter { policyIDs = new[] { profileOid } } : null,
                signResponse = true,
                signResponseSpecified = true
            };

            using (var client = CreatePolicyClient())
            {
                try
                {
                    return client.requestPolicies(policyRequest);
                }
                catch (FaultException ex)
                {
                    // The fault is kept as the inner exception, and its code and reason become the
                    // message.
                    throw new InvalidOperationException(ProcessPkiServiceFault(ex), ex);
                }
            }
        }

        /// <summary>
        /// Wraps the request in a WS-Trust RequestSecurityToken, each dictionary entry becoming one
        /// name-value pair. Tokens go in the order passed, so the escrow enrollment path sends an
        /// empty array and non-escrow renewal sends two. tokenTypeSpecified is set so the
        /// serializer writes the token type.
        /// </summary>
        private RequestSecurityTokenType GenerateEnrollmentRequest(string profileOid, IDictionary<string, string> subjectDictionary, RequestTypeEnum requestType, TokenType tokenType, params BinarySecurityTokenType[] binarySecurityToken)
        {
            return new RequestSecurityTokenType()
            {
                Item = new RequestVSSecurityTokenEnrollmentType
                {
                    version = CurrentEnrollmentApiVersion,
                    clientTransactionID = GenerateClientTransactionId(),
                    certificateProfileID = profileOid,
                    requestType = requestType,
                    nameValuePair = subjectDictionary.Select(kvp => new NameValueType()
                    {
                        name = kvp.Key,
                        value = kvp.Value
                    }).ToArray(),
                    tokenType = tokenType,
                    tokenTypeSpecified = true,
                    binarySecurityToken = binarySecurityToken
                }
            };
        }

        /// <summary>
        /// Opens an enrollment channel for this one request and disposes it on both return and
        /// failure.
        /// </summary>
        private RequestSecurityTokenResponseType SendEnrollmentRequest(RequestSecurityTokenType request)
        {
            using (var client = CreateEnrollmentClient())
            {
                try
                {
                    return client.RequestSecurityToken(request);
                }
                catch (FaultException ex)
                {
                    throw new InvalidOperationException(ProcessPkiServiceFault(ex), ex);
                }
            }
        }

        /// <summary>
        /// Takes the first returned item as the binary token, base64-decodes it and parses it with
        /// BouncyCastle. The parser reads the first certificate whether the bytes hold a bare
        /// certificate or a PKCS#7 bundle.
        /// </summary>
        private X509Certificate2 Pkcs7ResponseToCertificate(RequestSecurityTokenResponseType response, AsymmetricAlgorithm privateKey)
        {
            var certData = ((BinarySecurityTokenType)response.Item.requestedVSSecurityToken.Items[0]).Value;
            var tempCert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(certData));
            var pfxPassword = _certificatePasswordProvider.GetCertificateEncryptionPassword();
            // The parsed certificate is re-encoded to DER and loaded. CopyWithPrivateKey returns a
            // new instance holding the key, so the keyless temporary can be disposed. The key must
            // be an RSA instance, or the cast throws.
            using (var certificate = new X509Certificate2(tempCert.GetEncoded(), pfxPassword, X509KeyStorageFlags.Exportable))
            {
                return certificate.CopyWithPrivateKey((RSA)privateKey);
            }
        }

        /// <summary>
        /// The PKCS#12 comes back as a binary token, and the second item in the response list is
        /// read as its password; a non-string value there gives a null password.
        /// </summary>
        private X509Certificate2 Pkcs12ResponseToCertificate(RequestSecurityTokenResponseType response)
        {
            // SingleOrDefault throws if the response carries more than one binary token, and none
            // gives null, which leads to the error below.
            var item = (BinarySecurityTokenType)response.Item.requestedVSSecurityToken.Items.SingleOrDefault(item => item is BinarySecurityTokenType);
            var certData = item?.Value;
            if (certData is null)
            {
                throw new InvalidOperationException("Failed to get certificate from Symantec");
            }

            var certCert = certData;
            // Strips a leading PEM header, a trailing footer and all whitespace, so "-----BEGIN
            // X-----\nAAAA\nBBBB\n-----END X-----" becomes "AAAABBBB"; plain base64 passes through
            // unchanged.
            var parseregex = new Regex("^-+[^-]+-+|\\s|-+[^-]+-+$");
            var certNoHeader = parseregex.Replace(certCert, string.Empty);
            var bytesRead = Convert.FromBase64String(certNoHeader);
            var password = response.Item.requestedVSSecurityToken.Items[1] as string;
            return new X509Certificate2(bytesRead, password, X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// Creates an RSA key in a container named by a new GUID, then builds and encodes a PKCS#10
        /// request from it in the user context, through the COM object created from that class id.
        /// </summary>
        private KeyRequestData GeneratePkcs10Request(int keySize)
        {
            var acp = keySize;
            var certKey = (RSACryptoServiceProvider)Dratavo.Cryptography.AsymmetricAlgorithmFactory.CreateRSAServiceProvider(acp, Guid.NewGuid().ToString());
            // With PersistKeyInCsp set, the key stays in its named container after the provider
            // object is disposed.
            certKey.PersistKeyInCsp = true;

            KeyRequestData requestData;
            try
            {
                dynamic privateKey = PrivateKeyFactory.Create(certKey);
                dynamic certRequest = ComHelper.CreateComObject("884E2042-217D-11DA-B2A4-000E7BBB2B09");
                certRequest.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextUser, privateKey, string.Empty);
                certRequest.Encode();

                requestData = new KeyRequestData
                {
                    RequestMessage = certRequest.RawData,
                    PrivateKey = certKey
                };
            }
            catch
            {
                // On any failure the key is disposed and the error rethrown; on success ownership
                // passes to the caller through KeyRequestData.
                certKey.Dispose();
                throw;
            }

            return requestData;
        }

        /// <summary>
        /// Each request carries the current UTC time, formatted by ToPreciseFixedString, as its
        /// client transaction id.
        /// </summary>
        private string GenerateClientTransactionId()
        {
            return DateTime.UtcNow.ToPreciseFixedString();
        }

        private string ProcessPkiServiceFault(FaultException fe)
        {
            // The fault detail is read as XML. Reading throws when the fault has no detail, and
            // the lookups below throw when an "errorcode" or "message" element is missing, so a
            // fault without that shape surfaces as that error and not as the original fault.
            var messageFault = fe.CreateMessageFault();

            XElement[] details;
            using (var reader = messageFault.GetReaderAtDetailContents())
            {
                reader.MoveToContent();
                // The first element of the detail is loaded and flattened together with all its
                // descendants, so the name lookups below match at any nesting depth.
                details = ((XElement)XNode.ReadFrom(reader)).DescendantsAndSelf().ToArray();
            }

            var errorCode = details.First(e => e.Name.LocalName == "errorcode").Value;
            var errorMessage = details.First(e => e.Name.LocalName == "message").Value;

            // The returned text is the invariant form of the fault code and the reason, joined by
            // ": ".
            return $"{fe.Code.ToStringSafelyInvariant()}: {fe.Reason}";
        }

        /// <summary>
        /// Formats the profile's parameters as a JSON-like list: for {CN: true, OU: false} it
        /// writes {"CN": "Mandatory", "OU": "Optional"} after the template.
        /// </summary>
        private void LogRequiredParameters(TraceLevel traceLevel, string template, IDictionary<string, bool> inputParameters)
        {
            // The count check is needed because Aggregate without a seed throws on an empty
            // sequence; a null or empty map is written as "(None)".
            var parametersAsString = inputParameters != null && inputParameters.Count > 0
                ? $"{{{inputParameters.Select(kvp => string.Format(CultureInfo.InvariantCulture, "\"{0}\": \"{1}\"", kvp.Key, kvp.Value ? "Mandatory" : "Optional")).Aggregate((str1, str2) => str1 + ", " + str2)}}}"
                : "(None)";

            _trace!.LogWarning(template + parametersAsString);
        }

        /// <summary>
        /// Same format with raw values: an entry CN = "web01" is written as {"CN": "web01"}.
        /// </summary>
        private void LogInputParameters(TraceLevel traceLevel, string template, IDictionary<string, string> inputParameters)
        {
            var parametersAsString = inputParameters != null && inputParameters.Count > 0
                ? $"{{{inputParameters.Select(kvp => string.Format(CultureInfo.InvariantCulture, "\"{0}\": \"{1}\"", kvp.Key, kvp.Value)).Aggregate((str1, str2) => str1 + ", " + str2)}}}"
                : "(None)";

            _trace!.LogWarning(template + parametersAsString);
        }

        /// <summary>
        /// Lists the mandatory keys that have no entry in the input. For required {CN: true, E:
        /// true, OU: false} and input {CN}, it logs "E". Keys are compared case-sensitively, and a
        /// key that is present with an empty value counts as supplied.
        /// </summary>
        private void LogMissingParameters(TraceLevel traceLevel, IDictionary<string, bool> requiredInputs, IDictionary<string, string> inputParameters)
        {
            // requiredInputs must not be null here; Enroll and Renew substitute an empty map
            // before calling.
            var requiredParams = requiredInputs.Where(kvp => kvp.Value).Select(kvp => kvp.Key);

            var currentParams = inputParameters.Select(kvp => kvp.Key);

            var missingParams = requiredParams.Except(currentParams).ToArray();

            if (missingParams.Length == 0)
                return;

            var missingParamsStr = missingParams.Select(key => "\"" + key + "\"").Join(", ");

            _trace!.LogWarning("Missing following mandatory parameters: " + missingParamsStr);
        }

        private policyClient CreatePolicyClient()
        {
            // The service path is appended to the configured path, so a base path "/base" becomes
            // "/base/pki-ws/policyService"; host, port and query are kept.
            var uriBuilder = new UriBuilder(_configuration.ServiceUrl);
            uriBuilder.Path += PolicyServiceAddress;
            var endpointAddress = new EndpointAddress(uriBuilder.Uri, Array.Empty<AddressHeader>());

            var client = new policyClient(BasicTransportBinding, endpointAddress);
            // The RA certificate is the TLS client credential. Open runs before return, so the
            // caller receives an opened channel and must dispose it.
            client.ClientCredentials.ClientCertificate.Certificate = _raCertificate;

            client.Open();

            return client;
        }

        /// <summary>
        /// Same construction as CreatePolicyClient, pointed at the enrollment path.
        /// </summary>
        private SecurityTokenServiceClient CreateEnrollmentClient()
        {
            var uriBuilder = new UriBuilder(_configuration.ServiceUrl);
            uriBuilder.Path += EnrollmentServiceAddress;
            var endpointAddress = new EndpointAddress(uriBuilder.Uri, Array.Empty<AddressHeader>());

            var client = new SecurityTokenServiceClient(BasicTransportBinding, endpointAddress);
            client.ClientCredentials.ClientCertificate.Certificate = _raCertificate;

            client.Open();

            return client;
        }

        /// <summary>
        /// Same construction again, for the certificate-management path used by Revoke.
        /// </summary>
        private certificateManagementOperationsClient CreateCertificateManagementClient()
        {
            var uriBuilder = new UriBuilder(_configuration.ServiceUrl);
            uriBuilder.Path += CertificateManagementServiceAddress;
            var endpointAddress = new EndpointAddress(uriBuilder.Uri, Array.Empty<AddressHeader>());

            var client = new certificateManagementOperationsClient(BasicTransportBinding, endpointAddress);
            client.ClientCredentials.ClientCertificate.Certificate = _raCertificate;

            client.Open();

            return client;
        }
    }
}
