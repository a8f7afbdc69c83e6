/*
 * Compares two cached properties of the same device, using one comparison and one data type. Both
 * values come from the device cache in the evaluation context, property1 as the left operand and
 * property2 as the right, and go to Evaluator.DoEval. A missing property or an ERROR result is
 * logged and returned as ERROR. UsesProperty matches either id.
 */
using System.Reflection;
using Serilog;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;

internal class CompareDevicePropToPropExpression : IExpression
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public string property1Id;

    public string comparison;

    public string property2Id;

    public string dataType;

    /// <summary>
    /// Operand order matters for the ordering operators: with int values "30" and "25", &gt; gives
    /// TRUE, but the same rule with the two ids swapped gives FALSE.
    /// </summary>
    public CompareDevicePropToPropExpression(
        string property1Id,
        string comparison,
        string property2Id,
        string dataType)
    {
        this.property1Id = property1Id;
        this.comparison = comparison;
        this.property2Id = property2Id;
        this.dataType = dataType;
    }

    public ExpressionEvalResultEnum EvaluateExpression(int deviceId, RuleEvalContext rec)
    {
        var cacheMgr = rec.cacheManager.GetCacheManagerDevice();
        if (!cacheMgr.TryGetDeviceProp_Legacy(deviceId, property1Id, out var devPropVal1))
        {
            Log.Warning(
                "device {DeviceId} property {Property1Id} not known. ",
                deviceId,
                property1Id
            );

            return ExpressionEvalResultEnum.ERROR;
        }

        // This lookup runs only when the first one succeeded, so a device missing both properties
        // logs a warning for the first only.
        if (!cacheMgr.TryGetDeviceProp_Legacy(deviceId, property2Id, out var devPropVal2))
        {
            Log.Warning(
                "device {DeviceId} property {Property2Id} not known. ",
                deviceId,
                property2Id
            );

            return ExpressionEvalResultEnum.ERROR;
        }

        var r = Evaluator.DoEval(comparison, dataType, devPropVal1, devPropVal2, out var error);
        if (r == ExpressionEvalResultEnum.ERROR)
        {
            Log.Warning(
                "device {DeviceId} property1 {Property1Id} property2 {Property2Id} {Error}. ",
                deviceId,
                property1Id,
                property2Id,
                error
            );
        }

        return r;
    }

    public bool UsesProperty(string propertyId)
    {
        return property1Id == propertyId || property2Id == propertyId;
    }
    
    public override string ToString()
    {
        return $@"({property1Id} {comparison} {property2Id})";
    }
}
