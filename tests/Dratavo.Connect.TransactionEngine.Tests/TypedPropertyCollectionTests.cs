using System.Globalization;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.TransactionEngine.DataManipulation;
using Xunit;

namespace Dratavo.Connect.TransactionEngine.Tests;

/// <summary>
/// How a received value becomes a state property of its profile type.
/// </summary>
public class TypedPropertyCollectionTests
{
    /// <summary>
    /// Numbers as a German server writes them: 1.234,5.
    /// </summary>
    internal static CultureInfo CommaCulture
    {
        get
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            (culture.NumberFormat.NumberDecimalSeparator, culture.NumberFormat.NumberGroupSeparator) = (",", ".");
            return culture;
        }
    }

    private static readonly ProfileProperty UnixTime = new() { Id = "info#seen", Type = new ResourceType { Type = PropertyType.unixtimestamp } };

    [Fact]
    public void UnixTimestampBeyondTheDateRangeIsStoredAsReceived()
    {
        // A timestamp in milliseconds read as seconds lies past the year 9999.
        Assert.Equal("1700000000000", TypedPropertyCollection.CreateStateProperty("info#seen", UnixTime, "1700000000000").Value);
    }

    [Fact]
    public void FractionalUnixTimestampReadsTheSameUnderACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CommaCulture;
        try
        {
            Assert.Equal("1970-01-01T00:00:01.5000000Z", TypedPropertyCollection.CreateStateProperty("info#seen", UnixTime, "1.5").Value);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
