using System;
using System.Collections.Generic;
using System.Globalization;
using Dratavo.ExpressionFilters.Exception;
using Dratavo.ExpressionFilters.Filter.Symbols.Symbol;
using Dratavo.ExpressionFilters.Implementation;
using Xunit;

namespace Dratavo.ExpressionFilters.Tests;

public enum DeviceState { Offline, Online, Sleeping }

public sealed class DeviceInfo
{
    public string Model { get; set; }
}

public sealed class Device
{
    public string Name { get; set; } = "Printer";
    public int Pages { get; set; } = 12;
    public DeviceState State { get; set; } = DeviceState.Online;
    public bool Enabled { get; set; } = true;
    public DateTime LastSeen { get; set; } = DateTime.UtcNow.AddDays(-1);
    public Version Firmware { get; set; } = new Version(1, 10);
    public string Location { get; set; }
    public DeviceInfo Info { get; set; }
    public Dratavo.ExpressionFilters.Core.Version.Version Build { get; set; }
    public float Rating { get; set; } = 1.5f;
}

public class ExpressionFilterTests
{
    private static bool Evaluate(string filter, Device device, IReadOnlyDictionary<string, string> mapping = null)
    {
        using var compiled = FilterGeneratorHelper.CompileFilter<Device>(filter, mapping);
        return compiled.Filter(device);
    }

    [Fact]
    public void ParsesAndEvaluatesLogicalFilterOnObjects()
    {
        // AND binds tighter than OR; NOT negates a bracketed group.
        const string filter = "Name STARTS WITH 'Pr' AND NOT (State = 'Offline') OR Pages > 100";
        using var compiled = FilterGeneratorHelper.CompileFilter<Device>(filter);

        Assert.True(compiled.Filter(new Device()));
        Assert.False(compiled.Filter(new Device { State = DeviceState.Offline }));
        Assert.True(compiled.Filter(new Device { Name = "Scanner", Pages = 500 }));
        Assert.False(compiled.Filter(new Device { Name = "Scanner" }));
    }

    [Theory]
    [InlineData("Pages = 12", true)]
    [InlineData("Pages <> 12", false)]
    [InlineData("Pages >= 13", false)]
    [InlineData("Pages BETWEEN 20 AND 10", true)]
    [InlineData("Pages NOT BETWEEN 10 AND 20", false)]
    [InlineData("Pages IN (1, 12)", true)]
    [InlineData("Pages NOT IN (1, 12)", false)]
    [InlineData("Name CONTAINS 'int'", true)]
    [InlineData("Name NOT ENDS WITH 'er'", false)]
    [InlineData("State IN ('Sleeping', 'Online')", true)]
    [InlineData("Enabled = FALSE", false)]
    [InlineData("Firmware > '1.9'", true)]
    [InlineData("Firmware BETWEEN '1.2' AND '1.10.0'", true)]
    [InlineData("LastSeen WITHIN 3 DAYS", true)]
    [InlineData("LastSeen WITHIN 2 HOURS", false)]
    [InlineData("LastSeen > '2001-01-01'", true)]
    [InlineData("Location IS NULL", true)]
    [InlineData("Location IS NOT NULL", false)]
    [InlineData("Location STARTS WITH 'A'", false)]
    public void ComparisonOperatorsEvaluateAgainstMembers(string filter, bool expected)
    {
        Assert.Equal(expected, Evaluate(filter, new Device()));
    }

    [Fact]
    public void MappedSymbolFollowsMemberPathAndStopsAtNull()
    {
        var mapping = new Dictionary<string, string> { ["model"] = "Info.Model" };

        Assert.True(Evaluate("model = 'X1'", new Device { Info = new DeviceInfo { Model = "X1" } }, mapping));
        Assert.False(Evaluate("model = 'X1'", new Device(), mapping));
        Assert.True(Evaluate("model IS NULL", new Device(), mapping));
    }

    [Fact]
    public void NonStrictVersionSymbolComparesNormalizedSegments()
    {
        // Digit runs compare by length first, letters case-insensitively, trailing zeros are dropped.
        var device = new Device { Build = new("2.10b", VersionTypes.NonStrict) };
        using var compiled = FilterGeneratorHelper.CompileFilter<Device>(
            "Build > '2.9' AND Build = '2.10B.0' AND Build < '2.10c'", null, [new VersionSymbol("Build", VersionTypes.NonStrict)]);

        Assert.True(compiled.Filter(device));
    }

    [Fact]
    public void DecimalLiteralIsReadWithADotOnACommaDecimalMachine()
    {
        var machineCulture = CultureInfo.CurrentCulture;
        var commaDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        commaDecimal.NumberFormat.NumberDecimalSeparator = ",";
        commaDecimal.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = commaDecimal;
        try
        {
            Assert.True(Evaluate("Rating = 1.5", new Device()));
        }
        finally
        {
            CultureInfo.CurrentCulture = machineCulture;
        }
    }

    [Theory]
    [InlineData("Pages = ", "No token present")]
    [InlineData("Name = 'open", "Unterminated string literal")]
    [InlineData("(Pages = 1", "No tokens present when expecting 'BracketClose'")]
    [InlineData("Pages = 1 Pages = 2", "Unterminated expression")]
    [InlineData("Name > 'a'", "does not support operator 'GreaterThan'")]
    [InlineData("Pages = 'twelve'", "can not be converted to integer")]
    [InlineData("Pages = 1 $", "Unsupported character")]
    [InlineData("State = 'Broken'", "is not found in the symbol")]
    public void MalformedFilterRaisesFilterException(string filter, string message)
    {
        var error = Assert.ThrowsAny<FilterException>(() => Evaluate(filter, new Device()));
        Assert.Contains(message, error.Message);
    }

    [Fact]
    public void UnknownIdentifierRaisesSymbolException()
    {
        var error = Assert.Throws<SymbolException>(() => Evaluate("Colour = 'red'", new Device()));
        Assert.Equal(SymbolErrors.Ordinal, error.Error);
    }
}
