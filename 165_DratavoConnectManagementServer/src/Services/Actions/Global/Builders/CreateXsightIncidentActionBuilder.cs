/*
 * Describes the abstract global action that creates an XSight incident, with three required string
 * inputs: a title, a description and a priority. The input keys are written inline as string
 * literals, not exposed as constants. Code that reads submitted values must therefore match these
 * exact strings. CreateAction returns a newly built action on each call, and the class holds no
 * state.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

/// <summary>
/// Only the action id and display name are public constants here; the three input keys exist only
/// inside CreateAction.
/// </summary>
public static class CreateXsightIncidentActionBuilder
{
    /// <summary>
    /// The action id
    /// </summary>
    public const string ID = "Global_CreateXsightIncident";

    /// <summary>
    /// The action name
    /// </summary>
    public const string Name = "Create DRATAVO XSight Incident";

    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // Title is capped at 100 characters, while Description sets no MaxStringLength. Priority
        // is restricted to the five listed enum values, and its default of Minor is one of them,
        // so an untouched input already holds an allowed choice. If the list is edited without
        // keeping Minor, the default falls outside the allowed set. Each default is a
        // single-element list, which matches IsList being false on every input.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    "Title", new ActionInput
                    {
                        Id = "Title",
                        Name = "Title",
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = [string.Empty], 
                            IsList = false, 
                            Type = PropertyType.@string,
                            MaxStringLength = 100
                        }
                    }
                },
                {
                    "Description", new ActionInput
                    {
                        Id = "Description",
                        Name = "Description",
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = [string.Empty], 
                            IsList = false, 
                            Type = PropertyType.@string
                        }
                    }
                },
                {
                    "Priority", new ActionInput
                    {
                        Id = "Priority",
                        Name = "Priority",
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = ["Minor"],
                            EnumValues = new Dratavo.Connect.ProtocolDefinitions.Models.Data.Enum
                            {
                                Values =
                                {
                                    "Low",
                                    "Minor",
                                    "Major",
                                    "Critical",
                                    "Blocker"
                                }
                            },
                            IsList = false,
                            Type = PropertyType.@string
                        }
                    }
                },
            },
            Name = Name,
        };
    }
}
