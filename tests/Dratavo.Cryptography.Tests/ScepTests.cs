using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Dratavo.Cryptography.ASN1;
using Dratavo.Cryptography.Scep;
using Dratavo.Cryptography.Scep.ASN1;
using Dratavo.Cryptography.Scep.Transaction;
using Dratavo.Cryptography.Scep.Transport;
using Dratavo.Cryptography.Scep.Transport.Request;
using Dratavo.Cryptography.Scep.Transport.Response;
using Xunit;

namespace Dratavo.Cryptography.Tests
{
    public class ScepTests
    {
        private static readonly X509Certificate2 Ca = TestPki.CreateCa();

        [Fact]
        public async Task GetCaCertificates_ReadsTheCaAndRaBundle()
        {
            // The RA key is discarded. The RA certificate only travels in the bundle.
            var ra = TestPki.Issue(Ca, TestPki.CreateCsr("CN=Test RA", out _));
            // This content type marks a CA plus RA bundle. The next test shows that any other type
            // is refused.
            var handler = new ServerHandler(_ => Task.FromResult(Reply(new X509Certificate2Collection { Ca, ra }.Export(X509ContentType.Pkcs7), "application/x-x509-ca-ra-cert")));

            var certificates = await new Client(new Uri("http://scep.test/certsrv/mscep/mscep.dll"), handler).GetCaCertificates("devices", CancellationToken.None);

            // The label travels in the message query parameter.
            Assert.Equal("http://scep.test/certsrv/mscep/mscep.dll?operation=GetCACert&message=devices", handler.LastRequest.RequestUri.ToString());
            // OrderBy on a bool puts false first, so the CA comes before the RA whatever order the
            // client returns them in.
            Assert.Equal(new[] { Ca.Thumbprint, ra.Thumbprint }, certificates.Cast<X509Certificate2>().Select(c => c.Thumbprint).OrderBy(t => t == ra.Thumbprint));
        }

        [Fact]
        public async Task GetCaCertificates_RejectsAnotherContentType()
        {
            // The body is never parsed as a bundle. The content type alone must cause rejection.
            var handler = new ServerHandler(_ => Task.FromResult(Reply(new byte[] { 60, 104, 116, 109, 108, 62 }, "text/html")));

            var client = new Client(new Uri("http://scep.test/scep"), handler);

            await Assert.ThrowsAsync<InvalidOperationException>(() => client.GetCaCertificates(null, CancellationToken.None));
        }

        [Fact]
        public async Task PkiOperation_SendsTheEnvelopedSignedCsrAndOpensTheIssuedCertificate()
        {
            var csr = TestPki.CreateCsr("CN=device-7", out var deviceKey);
            var sender = CreateSenderCertificate();
            // With status "0" the client must return the issued certificate. The next test uses
            // "2", which must be rejected.
            var transport = new HttpGetTransport(new Uri("http://scep.test/scep"), new ServerHandler(request => Task.FromResult(CaReply(request, "0"))));

            // The response handler needs the sender certificate with its private key, because
            // CaReply encrypts the reply envelope to the signer's certificate.
            var issued = await transport.SendRequestAsync(new GetCertRequest(CreatePkcsReq(csr, sender)), new GetCertResponseHandler(sender), CancellationToken.None);

            Assert.Equal("CN=device-7", issued.Subject);
            Assert.Equal(deviceKey.ExportParameters(false).Modulus, issued.GetRSAPublicKey().ExportParameters(false).Modulus);
        }

        [Fact]
        public async Task PkiOperation_RejectsAFailureReply()
        {
            var sender = CreateSenderCertificate();
            var transport = new HttpGetTransport(new Uri("http://scep.test/scep"), new ServerHandler(request => Task.FromResult(CaReply(request, "2"))));

            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                transport.SendRequestAsync(new GetCertRequest(CreatePkcsReq(TestPki.CreateCsr("CN=device-8", out _), sender)), new GetCertResponseHandler(sender), CancellationToken.None));
        }

