/*
 * Compares one device property, read from the device-state cache, against a constant stored in the
 * rule, and uses Evaluator for the typed comparison. EvaluateExpression looks up the current value
 * and reports ERROR with a note when the value is missing. Otherwise it returns Evaluator's TRUE,
 * FALSE or ERROR. When a debug tree is given, each path pushes one node and pops it before
 * returning.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions
{
    internal class CompareDevicePropToConstantExpression : IExpression
    {
        public int? deviceId;
        public string propertyId;
        public string value;
        public string comparison;
        public string dataType;

        public CompareDevicePropToConstantExpression(int? deviceId, string propertyId, string comparison, string value, string dataType)
        {
            this.deviceId = deviceId;
            this.propertyId = propertyId;
            this.comparison = comparison;
            this.value = value;
            this.dataType = dataType;
        }

        public ExpressionEvalResult EvaluateExpression(RuleEvalContext rec, ExpressionDebugTree debugTree)
        {
            if (debugTree != null)
            {
                debugTree.PushNew();
                debugTree.SetType("CompareDevicePropToConstantExpression");
            }
            var evalResult = new ExpressionEvalResult(false);

            string propVal;
            // deviceId.Value needs a bound id, such as one set by Cloner. The value found here
            // becomes the left operand and the constant the right, so "31" > "30" as int gives
            // TRUE.
            if (!rec.cacheManager.GetCacheManagerDeviceState().TryGetDeviceProp(deviceId.Value, propertyId, out propVal))
            {
                rec.AppendNote($"device {deviceId} property {propertyId} not known. ");
                evalResult.result = ExpressionEvalResultEnum.ERROR;
                if (debugTree != null)
                {
                    debugTree.AddInfo($"device {deviceId} property {propertyId} not known. ");
                    debugTree.SetResult(evalResult.result);
                    debugTree.Pop();
                }
                return evalResult;
            }

            string error;

            //propval could be unknown.

            evalResult.result = Evaluator.DoEval(comparison, dataType, propVal, value, out error);
            if (debugTree != null)
            {
                debugTree.AddInfo(ToStringDebug(propVal));
                debugTree.SetResult(evalResult.result);
                debugTree.Pop();
            }
            // Evaluator's error text gets the device and property as a prefix, e.g. "device 4
            // property temp could not parse int. ".
            if (evalResult.result == ExpressionEvalResultEnum.ERROR)
            {
                rec.AppendNote($"device {deviceId} property {propertyId} {error}. ");
            }

            return evalResult;
        }

        public bool UsesProperty(string propertyId)
        {
            // Only the single property id counts, so a change to any other property of the device
            // does not concern this expression.
            return propertyId == this.propertyId;
        }

        string ToStringDebug(string propVal)
        {
            return $"(D{deviceId}.{propertyId}[{propVal}] {comparison} {value})";
        }

        public override string ToString()
        {
            // An unbound template prints X in place of the id, e.g. (DX.temp > 30).
            var deviceIdString = "X";
            if (deviceId != null)
                deviceIdString = deviceId.ToString();

            return $"(D{deviceIdString}.{propertyId} {comparison} {value})";
        }
    }
}
