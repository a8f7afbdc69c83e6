using System;
using System.Formats.Asn1;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Certificate;
using Xunit;

namespace Dratavo.Connect.Common.Tests
{
    public class CertificateUtilitiesTests
    {
        [Fact]
        public void SubjectAlternativeNames_ReadIpAddresses_AndSkipOnlyAnUnreadableEntry()
        {
            var san = new AsnWriter(AsnEncodingRules.DER);
            san.PushSequence();
            // In a GeneralName, context tag 2 is a dNSName and tag 7 is an iPAddress.
            san.WriteCharacterString(UniversalTagNumber.IA5String, "device.local", new Asn1Tag(TagClass.ContextSpecific, 2));
            san.WriteOctetString(IPAddress.IPv6Loopback.GetAddressBytes(), new Asn1Tag(TagClass.ContextSpecific, 7));
            // Five bytes are neither an IPv4 nor an IPv6 address; only this entry may be dropped,
            // and the entries after it must still be read.
            san.WriteOctetString(new byte[] { 10, 0, 0, 5, 1 }, new Asn1Tag(TagClass.ContextSpecific, 7));
            san.WriteOctetString(new byte[] { 10, 0, 0, 5 }, new Asn1Tag(TagClass.ContextSpecific, 7));
            san.PopSequence();
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=device", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509Extension("2.5.29.17", san.Encode(), false));
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));

            // Runs on another task with a timeout, so a read that never ends fails the test
            // instead of hanging it.
            var read = Task.Run(() => CertificateUtilities.GetSubjectAlternativeNames(cert, Asn1TagValue.DnsName, Asn1TagValue.IPAddress));

            Assert.True(read.Wait(TimeSpan.FromSeconds(30)), "reading the names did not end");
            Assert.Equal(new[] { "device.local", "::1", "10.0.0.5" }, read.Result);
        }
    }
}
