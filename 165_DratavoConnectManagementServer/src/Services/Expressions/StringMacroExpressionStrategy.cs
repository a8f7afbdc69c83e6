/*
 * Wraps a text containing macros so it can be serialized, report the device properties it depends
 * on, and be evaluated for a device. Create analyzes the text once and collects the property ids.
 * EvaluateAsync reuses that analysis and returns the fallback when resolution still leaves macros.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.Connect.ManagementServer.Services.Macros;

namespace Dratavo.Connect.ManagementServer.Services.Expressions
{
    internal class StringMacroExpressionStrategy : IExpressionStrategy
    {
        public static StringMacroExpressionStrategy Create(string stringMacro, IMacrosService macrosService, string fallbackValue)
        {
            // This is a set, so a property used by several macros is listed once.
            HashSet<string> propertyIds = [];
            IMacroProbe deviceMacroProbe = macrosService.AnalyzeString(stringMacro);

            foreach (var stringPart in deviceMacroProbe.StringParts)
            {
                // Parts without a macro or use case, or whose macro maps to no device property,
                // add nothing.
                if (stringPart.Macro != null && stringPart.UseCase != null && stringPart.Macro.TryGetDevicePropertyId(stringPart.UseCase, out var propertyId))
                {
                    propertyIds.Add(propertyId);
                }
            }

            return new StringMacroExpressionStrategy(stringMacro, deviceMacroProbe, propertyIds, macrosService, fallbackValue);
        }

        /// <summary>
        /// The constructor is private, so instances come only from Create, which supplies the
        /// analysis and the ids.
        /// </summary>
        private StringMacroExpressionStrategy(string stringMacro, IMacroProbe macroProbe, HashSet<string> propertyIds, IMacrosService macrosService, string fallbackValue)
        {
            this.stringMacro = stringMacro;
            this.macroProbe = macroProbe;
            this.propertyIds = propertyIds;
            this.macrosService = macrosService;
            this.fallbackValue = fallbackValue;
        }

        public string Serialize() => stringMacro;

        /// <summary>
        /// Returns the stored set itself as a read-only collection.
        /// </summary>
        public IReadOnlyCollection<string> GetPropertyIds() => propertyIds;

        public async ValueTask<string> EvaluateAsync(int deviceId)
        {
            string evaluationResult = await macroProbe.ResolveMacrosForDeviceAsync(deviceId);
            // The resolved text is analyzed again. If it still holds macros, for example from a
            // property value that looks like one, the fallback is returned instead of the partly
            // resolved text.
            IMacroProbe nestedMacroResult = macrosService.AnalyzeString(evaluationResult);

            if (nestedMacroResult.HasMacros)
            {
                return fallbackValue;
            }

            return evaluationResult;
        }

        private readonly string stringMacro;

        private readonly string fallbackValue;

        private readonly IMacroProbe macroProbe;

        private readonly HashSet<string> propertyIds;

        private readonly IMacrosService macrosService;
    }
}
