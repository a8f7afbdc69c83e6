/*
 * Decides whether an item should be hidden under a hide condition. Three checks run in order:
 * device type, then protocol, then data-point values, and the first one that matches hides the
 * item. The protocol check has a side effect: when it hides an operation, it adds that operation's
 * overrides to a set the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Models.Operations;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public static class HideEvaluator
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

        public static bool ShouldHide(
            IHideCondition hideCondition,
            Dictionary<string, string> stateProperties,
            string semanticEntityId,
            string protocolDefinitionId,
            HashSet<string> parentOperationsToFilter = null,
            ISemanticOperation semanticOperation = null)
        {
            if (hideCondition == null) return false;

            if (HideByDeviceType(hideCondition, semanticEntityId)) return true;

            // Because the checks stop at the first match, a device-type hide skips this check, and
            // the caller's set gets no overrides from it.
            if (HideByProtocol(hideCondition, protocolDefinitionId, semanticOperation, parentOperationsToFilter)) return true;

            if (HideByDataPoints(hideCondition, semanticEntityId, stateProperties)) return true;

            return false;
        }

        private static bool HideByDeviceType(IHideCondition hideCondition, string semanticEntityId)
        {
            return hideCondition.HideDeviceTypeFlag && hideCondition.HideDeviceTypeConditions.Contains(semanticEntityId);
        }

        private static bool HideByProtocol(IHideCondition hideCondition, string protocolDefinitionId, ISemanticOperation semanticOperation, HashSet<string> parentOperationsToFilter)
        {
            if (!hideCondition.HideProtocolFlag || string.IsNullOrEmpty(protocolDefinitionId)) return false;

            if (hideCondition.HideProtocolConditions.Contains(protocolDefinitionId))
            {
                // Overrides are added only when the operation carries this same condition
                // instance; both sides are interface-typed, so == compares references. A null set
                // is skipped.
                if (semanticOperation is not null && semanticOperation.HideCondition == hideCondition &&
                    semanticOperation.Overrides?.Count > 0)
                {
                    foreach (var operationId in semanticOperation.Overrides)
                    {
                        parentOperationsToFilter?.Add(operationId);
                    }
                }
                return true;                
            }
            return false;
        }

        private static bool HideByDataPoints(IHideCondition hideCondition, string semanticEntityId, Dictionary<string, string> stateProperties)
        {
            // With no state properties nothing is hidden, even under AND logic.
            if (!hideCondition.HideDataPointFlag || stateProperties == null || stateProperties.Count == 0) return false;

            var anyMatchFound = false;
            var allMatch = true;
            foreach (var condition in hideCondition.HideDataPointConditions)
            {
                // A condition whose data point is missing from the state is skipped and does not
                // count against AND logic.
                if (!stateProperties.TryGetValue(condition.DataPointReferenceId, out var deviceValue))
                {
                    Log.Debug("The given data point {ConditionDataPointReferenceId} was not found in the device state for {SemanticEntityId}", condition.DataPointReferenceId, semanticEntityId);
                    continue;
                }
                anyMatchFound = true;
                var currentMatch = false;
                // Only one test applies per condition, chosen in this order: boolean, then
                // enumeration, then range. A value that cannot be parsed counts as no match. The
                // range bounds are inclusive: with min "10" and max "20", "20" matches and "20.5"
                // does not.
                if (condition.BooleanValue.HasValue)
                {
                    currentMatch = bool.TryParse(deviceValue, out var boolValue) && boolValue == condition.BooleanValue.Value;
                }
                else if (condition.Enumeration is not null)
                {
                    currentMatch = condition.Enumeration.AvailableValues.Contains(deviceValue);
                }
                else if (condition.Range is not null &&
                         double.TryParse(deviceValue, out var numericValue) &&
                         double.TryParse(condition.Range.MinValue, out var minValue) &&
                         double.TryParse(condition.Range.MaxValue, out var maxValue) &&
                         numericValue >= minValue && numericValue <= maxValue)
                {
                    currentMatch = true;
                }
                // OR-logic
                if (currentMatch && hideCondition.UseLogicalOrForDataPointHide)
                {
                    return true;
                }

                if (!currentMatch)
                {
                    allMatch = false;
                }
            }

            // OR-logic
            if (hideCondition.UseLogicalOrForDataPointHide)
            {
                // Under OR logic, reaching this point means no condition matched.
                return false;
            }
            
            // AND-logic
            // Hide only if at least one data point condition was processed and all processed conditions match.
            return anyMatchFound && allMatch;
        }
    }
}
