/*
 * Applies one template logic expression across a set of devices and combines the per-device
 * results with ALL or ANY. The target devices are resolved again on each evaluation from the
 * relevant entities, which are explicit devices plus device types and groups. They are then
 * filtered to approved devices that are not deleted. Each device gets its own clone of the
 * template, made by Cloner on first use and kept in deviceToExpression for later evaluations.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions
{
    internal class ListLogicExpression : IExpression
    {
        public string operation;
        public LogicExpression baseLogicExpression;
        public RelevantEntities relevantEntities = new RelevantEntities();

        /// <summary>
        /// Filled lazily during evaluation. An entry is never replaced, so a device keeps reusing
        /// the clone made the first time it appeared.
        /// </summary>
        public Dictionary<int /*deviceId*/, LogicExpression> deviceToExpression = new Dictionary<int, LogicExpression>();

        public ListLogicExpression(string operation, LogicExpression logicExpression, List<int> deviceIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds)
        {
            this.baseLogicExpression = logicExpression;
            this.operation = operation.ToUpper();
            relevantEntities.AddDevices(deviceIds);
            relevantEntities.AddTypeGroups(deviceTypeIdToGroupIds);
        }

        public ExpressionEvalResult EvaluateExpression(RuleEvalContext rec, ExpressionDebugTree debugTree)
        {
            if (debugTree != null)
            {
                debugTree.PushNew();
                debugTree.SetType("ListLogicExpression " + operation + relevantEntities?.ToString());
            }

            LogicExpression currentDeviceExpression = null;
            // ALL starts from TRUE and ANY from FALSE. So an empty or fully inactive device set
            // gives TRUE for ALL and FALSE for ANY.
            var evalResult = new ExpressionEvalResult(this.operation == "ALL");

            var deviceIds = new HashSet<int>();
            RuleEvalHelper.PopulateAffectedDeviceIds(rec.cacheManager, deviceIds, relevantEntities);
            foreach (var deviceId in deviceIds.Where(d => DeviceIsActive(d, rec.cacheManager)).ToArray())
            {
                if (deviceToExpression.ContainsKey(deviceId))
                {
                    currentDeviceExpression = deviceToExpression[deviceId];
                }
                else
                {
                    currentDeviceExpression = Cloner.CloneLogicExpressionForDevice(deviceId, baseLogicExpression);

                    deviceToExpression[deviceId] = currentDeviceExpression;
                }

                var result = currentDeviceExpression.EvaluateExpression(rec, debugTree);
                // ANY stops at the first device that gives TRUE. A device that gives ERROR is
                // folded in as FALSE, and the loop continues.
                if (this.operation == "ANY")
                {
                    evalResult.OrWith(result);
                    if (evalResult.result == ExpressionEvalResultEnum.FALSE)
                        continue;
                    break;
                }

                // ALL stops at the first device that is not TRUE, so a single ERROR or FALSE
                // device makes the whole result FALSE.
                evalResult.AndWith(result);
                if (evalResult.result != ExpressionEvalResultEnum.TRUE)
                    break;
            }

            if (debugTree != null)
            {
                debugTree.SetResult(evalResult.result);
                debugTree.Pop();
            }

            return evalResult;
        }

        public bool UsesProperty(string propertyId)
        {
            // Checks only the template. Every per-device clone carries the same property ids, so
            // the answer holds for all devices.
            return baseLogicExpression.UsesProperty(propertyId);
        }

        bool DeviceIsActive(int deviceId, Cache.ICacheManager cacheManager)
        {
            var cm = cacheManager.GetCacheManagerDevice();
            // A device counts as active only when it is approved and not deleted.
            bool isActive = cm.GetApproved(deviceId) && !cm.GetDeleted(deviceId);
            return isActive;
        }

        public override string ToString()
        {
            StringBuilder sw = new StringBuilder();
            sw.Append("(");
            sw.Append(operation);
            sw.Append(relevantEntities);
            sw.Append($"{baseLogicExpression.ToString()} ");
            sw.Append(")");
            return sw.ToString();
        }
    }
}
