using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Cryptography.Est;
using Dratavo.Cryptography.Est.Exceptions;
using Xunit;

namespace Dratavo.Cryptography.Tests
{
    public class EstTests
    {
        private static readonly X509Certificate2 Ca = TestPki.CreateCa();
        /// <summary>
        /// Any fixed Basic value will do. The test only checks that it is forwarded unchanged.
        /// </summary>
        private static readonly AuthenticationHeaderValue Credentials = new AuthenticationHeaderValue("Basic", "dXNlcjpwYXNz");

        /// <summary>
        /// The EST server's side of simpleenroll: issues a certificate for the posted CSR.
        /// </summary>
        private static async Task<HttpResponseMessage> SimpleEnroll(HttpRequestMessage request)
        {
            // The client posts the CSR as base64 text. A raw DER body would make this decode
            // throw.
            var csr = Convert.FromBase64String(await request.Content.ReadAsStringAsync());
            var pkcs7 = new X509Certificate2Collection(TestPki.Issue(Ca, csr)).Export(X509ContentType.Pkcs7);
            // The reply is line-wrapped base64 PKCS#7, which the client must unwrap to find the
            // issued certificate.
            return ServerHandler.Reply(HttpStatusCode.OK, new StringContent(Convert.ToBase64String(pkcs7, Base64FormattingOptions.InsertLineBreaks)));
        }

        [Fact]
        public async Task Enroll_PostsACsrAndReturnsTheIssuedCertificateWithItsKey()
        {
            var handler = new ServerHandler(SimpleEnroll);
            // The path of the base URI is dropped. Only scheme, host and port survive into the
            // simpleenroll URL checked below.
            var client = new EstClientFactory().GetClient(new Uri("https://est.test:8443/ignored"), "devices", 30, handler);

            var certificate = await client.Enroll(2048, "CN=device-9", "dnsname://device-9.corp,mailto://ops@corp.test;svc@corp.test",
                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, Credentials);

            Assert.Equal("https://est.test:8443/.well-known/est/devices/simpleenroll", handler.LastRequest.RequestUri.ToString());
            Assert.Equal("application/pkcs10-mime", handler.LastRequest.Content.Headers.ContentType.MediaType);
            Assert.Equal(Credentials, handler.LastRequest.Headers.Authorization);
            Assert.Equal("CN=device-9", certificate.Subject);
            Assert.True(certificate.HasPrivateKey);
            Assert.Equal(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, certificate.Extensions.OfType<X509KeyUsageExtension>().Single().KeyUsages);
            var alternativeNames = certificate.Extensions.OfType<X509SubjectAlternativeNameExtension>().Single();
            Assert.Equal(new[] { "device-9.corp" }, alternativeNames.EnumerateDnsNames());
            // dNSName [2], rfc822Name [1], then otherName [0] for the user principal name.
            Assert.Equal(new[] { 2, 1, 0 }, GeneralNameTags(alternativeNames.RawData));
        }

        [Fact]
        public async Task Enroll_RejectsWeakKeysMissingCredentialsAndServerErrors()
        {
            // The server always answers 503. The first two calls must fail on their arguments
            // before sending anything, and the third must fail on the status.
            var handler = new ServerHandler(_ => Task.FromResult(ServerHandler.Reply(HttpStatusCode.ServiceUnavailable)));
            var client = new EstClientFactory().GetClient(new Uri("https://est.test/"), null, 30, handler);

            // A 1024-bit key is rejected while 2048 is accepted.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.Enroll(1024, "CN=d", null, X509KeyUsageFlags.DigitalSignature, Credentials));
            // When no credentials are passed, the call fails before any request is made.
            await Assert.ThrowsAsync<ArgumentException>(() => client.Enroll(2048, "CN=d", null, X509KeyUsageFlags.DigitalSignature));
            // This proves both argument checks run before any HTTP traffic.
            Assert.Null(handler.LastRequest);
            await Assert.ThrowsAsync<EstResponseException>(() => client.Enroll(2048, "CN=d", null, X509KeyUsageFlags.DigitalSignature, Credentials));
        }

        [Fact]
        public async Task GetCACertificates_ReadsTheArmouredBundle()
        {
            var pkcs7 = Convert.ToBase64String(new X509Certificate2Collection(Ca).Export(X509ContentType.Pkcs7), Base64FormattingOptions.InsertLineBreaks);
            // The body is wrapped in BEGIN/END PKCS7 lines with CRLF, so the client must strip the
            // armour before decoding base64.
            var handler = new ServerHandler(_ => Task.FromResult(ServerHandler.Reply(HttpStatusCode.OK, new StringContent($"-----BEGIN PKCS7-----\r\n{pkcs7}\r\n-----END PKCS7-----\r\n"))));
            var client = new EstClientFactory().GetClient(new Uri("https://est.test/"), "est", 30, handler);

            var certificates = await client.GetCACertificates();

            Assert.Equal("https://est.test/.well-known/est/cacerts", handler.LastRequest.RequestUri.ToString());
            Assert.Equal(Ca.Thumbprint, Assert.Single(certificates).Thumbprint);
        }

        /// <summary>
        /// This reads the extension value as a SEQUENCE of GeneralName and yields each element's
        /// tag number in encoding order. ReadEncodedValue skips an element without interpreting it.
        /// </summary>
        private static IEnumerable<int> GeneralNameTags(byte[] generalNames)
        {
            var reader = new AsnReader(generalNames, AsnEncodingRules.DER).ReadSequence();
            while (reader.HasData)
            {
                yield return reader.PeekTag().TagValue;
                reader.ReadEncodedValue();
            }
        }
    }
}
