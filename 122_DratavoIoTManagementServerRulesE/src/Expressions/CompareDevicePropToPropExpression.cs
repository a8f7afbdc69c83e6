/*
 * Compares two properties of the same device, both read from the device-state cache, with
 * Evaluator, taking the first as the left operand and the second as the right. A missing property
 * yields ERROR with a note that names it. The lookups run in order, so a missing first property
 * stops evaluation before the second lookup. When a tree is supplied, a debug-tree node is pushed
 * on entry and popped on every return path.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions
{
    internal class CompareDevicePropToPropExpression : IExpression
    {
        public int? deviceId;
        public string property1Id;
        public string comparison;
        public string property2Id;
        public string dataType;

        public CompareDevicePropToPropExpression(int? deviceId, string property1Id, string comparison, string property2Id, string dataType)
        {
            this.deviceId = deviceId;
            this.property1Id = property1Id;
            this.comparison = comparison;
            this.property2Id = property2Id;
            this.dataType = dataType;
        }

        public ExpressionEvalResult EvaluateExpression(RuleEvalContext rec, ExpressionDebugTree debugTree)
        {
            if (debugTree != null)
            {
                debugTree.PushNew();
                debugTree.SetType("CompareDevicePropToPropExpression");
            }
            var evalResult = new ExpressionEvalResult(false);

            string prop1Val;
            // deviceId.Value needs an id bound by Cloner, and both lookups use that same device.
            if (!rec.cacheManager.GetCacheManagerDeviceState().TryGetDeviceProp(deviceId.Value, property1Id, out prop1Val))
            {
                rec.AppendNote($"device {deviceId} property {property1Id} not known. ");
                evalResult.result = ExpressionEvalResultEnum.ERROR;
                if (debugTree != null)
                {
                    debugTree?.AddInfo($"device {deviceId} property {property1Id} not known. ");
                    debugTree.SetResult(evalResult.result);
                    debugTree.Pop();
                }
                return evalResult;
            }

            string prop2Val;
            if (!rec.cacheManager.GetCacheManagerDeviceState().TryGetDeviceProp(deviceId.Value, property2Id, out prop2Val))
            {
                rec.AppendNote($"device {deviceId} property {property2Id} not known. ");
                evalResult.result = ExpressionEvalResultEnum.ERROR;
                if (debugTree != null)
                {
                    debugTree?.AddInfo($"device {deviceId} property {property2Id} not known. ");
                    debugTree.SetResult(evalResult.result);
                    debugTree.Pop();
                }

                return evalResult;
            }

            string error;
            // The comparison reads left to right: with prop1 "20", prop2 "25", comparison "<" and
            // dataType "int", the result is TRUE.
            evalResult.result = Evaluator.DoEval(comparison, dataType, prop1Val, prop2Val, out error);

            if (debugTree != null)
            {
                debugTree.AddInfo(ToStringDebug(prop1Val, prop2Val));
                debugTree.SetResult(evalResult.result);
                debugTree.Pop();
            }

            if (evalResult.result == ExpressionEvalResultEnum.ERROR)
            {
                // Unlike the missing-property notes, Evaluator's message is appended as it is,
                // with no device or property prefix.
                rec.AppendNote(error);
                return evalResult;
            }

            return evalResult;
        }

        public bool UsesProperty(string propertyId)
        {
            // True when the id matches either side, so a change to either property concerns this
            // expression.
            return property1Id == propertyId || property2Id == propertyId;
        }

        string ToStringDebug(string prop1Val, string prop2Val)
        {
            return $"(D{deviceId}.{property1Id}[{prop1Val}] {comparison} D{deviceId}.{property2Id}[{prop2Val}])";
        }

        public override string ToString()
        {
            var deviceIdString = "X";
            if (deviceId != null)
                deviceIdString = deviceId.ToString();

            // Both sides show the same device, e.g. (D3.min < D3.max), or DX for an unbound
            // template.
            return $"(D{deviceIdString}.{property1Id} {comparison} D{deviceIdString}.{property2Id})";
        }
    }
}
