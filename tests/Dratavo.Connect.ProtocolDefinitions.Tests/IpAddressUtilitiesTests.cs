using System.Linq;
using System.Net;
using Dratavo.Connect.Common;
using Xunit;

namespace Dratavo.Connect.ProtocolDefinitions.Tests
{
    public class IpAddressUtilitiesTests
    {
        [Fact]
        public void RangesEndAtTheTopAddressAndBadAddressesAreRejected()
        {
            // A range up to 255.255.255.255 ends there instead of wrapping round to 0.0.0.0.
            Assert.Equal(["255.255.255.254", "255.255.255.255"],
                         IpAddressUtilities.GetIpAddresses("255.255.255.254-255.255.255.255").Take(3).Select(a => a.ToString()));
            // A range with an unparsable end gives no addresses at all, not a partial range, and
            // validation reports the range-format error.
            Assert.Empty(IpAddressUtilities.GetIpAddresses("10.0.0.1-10.0.0.x"));
            Assert.False(IpAddressUtilities.ValidateIpMaskRange("10.0.0.1-10.0.0.x", out var error, out _));
            Assert.Equal(IpAddressUtilities.IpRangeParsingErrorCode.InvalidIPAddressRangeFormat, error);

            // A compressed IPv6 address keeps its "::".
            Assert.Equal(IPAddress.Parse("fe80::1"), IpAddressUtilities.GetIpAddressFromString("fe80::01"));
        }
    }
}
