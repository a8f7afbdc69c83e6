/*
 * Defines the abstract global delay action and reads its duration back from submitted inputs.
 * CreateAction publishes one required integer input measured in seconds.
 * RetrieveDurationFromAction parses the value stored under the same DurationKey entry, so both
 * methods depend on that one constant.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public class DelayActionBuilder
{
    public const string ID = "Global_Delay";

    public const string Name = "Delay";

    /// <summary>
    /// Key under which CreateAction registers the duration input and RetrieveDurationFromAction
    /// looks it up.
    /// </summary>
    public const string DurationKey = "Duration";

    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // The default is 300 seconds. The allowed range runs from 5 to 3600 seconds, the upper
        // bound being 60 * 60. The default and both bounds are converted to strings with ToString
        // before they are stored in the type description.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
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
                            Type = PropertyType.integer,
                            UnitOfMeasure = "seconds",
                            RangeValues = new Dratavo.Connect.ProtocolDefinitions.Models.Data.Range
                            {
                                MinValue = 5.ToString(),
                                MaxValue = (60 * 60).ToString(),
                            }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Returns true, with the parsed seconds, only when the dictionary has a Duration entry holding
    /// exactly one string that parses as an int. A list of two values fails even if the first would
    /// parse. The range published by CreateAction is not checked here, so a value such as 10000
    /// still succeeds.
    /// </summary>
    public static bool RetrieveDurationFromAction(Dictionary<string, ActionInput> actionInputs, out int duration)
    {
        // The out parameter must be assigned on every path; each early exit leaves it at 0, and a
        // failed int.TryParse also writes 0.
        duration = 0;
        
        if (actionInputs is null)
        {
            return false;
        }
        
        if (!actionInputs.TryGetValue(DurationKey, out var actionInput))
        {
            return false;
        }
            
        var inputValue = actionInput?.Values?.Value;
        return inputValue is not null 
               && inputValue.Count == 1 
               && int.TryParse(actionInput.Values.Value[0], out duration);
    }
}
