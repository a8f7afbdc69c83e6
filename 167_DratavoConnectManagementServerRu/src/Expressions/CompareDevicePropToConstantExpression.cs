/*
 * Compares one cached device property against a fixed string, using a named comparison and data
 * type. EvaluateExpression reads the value from the device cache held by the evaluation context.
 * It passes that value as the left operand to Evaluator.DoEval, with the constant on the right,
 * and logs the evaluator's message when the result is ERROR.
 */
using System.Reflection;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;

internal class CompareDevicePropToConstantExpression : IExpression
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public string propertyId;

    /// <summary>
    /// The right operand, parsed again as dataType on every evaluation, so a constant that cannot
    /// be parsed makes every evaluation ERROR.
    /// </summary>
    public string value;

    public string comparison;

    public string dataType;

    /// <summary>
    /// Parameters come in the order property, comparison, value, type, which differs from the field
    /// order, so a caller who swaps the middle two arguments swaps the operator and the operand.
    /// </summary>
    public CompareDevicePropToConstantExpression(
        string propertyId,
        string comparison,
        string value,
        string dataType)
    {
        this.propertyId = propertyId;
        this.value = value;
        this.comparison = comparison;
        this.dataType = dataType;
    }

    public ExpressionEvalResultEnum EvaluateExpression(int deviceId, RuleEvalContext rec)
    {
        var cacheMgr = rec.cacheManager.GetCacheManagerDevice();

        // A missing property returns ERROR before Evaluator runs, so no comparison succeeds, not
        // even !=.
        if (!cacheMgr.TryGetDeviceProp_Legacy(deviceId, propertyId, out var devPropVal))
        {
            Log.Warning(
                "device {DeviceId} property {PropertyId} not known.",
                deviceId,
                propertyId
            );
            return ExpressionEvalResultEnum.ERROR;
        }

        var r = Evaluator.DoEval(comparison, dataType, devPropVal, value, out var error);
        if (r == ExpressionEvalResultEnum.ERROR)
        {
            Log.Warning(
                "device {DeviceId} property {PropertyId} {Error}. ",
                deviceId,
                propertyId,
                error
            );
        }

        return r;
    }

    public bool UsesProperty(string propertyId)
    {
        return propertyId == this.propertyId;
    }

    public override string ToString()
    {
        return $@"({propertyId} {comparison} {value})";
    }
}
