using System;
using System.Linq;
using Dratavo.Cryptography.Implementation.DistinguishedName;
using Xunit;

namespace Dratavo.Cryptography.Tests
{
    public class DistinguishedNameParserTests
    {
        private readonly DistinguishedNameParser _parser = new DistinguishedNameParser();

        [Fact]
        public void GetCommonNames_ReturnsEveryCommonNameInOrder()
        {
            // This covers all three separators (comma, plus inside a multi-valued RDN, semicolon)
            // and shows that the type "cn" is matched without regard to case.
            var names = _parser.GetCommonNames("CN=Device 1, OU=Devices+cn=Second;O=Dratavo,cn=third");

            Assert.Equal(new[] { "Device 1", "Second", "third" }, names);
        }

        [Fact]
        public void GetRdnComponents_UnescapesValuesAndUpperCasesTypes()
        {
            // The cases are: a backslash-escaped comma, a quoted value containing a comma,
            // hex-escaped UTF-8 bytes, escaped leading and trailing spaces (kept), and unescaped
            // trailing spaces after "CA" (dropped).
            var components = _parser.GetRdnComponents(@"cn=Smith\, John,O=""Acme, Inc."",L=Caf\C3\A9,OU=\ lead\ ,C=CA  ").ToList();

            Assert.Equal(new[] { "CN", "O", "L", "OU", "C" }, components.Select(c => c.Type));
            Assert.Equal(new[] { "Smith, John", "Acme, Inc.", "Café", " lead ", "CA" }, components.Select(c => c.Value));
        }

        [Theory]
        [InlineData("CN=a,OU")]
        [InlineData("CN=a,")]
        [InlineData("CN=\"open")]
        [InlineData("=nameless")]
        public void GetRdnComponents_RejectsMalformedNames(string distinguishedName)
        {
            // ToList forces enumeration, so errors raised while iterating still reach
            // Assert.Throws.
            Assert.Throws<ArgumentException>(() => _parser.GetRdnComponents(distinguishedName).ToList());
        }
    }
}
