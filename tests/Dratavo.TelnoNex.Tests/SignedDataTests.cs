using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Dratavo.TelnoNex.DraveNia;
using Dratavo.TelnoNex.DraveNia.ActivationService;
using Xunit;

namespace Dratavo.TelnoNex.Tests
{
    public class SignedDataTests
    {
        private static string LicenseXml()
        {
            using var stream = new MemoryStream();
            // The data is real DataContractSerializer XML for LicenseData, so a refusal can only
            // come from the signature.
            new DataContractSerializer(typeof(LicenseData)).WriteObject(stream, new LicenseData { RegistrationCode = "RC-1" });
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        [Fact]
        public void Data_whose_signature_does_not_verify_is_refused()
        {
            // The embedded DSA key refuses any signature; off Windows the CAPI provider it needs is missing, which refuses too.
            var forged = new SignedData { Data = LicenseXml(), Signature = Cripter.Encode(new byte[40]) };
            // The exception type differs by platform, so any exception is accepted.
            Assert.ThrowsAny<Exception>(() => forged.GetData<LicenseData>());

            var garbled = new SignedData { Data = LicenseXml(), Signature = "not-base32" };
            // Text that is not valid base32 fails decoding with ArgumentException on every
            // platform, before any verification.
            Assert.Throws<ArgumentException>(() => garbled.GetData<LicenseData>());
        }

        [Fact]
        public void Signature_text_is_base32_without_0_and_1_and_needs_16_bytes()
        {
            var bytes = new byte[16];
            // Fixed, varied bytes so the round trip is deterministic.
            for (var i = 0; i < bytes.Length; i++) bytes[i] = (byte)(i * 37 + 5);

            var text = Cripter.Encode(bytes);

            // 16 bytes is 128 bits, and at 5 bits per character that needs 26 characters.
            Assert.Equal(26, text.Length);
            Assert.DoesNotContain('0', text);
            Assert.DoesNotContain('1', text);
            Assert.Equal(bytes, Cripter.Decode(text));
            // Decoding is case-sensitive: the lowercase form is refused.
            Assert.Throws<ArgumentException>(() => Cripter.Decode(text.ToLowerInvariant()));
            // 15 bytes is refused as too short.
            Assert.Throws<ArgumentException>(() => Cripter.Encode(new byte[15]));
        }
    }
}