        /// <summary>
        /// This self-signed certificate both signs the PKCSReq and receives the reply envelope, so
        /// it must carry its private key. Its validity starts five minutes back, so it is already
        /// valid when used.
        /// </summary>
        private static X509Certificate2 CreateSenderCertificate()
        {
            var request = new CertificateRequest("CN=MobiControl SCEP client", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
        }

        /// <summary>
        /// The CSR is encrypted to the CA first and the envelope is then signed. CaReply unwraps in
        /// the opposite order, so swapping the layers breaks decoding.
        /// </summary>
        private static byte[] CreatePkcsReq(byte[] csr, X509Certificate2 sender)
        {
            var attributes = new AsnEncodedDataCollection
            {
                new AsnEncodedData(ScepObjectIdentifier.SenderNonce, DER.EncodeOctetString(Nonce.NextNonce().GetBytes())),
                new AsnEncodedData(ScepObjectIdentifier.MessageType, DER.EncodePrintableString(((int)MessageType.CertificationRequest).ToString())),
                new AsnEncodedData(ScepObjectIdentifier.TransId, DER.EncodePrintableString(TransactionId.Create().ToString()))
            };
            return MessageHelper.Sign(MessageHelper.Encrypt(csr, Ca), sender, attributes);
        }

        /// <summary>
        /// The CA's side: checks the PKCSReq, issues the certificate and answers with a CertRep of the given status.
        /// </summary>
        private static HttpResponseMessage CaReply(HttpRequestMessage request, string pkiStatus)
        {
            var query = HttpUtility.ParseQueryString(request.RequestUri.Query);
            Assert.Equal("PKIOperation", query["operation"]);
            var pkcsReq = new SignedCms();
            pkcsReq.Decode(Convert.FromBase64String(query["message"]));
            // True means verify the signature only, without building a chain, which the
            // self-signed sender certificate could not pass.
            pkcsReq.CheckSignature(true);
            // The first signer's certificate becomes the recipient of the reply envelope.
            var signerInfo = pkcsReq.SignerInfos[0];
            var messageType = signerInfo.SignedAttributes.Cast<CryptographicAttributeObject>().Single(a => a.Oid.Value == ScepObjectIdentifier.MessageType);
            Assert.Equal(DER.EncodePrintableString("19"), messageType.Values[0].RawData);

            var envelope = new EnvelopedCms();
            envelope.Decode(pkcsReq.ContentInfo.Content);
            // Decryption works because the CA created by TestPki holds its private key.
            envelope.Decrypt(new X509Certificate2Collection(Ca));
            var issued = TestPki.Issue(Ca, envelope.ContentInfo.Content);

            // The CertRep content is a degenerate PKCS#7 holding the CA and the issued
            // certificate, enveloped so that only the requester can open it.
            var replyEnvelope = new EnvelopedCms(new ContentInfo(new X509Certificate2Collection { Ca, issued }.Export(X509ContentType.Pkcs7)));
            replyEnvelope.Encrypt(new CmsRecipient(signerInfo.Certificate));
            var certRep = new SignedCms(new ContentInfo(replyEnvelope.Encode()));
            var signer = new CmsSigner(Ca);
            signer.SignedAttributes.Add(new AsnEncodedData(ScepObjectIdentifier.PkiStatus, DER.EncodePrintableString(pkiStatus)));
            // Message type "3" marks the reply as a CertRep.
            signer.SignedAttributes.Add(new AsnEncodedData(ScepObjectIdentifier.MessageType, DER.EncodePrintableString("3")));
            certRep.ComputeSignature(signer);
            return Reply(certRep.Encode(), "application/x-pki-message");
        }

        private static HttpResponseMessage Reply(byte[] body, string contentType)
        {
            var content = new ByteArrayContent(body);
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            return ServerHandler.Reply(HttpStatusCode.OK, content);
        }
    }
}
