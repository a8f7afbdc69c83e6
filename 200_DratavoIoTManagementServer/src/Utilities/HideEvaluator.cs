/*
 * Decides whether an item is hidden for a device by testing one hide condition against three
 * rules: the semantic entity id, the protocol definition id, and current data point values from
 * the state dictionary. ShouldHide runs them in that order and stops at the first that hides. The
 * protocol rule can also add the operation's override entries to a caller-supplied set.
 */
using Serilog;
using Dratavo.IoT.SemanticEngine.Models.Hide;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    public static class HideEvaluator
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A null condition never hides. Because of the short-circuit, parentOperationsToFilter is
        /// only filled when the device-type rule did not already hide the item.
        /// </summary>
        public static bool ShouldHide(IHideCondition hideCondition, System.Collections.Generic.Dictionary<string, string>? stateProperties, string semanticEntityId, string? protocolDefinitionId, System.Collections.Generic.HashSet<string>? parentOperationsToFilter = null, ISemanticOperation? semanticOperation = null)
        {
            if (hideCondition == null)
            {
                return false;
            }

            if (HideByDeviceType(hideCondition, semanticEntityId))
            {
                return true;
            }

            if (HideByProtocol(hideCondition, protocolDefinitionId, semanticOperation, parentOperationsToFilter))
            {
                return true;
            }

            if (HideByDataPoints(hideCondition, semanticEntityId, stateProperties))
            {
                return true;
            }

            return false;
        }

        private static bool HideByDeviceType(IHideCondition hideCondition, string semanticEntityId)
        {
            // The flag and a listed entity id are both needed; the flag alone hides nothing.
            return hideCondition.HideDeviceTypeFlag && hideCondition.HideDeviceTypeConditions.Contains(semanticEntityId);
        }

        private static bool HideByProtocol(IHideCondition hideCondition, string? protocolDefinitionId, ISemanticOperation? semanticOperation, System.Collections.Generic.HashSet<string>? parentOperationsToFilter)
        {
            if (!hideCondition.HideProtocolFlag || string.IsNullOrEmpty(protocolDefinitionId))
            {
                return false;
            }

            if (hideCondition.HideProtocolConditions.Contains(protocolDefinitionId))
            {
                // == compares interface references here, so overrides are collected only when the
                // operation carries this exact condition object; the item is hidden either way,
                // and a null target set is skipped.
                if (semanticOperation != null && semanticOperation.HideCondition == hideCondition)
                {
                    if (semanticOperation.Overrides?.Count > 0)
                    {
                        foreach (var parent in semanticOperation.Overrides)
                        {
                            parentOperationsToFilter?.Add(parent);
                        }
                    }
                }
                return true;
            }

            return false;
        }

        private static bool HideByDataPoints(IHideCondition hideCondition, string semanticEntityId, System.Collections.Generic.Dictionary<string, string>? stateProperties)
        {
            // Without state values the data point rule cannot hide.
            if (!hideCondition.HideDataPointFlag || stateProperties == null || stateProperties.Count == 0)
            {
                return false;
            }

            bool anyDataPointFound = false;
            bool allConditionsSatisfied = true;

            foreach (var dataPointCondition in hideCondition.HideDataPointConditions)
            {
                // Data points missing from the state are skipped, not counted as failures.
                if (!stateProperties.TryGetValue(dataPointCondition.DataPointReferenceId, out var devicestring))
                {
                    Log.Debug("The given data point {ConditionDataPointReferenceId} was not found in the device state for {SemanticEntityId}", dataPointCondition.DataPointReferenceId, semanticEntityId);
                    continue;
                }

                anyDataPointFound = true;
                bool currentConditionMet = false;

                // The first kind set on the condition decides, and a condition with none set is
                // not met; text that bool.TryParse rejects is not met.
                if (dataPointCondition.BooleanValue.HasValue)
                {
                    currentConditionMet = bool.TryParse(devicestring, out var deviceBool) && deviceBool == dataPointCondition.BooleanValue.Value;
                }
                else if (dataPointCondition.Enumeration != null)
                {
                    currentConditionMet = dataPointCondition.Enumeration.AvailableValues.Contains(devicestring);
                }
                else if (dataPointCondition.Range != null)
                {
                    // The range is inclusive and all three strings must parse as doubles: min
                    // "10", max "20" and state "20" is met, while state "abc" or an unparsable
                    // bound is not.
                    if (double.TryParse(devicestring, out var deviceNumber) && double.TryParse(dataPointCondition.Range.MinValue, out var minv) && double.TryParse(dataPointCondition.Range.MaxValue, out var maxv))
                    {
                        if (deviceNumber >= minv && deviceNumber <= maxv)
                        {
                            currentConditionMet = true;
                        }
                    }
                }

                if (currentConditionMet && hideCondition.UseLogicalOrForDataPointHide)
                {
                    return true;
                }

                if (!currentConditionMet)
                {
                    allConditionsSatisfied = false;
                }
            }

            // In OR mode, reaching here means no present condition was met.
            if (hideCondition.UseLogicalOrForDataPointHide)
            {
                return false;
            }

            // AND mode needs at least one data point present and every present one met: A met with
            // B absent hides, A met with B unmet does not, and no conditions at all never hides.
            return anyDataPointFound && allConditionsSatisfied;
        }
    }
}
