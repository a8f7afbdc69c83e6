/*
 * Wraps an arithmetic expression tree as an expression strategy. Create runs each identifier
 * through the macros service once. It keeps only identifiers that analyze to a single macro part
 * mapping to a device property, recording the probe and the property id. EvaluateAsync evaluates
 * the tree for one device, resolving each identifier by asking its stored probe for the device's
 * text and parsing that as a decimal. A value that is unresolved, non-numeric or otherwise null
 * makes the whole result null and returns the fallback string.
 */
using System.Globalization;
using System.Text.Json;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Expressions;

internal class ArithmeticExpressionStrategy : IExpressionStrategy
{
    private readonly ArithmeticExNode arithmeticExpr;
    private readonly IReadOnlyDictionary<string, IMacroProbe> identifierValueResolver;
    private readonly HashSet<string> propertyIds;
    private readonly string fallbackValue;
    private readonly bool roundToInteger;

    public static ArithmeticExpressionStrategy Create(
        ArithmeticExNode arithmeticExpr,
        IMacrosService macrosService,
        string fallbackValue,
        bool roundToInteger)
    {
        var identifierValueResolver = new Dictionary<string, IMacroProbe>();
        var propertyIds = new HashSet<string>();
        foreach (var identifier in arithmeticExpr.DescendantsAndSelf().OfType<ArithmeticExIdentifier>())
        {
            var probe = macrosService.AnalyzeString(identifier.Name);
            // An identifier that is not a single part gets no probe, so it evaluates to null for
            // every device.
            if (probe.StringParts.Count != 1)
            {
                continue;
            }
            
            var part = probe.StringParts[0];
            // Adding to the set fails for a property already seen. This skips a repeated
            // identifier, which would otherwise break the dictionary Add below. It also skips a
            // differently named identifier that maps to the same property, and that identifier
            // then evaluates to null.
            if (part.Macro == null ||
                part.UseCase is not { } useCase ||
                !part.Macro.TryGetDevicePropertyId(useCase, out var propertyId) ||
                !propertyIds.Add(propertyId))
            {
                continue;
            }
            
            identifierValueResolver.Add(identifier.Name, probe);
        }

        return new ArithmeticExpressionStrategy(arithmeticExpr, propertyIds, identifierValueResolver, fallbackValue, roundToInteger);
    }
    
    private ArithmeticExpressionStrategy(ArithmeticExNode arithmeticExpr, 
        HashSet<string> propertyIds,
        IReadOnlyDictionary<string, IMacroProbe> identifierValueResolver,
        string fallbackValue, 
        bool roundToInteger)
    {
        this.arithmeticExpr = arithmeticExpr;
        this.propertyIds = propertyIds;
        this.identifierValueResolver = identifierValueResolver;
        this.fallbackValue = fallbackValue;
        this.roundToInteger = roundToInteger;
    }

    public string Serialize()
    {
        // Only the tree is serialized. The fallback value and the rounding flag are not included.
        return JsonSerializer.Serialize(this.arithmeticExpr);
    }

    /// <summary>
    /// Exposes the same set Create filled, typed as read-only.
    /// </summary>
    public IReadOnlyCollection<string> GetPropertyIds()
    {
        return this.propertyIds;
    }

    public async ValueTask<string> EvaluateAsync(int deviceId)
    {
        // The callback closes over deviceId, so one strategy instance can serve any device.
        var result = await arithmeticExpr.Evaluate(macro => GetMacroValueAsync(macro, deviceId));

        if (!result.HasValue)
        {
            return fallbackValue;
        }

        // Convert.ToInt32 rounds half to even, so 2.5 gives "2" and 3.5 gives "4"; values outside
        // the Int32 range are rounded half to even as decimals.
        return this.roundToInteger 
            ? (result.Value is >= int.MinValue and <= int.MaxValue
                ? Convert.ToInt32(result.Value).ToString(CultureInfo.InvariantCulture)
                : Math.Round(result.Value, MidpointRounding.ToEven).ToString(CultureInfo.InvariantCulture))
            : result.Value.ToString(CultureInfo.InvariantCulture);
    }
    
    /// <summary>
    /// Names with no stored probe, and text that is not numeric, both yield null. Parsing uses the
    /// invariant culture, so '.' is the decimal separator whatever the server culture is.
    /// </summary>
    private async ValueTask<decimal?> GetMacroValueAsync(string macro, int deviceId)
    {
        if (this.identifierValueResolver.TryGetValue(macro, out var macroProbe))
        {
            if (decimal.TryParse(await macroProbe.ResolveMacrosForDeviceAsync(deviceId),
                    CultureInfo.InvariantCulture, out var value))
            {
                return value;
            }
        }

        return default(decimal?);
    }
}
