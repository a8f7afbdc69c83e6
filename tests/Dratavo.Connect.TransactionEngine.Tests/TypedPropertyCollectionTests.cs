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
    private static readonly ProfileProperty UnixTime = new() { Id = "info#seen", Type = new ResourceType { Type = PropertyType.unixtimestamp } };

    [Fact]
    public void UnixTimestampBeyondTheDateRangeIsStoredAsReceived()
    {
        // A timestamp in milliseconds read as seconds lies past the year 9999.
        Assert.Equal("1700000000000", TypedPropertyCollection.CreateStateProperty("info#seen", UnixTime, "1700000000000").Value);
    }
}
