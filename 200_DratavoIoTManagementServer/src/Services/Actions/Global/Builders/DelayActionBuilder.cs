/*
 * Declares the global delay action and reads its duration back. CreateAction defines one required
 * integer input measured in seconds. RetrieveDurationFromAction extracts that input from a
 * submitted input dictionary using the same DurationKey.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public class DelayActionBuilder
    {
        public const string ID = "Global_Delay";
        public const string Name = "Delay";
        public const string DurationKey = "Duration";
        /// <summary>
        /// Default, minimum and maximum are stored as strings: 300 seconds, with a range of 5 to
        /// 3600.
        /// </summary>
        public static Action CreateAction() => new()
        {
            Id = ID,
            IsActionAbstract = true,
            Name = Name,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    DurationKey, new ActionInput
                    {
                        Id = DurationKey,
                        Name = DurationKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = [300.ToString()],
                            IsList = false,
                            Type = PropertyType.Integer,
                            UnitOfMeasure = "seconds",
                            RangeValues = new Range
                            {
                                MinValue = 5.ToString(),
                                MaxValue = 3600.ToString()
                            }
                        }
                    }
                }
            }
        };

        /// <summary>
        /// Returns false with duration 0 for a null dictionary, a missing key, null values or any
        /// value count other than exactly one. For example, ["60"] gives true and 60, while
        /// ["60","90"] gives false.
        /// </summary>
        public static bool RetrieveDurationFromAction(
            Dictionary<string, ActionInput> actionInputs,
            out int duration)
        {
            duration = 0;
            if (actionInputs != null
                && actionInputs.TryGetValue(DurationKey, out var durationActionInput)
                && durationActionInput?.Values?.Value != null
                && durationActionInput.Values.Value.Count == 1)
            {
                // On a non-numeric value, TryParse leaves duration at 0 and returns false. The
                // 5–3600 range is not checked here, so "9000" is accepted.
                return int.TryParse(durationActionInput.Values.Value[0], out duration);
            }
            return false;
        }
    }
}
