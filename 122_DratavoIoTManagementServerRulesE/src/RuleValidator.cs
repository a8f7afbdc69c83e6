/*
 * Turns rule JSON into a RuleDef and rejects structures the engine cannot run, throwing a plain
 * Exception with a message at the first problem found. ParseDefFromJson deserializes the JSON,
 * checks the top level and the single Each block, then hands condition lists to
 * ValidateConditions. ValidateConditions recurses through ValidateLogicExpression for nested
 * AND/OR and ANY/ALL logic. Two flags travel down that recursion: whether each condition must
 * carry a THEN block, and whether it sits inside an Each or ListLogic, where a comparison may
 * leave deviceId null. ValidateComparisonExpression checks comparison operators against the two
 * operator lists.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2
{
    /// <summary>
    /// used by RuleParser
    /// </summary>
    internal class RuleValidator
    {
        /// <summary>
        /// Operators accepted for every data type; matching is exact and case-sensitive, so "=&gt;"
        /// or "EQ" is rejected.
        /// </summary>
        private static List<string> validStandardComparisons = new() { "==", "!=", ">", "<", "<=", ">=" };
        /// <summary>
        /// Extra operators accepted only when dataType is exactly "string".
        /// </summary>
        private static List<string> validStringComparisons = new() { "contains", "notcontains", "startswith", "notstartswith", "endswith", "notendswith", "regex" };

        /// <summary>
        /// IncludeFields lets the public fields of the definition classes bind, and
        /// case-insensitive names let a JSON key "Conditions" fill conditions.
        /// </summary>
        private static readonly JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };


        /// <summary>
        /// Returns a RuleDef with at least one of actions, conditions or eachBlock set, or throws.
        /// Top-level conditions need a THEN block and a deviceId, while conditions inside the Each
        /// may omit deviceId.
        /// </summary>
        public static RuleDef ParseDefFromJson(string ruleJson)
        {
            RuleDef? ruleDef = null;

            try
            {
                ruleDef = JsonSerializer.Deserialize<RuleDef>(ruleJson, jsonSerializerOptions);
            }
            catch (Exception ex)
            {
                // Any deserializer failure, such as malformed JSON, surfaces as this wrapper with
                // the original as inner exception.
                throw new Exception("could not parse json", ex);
            }

            // Deserializing the JSON literal null yields null rather than throwing.
            if (ruleDef == null) throw new Exception("no rules found");

            if (ruleDef.actions == null && ruleDef.conditions == null && ruleDef.eachBlock == null)
                throw new Exception("parsed rule structure is empty");

            if (ruleDef.conditions != null)
                ValidateConditions(ruleDef.conditions, true, false);

            if (ruleDef.eachBlock != null)
            {
                if (ruleDef.eachBlock.ruleToEach.conditions == null && ruleDef.eachBlock.ruleToEach.actions == null)
                    throw new Exception("Each with no child conditions or actions");

                // Only one level of Each is allowed.
                if (ruleDef.eachBlock.ruleToEach.eachBlock != null)
                    throw new Exception("Each cannot contain another Each");

                if (ruleDef.eachBlock.ruleToEach.conditions != null)
                    ValidateConditions(ruleDef.eachBlock.ruleToEach.conditions, true, true);

            }

            return ruleDef;
        }


        /// <summary>
        /// Checks each condition in order and throws at the first invalid one; an empty list
        /// passes. isThenRequired is true for rule-level conditions and false for parts of a logic
        /// expression, which must not have their own THEN.
        /// </summary>
        private static void ValidateConditions(List<ConditionDef> conditions, bool isThenRequired, bool isWithinLoopStructure)
        {
            foreach (var condition in conditions)
            {
                //conditions must have at least one expression
                if (condition.CompareDevicePropToConstantDef == null
                    && condition.CompareDevicePropToPropDef == null
                    && condition.LogicDef == null
                    && condition.ListLogicDef == null
                    && condition.ValidTimeDef == null)
                    throw new Exception("if condition with no expression to test");

                if (condition.thenBlock == null & isThenRequired)
                    throw new Exception("IF condition with no THEN clause");

                if(condition.thenBlock != null && isThenRequired == false)
                    throw new Exception("THEN clause not allowed in this context (inside Logic expression)");



                // Outside Each or ListLogic the comparison must name its device.
                if (condition.CompareDevicePropToConstantDef != null)
                {
                    if (condition.CompareDevicePropToConstantDef.deviceId == null &&
                        isWithinLoopStructure == false)
                        throw new Exception("cannot have null deviceId unless inside Each Block or ListLogic");

                    ValidateComparisonExpression(condition.CompareDevicePropToConstantDef.comparison, condition.CompareDevicePropToConstantDef.dataType);


                }

                if (condition.CompareDevicePropToPropDef != null)
                {
                    if (condition.CompareDevicePropToPropDef.deviceId == null &&
                        isWithinLoopStructure == false)
                        throw new Exception("cannot have null deviceId unless inside Each Block or ListLogic");

                    ValidateComparisonExpression(condition.CompareDevicePropToPropDef.comparison, condition.CompareDevicePropToPropDef.dataType);

                }

                // ListLogic, with ANY or ALL in any letter case, is rejected when already inside
                // Each or ListLogic; its base logic is validated with the loop flag set, so its
                // comparisons may omit deviceId.
                if(condition.ListLogicDef != null)
                {
                    if(isWithinLoopStructure == true)
                        throw new Exception("ListLogic not supported under ListLogic or Each");

                    string ops = condition.ListLogicDef.operation.ToUpperInvariant();
                    if (ops != "ANY" && ops != "ALL")
                        throw new Exception($"ListLogic operation {ops} not supported. Needs ANY or ALL");

                    ValidateLogicExpression(condition.ListLogicDef.baseLogicDef, true);   
                }

                if(condition.LogicDef != null)
                {
                    // Passes the caller's loop flag on, so an AND/OR inside ListLogic keeps
                    // allowing null deviceIds and still forbids a nested ListLogic.
                    ValidateLogicExpression(condition.LogicDef, isWithinLoopStructure);
                }
            }
        }

        /// <summary>
        /// Accepts AND or OR in any letter case, then validates the parts with THEN forbidden.
        /// </summary>
        private static void ValidateLogicExpression(LogicDef logicDef, bool isWithinLoopStructure)
        {
                    var op = logicDef.operation.ToUpper();
                    if (op != "AND" && op != "OR")
                        throw new Exception($"Logic operation {op} not supported. Needs AND or OR");

                    ValidateConditions(logicDef.parts, false, isWithinLoopStructure);
        }

                        
        /// <summary>
        /// For example, dataType "int" with "contains" throws, while dataType "string" with
        /// "contains" or "==" passes.
        /// </summary>
        private static void ValidateComparisonExpression(string comparison, string dataType)
        {
            if (dataType == "string")
            {
                if (validStandardComparisons.Contains(comparison) == false &&
                    validStringComparisons.Contains(comparison) == false)
                    throw new Exception(dataType + " type with unknown comparison operator " + comparison);
            }
            else
            {
                if (validStandardComparisons.Contains(comparison) == false)
                    throw new Exception(dataType + " type with unknown comparison operator " + comparison);
            }
        }
    }
}
