using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Cryptography.ASN1;
using Dratavo.Cryptography.CertEnrol;
using Dratavo.Cryptography.Scep.Transaction;
using Dratavo.Cryptography.Scep.Transport;
using Dratavo.Cryptography.Scep.Transport.Request;
using Dratavo.Cryptography.Scep.Transport.Response;

namespace Dratavo.Cryptography.Scep
{
    public class Client
    {
        /// <summary>
        /// Subject of the short-lived self-signed certificate that signs the enrollment envelope
        /// and receives the encrypted reply.
        /// </summary>
        private static readonly string _temporaryCertSubject = "CN=MobiControl SCEP client";

        private readonly Uri _serviceUrl;
        private HttpGetTransport _transport;

        /// <summary>
        /// The URL must have an HTTP(S) scheme and no query string, because the transport appends
        /// "?operation=" and "&amp;message=" itself.
        /// </summary>
        public Client(Uri serviceUrl, System.Net.Http.HttpClientHandler httpClientHandler)
        {
            if (serviceUrl == null) throw new ArgumentNullException("serviceUrl");
            // Contains is used rather than equality, so both "http" and "https" pass this check.
            if (!serviceUrl.Scheme.ToUpperInvariant().Contains("HTTP")) throw new ArgumentException("Service URL should use HTTP or HTTPS protocol");
            if (!string.IsNullOrEmpty(serviceUrl.Query)) throw new ArgumentException("Service URL should not contain query string");

            _serviceUrl = serviceUrl;
            _transport = new HttpGetTransport(_serviceUrl, httpClientHandler);
        }

        public Task<X509Certificate2Collection> GetCaCertificates(string profile, CancellationToken cancellationToken)
        {
            GetCaCertRequest request = new GetCaCertRequest(profile);
            return _transport.SendRequestAsync(request, new GetCaCertResponseHandler(), cancellationToken);
        }

        /// <summary>
        /// Generates a key pair and a PKCS#10 request, encrypts it to the CA, and signs it with a
        /// throwaway certificate. The issued certificate is returned with the generated private key
        /// attached, or null if the handler yields null.
        /// </summary>
        public async Task<X509Certificate2> GetCertificateAsync(
            string profile,
            string subject,
            int keySize,
            bool useForEncryption,
            bool useForSigning,
            string alternativeSubject,
            string challenge,
            CancellationToken cancellationToken)
        {
            var rsa = (RSACryptoServiceProvider) AsymmetricAlgorithmFactory.CreateRSAServiceProvider(keySize, Guid.NewGuid().ToString(), 1, false);

            byte[] msg = Pksc10RequestFactory.Create(subject, PrivateKeyFactory.Create(rsa), useForEncryption, useForSigning, alternativeSubject, challenge);

            // The CA certificates are fetched on every call, so every enrollment makes two HTTP
            // round trips.
            var caCerts = await GetCaCertificates(profile, cancellationToken);
            
            // With several CA/RA certificates, the one with KeyEncipherment usage is chosen as
            // recipient. With exactly one, it is used as is. An empty collection makes the indexer
            // throw.
            var cert = caCerts.Count > 1 ? (GetRecipientCert(caCerts) ?? caCerts[0]) : caCerts[0];
            var enc = MessageHelper.Encrypt(msg, cert);

            // Create a temp cert
            var tempRas = (RSACryptoServiceProvider)AsymmetricAlgorithmFactory.CreateRSAServiceProvider(1024, Guid.NewGuid().ToString(), 1, false);
            X509Certificate2 tempCert = SelfSignedCertificateFactory.Create(
                _temporaryCertSubject,
                PrivateKeyFactory.Create(tempRas),
                X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.NonRepudiation,
                tempRas,
                1,
                false,
                TimeSpan.FromDays(1));

            // The signed attributes hold a fresh nonce, the message type and a transaction id, and
            // are built anew for each request.
            var signed = MessageHelper.Sign(enc, tempCert, GetRequestParams());
            var req = new GetCertRequest(signed);

            // The handler needs tempCert because the CA encrypts its reply to that certificate's
            // key.
            var cert2 = await _transport.SendRequestAsync(req, new GetCertResponseHandler(tempCert), cancellationToken);
            return cert2?.CopyWithPrivateKey(rsa);
        }

        private static X509Certificate2 GetRecipientCert(X509Certificate2Collection store)
        {
            return FindByKeyUsage(store, X509KeyUsageFlags.KeyEncipherment);                
        }

        /// <summary>
        /// Returns the first certificate whose KeyUsage extension shares any bit with usageFlags,
        /// or null if none does.
        /// </summary>
        private static X509Certificate2 FindByKeyUsage(X509Certificate2Collection store, X509KeyUsageFlags usageFlags)
        {
            foreach (var cert in store)
            {
                foreach (var e in cert.Extensions)
                {
                    X509KeyUsageExtension eku = e as X509KeyUsageExtension;
                    if (eku != null && (eku.KeyUsages & usageFlags) != 0)
                        return cert;
                }
            }

            return null;
        }
        
        private static AsnEncodedDataCollection GetRequestParams()
        {
            Nonce nonce = Nonce.NextNonce();
            TransactionId transactionId = TransactionId.Create();
            return new AsnEncodedDataCollection
            {
                GetAttribute(nonce, "2.16.840.1.113733.1.9.5"),
                GetAttribute(MessageType.CertificationRequest),
                GetAttribute(transactionId)
            };
        }

        private static AsnEncodedData GetAttribute(Nonce nonce, string id)
        {
            Oid oid = new Oid(id);
            return new AsnEncodedData(oid, DER.EncodeOctetString(nonce.GetBytes()));
        }

        private static AsnEncodedData GetAttribute(MessageType messageType)
        {
            Oid oid = new Oid("2.16.840.1.113733.1.9.2");
            // The message type is sent as its decimal number in a PrintableString, formatted with
            // the invariant culture so the digits do not depend on the locale.
            return new AsnEncodedData(oid, DER.EncodePrintableString(((int) messageType).ToString(CultureInfo.InvariantCulture)));
        }

        private static AsnEncodedData GetAttribute(TransactionId transId)
        {
            Oid oid = new Oid("2.16.840.1.113733.1.9.7");
            return new AsnEncodedData(oid, DER.EncodePrintableString(transId.ToString()));
        }
    }
}
